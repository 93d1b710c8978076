/*
 * Wraps a native tonemapping object from IndigoAPI.dll and mirrors its settings in managed fields.
 * Each property setter first stores the value in its backing field and then forwards it to one
 * native setter; each getter returns the stored field and never queries the library. The
 * constructor only creates the handle and sends none of the field initializers, so until a setter
 * runs the getters report managed defaults that the native object was never given. Dispose deletes
 * the handle once and zeroes Ptr.
 */
using System;
using System.Runtime.InteropServices;

namespace Indigo
{
    public class Tonemapping : IDisposable
    {
        /// <summary>
        /// The enum is cast to int, so the native call receives the member's number: setting Filmic
        /// sends 1003, Linear sends 1000.
        /// </summary>
        public TonemappingType Type
        {
            get
            {
                return m_tonemapping_type;
            }
            set
            {
                // The field is assigned before the native call, so if that call throws, for
                // example because the DLL cannot be loaded, the getter already reports the new
                // value.
                m_tonemapping_type = value;
                IndigoTonemapping_SetType(Ptr, (int)value);
            }
        }

        public double Iso
        {
            get
            {
                return m_iso;
            }
            set
            {
                m_iso = value;
                IndigoTonemapping_SetIso(Ptr, value);
            }
        }

        public double PreScale
        {
            get
            {
                return m_prescale;
            }
            set
            {
                m_prescale = value;
                IndigoTonemapping_SetPreScale(Ptr, value);
            }
        }

        public double PostScale
        {
            get
            {
                return m_postscale;
            }
            set
            {
                m_postscale = value;
                IndigoTonemapping_SetPostScale(Ptr, value);
            }
        }

        public double Scale
        {
            get
            {
                return m_scale;
            }
            set
            {
                m_scale = value;
                IndigoTonemapping_SetScale(Ptr, value);
            }
        }
        
        public double Burn
        {
            get
            {
                return m_burn;
            }
            set
            {
                m_burn = value;
                IndigoTonemapping_SetBurn(Ptr, value);
            }
        }

        /// <summary>
        /// Stored in m_ev for the getter, but sent through the native EvAdjust export rather than a
        /// setter named for EV.
        /// </summary>
        public double EV
        {
            get
            {
                return m_ev;
            }
            set
            {
                m_ev = value;
                IndigoTonemapping_EvAdjust(Ptr, value);
            }
        }

        /// <summary>
        /// A null value is stored as null and, under default string marshaling, reaches the native
        /// call as a null pointer.
        /// </summary>
        public string ResponseFunctionPath
        {
            get
            {
                return m_response_function_path;
            }
            set
            {
                m_response_function_path = value;
                IndigoTonemapping_SetResponseFunctionPath(Ptr, value);
            }
        }


        /// <summary>
        /// These numbers are exactly what Type sends to the library, so renumbering a member
        /// changes the value the native side receives.
        /// </summary>
        public enum TonemappingType { 
            Linear = 1000, 
            Reinhard = 1001, 
            Camera = 1002, 
            Filmic = 1003 
        }


        /// <summary>
        /// Native handle; the property setters use it without checking, so after Dispose they pass
        /// zero.
        /// </summary>
        public IntPtr Ptr;

        public Mesh Mesh;

        private bool m_valid;

        /// <summary>
        /// Defaults seen only through the getters: a fresh instance reports Type as Filmic, Iso as
        /// 100, PreScale as 3.0 and PostScale as 1.2 before any setter has run.
        /// </summary>
        private TonemappingType m_tonemapping_type = TonemappingType.Filmic;

        private double m_iso = 100;
        private double m_prescale = 3.0;
        private double m_postscale = 1.2;
        private double m_scale = 1.0;

        private double m_burn = 0;
        private double m_ev = 0;

        private string m_response_function_path = "";




        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IndigoTonemapping_Create();

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoTonemapping_SetType(IntPtr tonemapping, Int32 type);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoTonemapping_EvAdjust(IntPtr tonemapping, double ev_adjust);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoTonemapping_SetBurn(IntPtr tonemapping, double burn);
        
        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoTonemapping_SetIso(IntPtr tonemapping, double iso);
        
        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoTonemapping_SetPreScale(IntPtr tonemapping, double prescale);
        
        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoTonemapping_SetPostScale(IntPtr tonemapping, double postscale);
        
        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoTonemapping_SetScale(IntPtr tonemapping, double scale);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoTonemapping_SetResponseFunctionPath(IntPtr tonemapping, string response_function_path);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoTonemapping_Delete(IntPtr tonemapping);


        public Tonemapping()
        {
            // A zero result leaves m_valid false and IsValid false; no exception is thrown.
            Ptr = IndigoTonemapping_Create();
            if (Ptr != IntPtr.Zero)
            {
                m_valid = true;
            }
        }

        public bool IsValid
        {
            get
            {
                // A zero Ptr overrides m_valid, so a disposed or failed instance always reads as
                // invalid.
                if (this.Ptr == IntPtr.Zero)
                {
                    return false;
                }
                return m_valid;
            }
            private set
            {
                m_valid = value;
            }
        }

        // Public implementation of Dispose pattern callable by consumers. 
        public void Dispose()
        {
            Dispose(true);
        }

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool bDisposing)
        {
            // Deleting then zeroing keeps a second Dispose from freeing the handle again; the
            // mirrored fields keep their values after disposal.
            if (Ptr != IntPtr.Zero)
            {
                IndigoTonemapping_Delete(Ptr);
                Ptr = IntPtr.Zero;
                this.IsValid = false;
            }

            // Only the public Dispose passes true, which suppresses finalization.
            if (bDisposing)
            {
                // Free other state (managed objects).
                GC.SuppressFinalize(this);
            }
        }
    }
}
