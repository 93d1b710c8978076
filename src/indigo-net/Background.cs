/*
 * Wraps a native background handle made only through two factories: a sun-sky from a direction and
 * model name, or a uniform color with a gain. Each factory records whether the native call
 * returned a non-zero handle. Dispose releases that handle and zeroes it.
 */
using System;
using System.Runtime.InteropServices;

namespace Indigo
{
    public class Background : IDisposable
    {
        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IndigoBackground_CreateSunSky(double x, double y, double z, string model);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IndigoBackground_CreateUniform(double r, double g, double b, double gain);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoBackground_Delete(IntPtr background);

        public IntPtr Ptr;
        private bool m_valid = false;

        /// <summary>
        /// Private so instances come only from the factories, which fill Ptr.
        /// </summary>
        private Background()
        {
            
        }

        public static Background CreateSunSky(double x, double y, double z, string model)
        {
            var background = new Background();
            background.Ptr = IndigoBackground_CreateSunSky(x, y, z, model);
            // A zero handle leaves the object invalid rather than throwing, so callers have to
            // check IsValid themselves.
            background.m_valid = background.Ptr != IntPtr.Zero;
            return background;
        }

        public static Background CreateUniform(double r, double g, double b, double gain)
        {
            var background = new Background();
            background.Ptr = IndigoBackground_CreateUniform(r, g, b, gain);
            background.m_valid = background.Ptr != IntPtr.Zero;
            return background;
        }

        public bool IsValid
        {
            get
            {
                // Ptr is a public writable field, so the zero check is repeated here rather than
                // relying on the cached flag alone.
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
            // Zeroing Ptr after the delete makes a second Dispose call do nothing further.
            if (Ptr != IntPtr.Zero)
            {
                IndigoBackground_Delete(Ptr);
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
