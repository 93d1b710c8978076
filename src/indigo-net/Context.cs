/*
 * Owns a native context handle; construction throws if the native create returns zero. Initialize
 * passes the DllPath and AppDataPath fields to the native initializer, so those fields must be set
 * before calling it.
 */
using System;
using System.Runtime.InteropServices;

namespace Indigo
{
    public class Context : IDisposable
    {
        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IndigoContext_Create();

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoContext_Delete(IntPtr context);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int IndigoContext_Initialize(IntPtr ptr, string dll_path, string appdata_path);

        public IntPtr Ptr; //Pointer to embedded API object
        private bool m_valid = false;
        /// <summary>
        /// Both path fields are read only by Initialize, at the moment it is called.
        /// </summary>
        public string DllPath = "vs2015_64";
        public string AppDataPath = ".";

        public Context()
        {
            Ptr = IndigoContext_Create();
            if(Ptr != IntPtr.Zero)
            {
                m_valid = true;
                return;
            }
            // A failed create throws here, whereas the other wrappers only leave IsValid false.
            throw new Exception("Failed to create IndigoContext.");
        }

        public int Initialize()
        {
            if(IsValid)
            {
                // Returns the native status code unchanged.
                return IndigoContext_Initialize(Ptr, DllPath, AppDataPath);
            }
            // -1 means the handle was already disposed or zeroed; no native call is made in that
            // case.
            return -1;
        }

        public bool IsValid
        {
            get
            {
                if (Ptr == IntPtr.Zero) return false;
                return m_valid;
            }
            private set { m_valid = value; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            if (Ptr != IntPtr.Zero)
            {
                IndigoContext_Delete(Ptr);
                Ptr = IntPtr.Zero;
                this.IsValid = false;
            }
            if (bDisposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        #endregion
    }
}
