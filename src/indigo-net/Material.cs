/*
 * Wraps a named native material node. The factories create the node, then create a separate
 * diffuse material with the same name and attach it to the node. Only the node handle is kept, and
 * Dispose deletes that handle alone.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Indigo
{
    public class Material : IDisposable
    {

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IndigoMaterial_CreateNode(string name);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoMaterial_Delete(IntPtr material);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IndigoMaterial_CreateDiffuse(string name, double r, double g, double b);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoMaterial_AddToNode(IntPtr node, IntPtr material);

        public IntPtr Ptr;
        private bool m_valid;
        string m_name;

        

        /// <summary>
        /// A zero handle leaves IsValid false instead of throwing.
        /// </summary>
        public Material(string name)
        {
            m_name = name;
            Ptr = IndigoMaterial_CreateNode(m_name);
            if (Ptr != IntPtr.Zero)
            {
                m_valid = true;
            }
        }

        public string Name { get { return m_name; } }

        public static Material CreateDefault()
        {
            var mat = new Material("Default");
            // Fixed grey of 0.8 per channel, already inside the range that CreateDiffuse clamps
            // to.
            var diff = IndigoMaterial_CreateDiffuse("Default", 0.8, 0.8, 0.8);
            IndigoMaterial_AddToNode(mat.Ptr, diff);
            return mat;
        }

        public static Material CreateDiffuse(string name, double r, double g, double b)
        {
            var mat = new Material(name);
            // Each channel is clamped to [0, 1] before the native call; for example, (1.4, 0.5,
            // -0.2) is sent as (1.0, 0.5, 0.0).
            var diff = IndigoMaterial_CreateDiffuse(name, Math.Max(0.0,Math.Min(r, 1.0)), Math.Max(0.0, Math.Min(g, 1.0)), Math.Max(0.0, Math.Min(b, 1.0)));
            // The diffuse handle is used only here and is not stored in the wrapper.
            IndigoMaterial_AddToNode(mat.Ptr, diff);
            return mat;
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
        
        /// <summary>
        /// Zeroing Ptr makes a second Dispose call do nothing further.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (Ptr != IntPtr.Zero)
            {
                IndigoMaterial_Delete(Ptr);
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
