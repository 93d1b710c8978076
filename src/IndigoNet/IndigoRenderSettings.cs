/*
 * Wraps a native render-settings object from IndigoAPI.dll in a disposable C# class. The
 * constructor gets a handle from the library and stores it in the public Ptr field. Each property
 * is write-only and passes its value straight to one exported setter on that handle, so nothing is
 * kept on the managed side and nothing can be read back. IsValid reports whether a non-zero handle
 * is held, and Dispose frees the handle once and zeroes it. Other wrappers such as Scene take the
 * handle through Ptr.
 */
using System;
using System.Runtime.InteropServices;

namespace Indigo
{
    public class RenderSettings : IDisposable
    {
        /// <summary>
        /// Write-only, like every property here: the setter passes the value to the native call and
        /// keeps no copy, so a set value cannot be read back through this class.
        /// </summary>
        public Int32 SuperSampleFactor
        {
            set
            {
                IndigoRenderSettings_SuperSampleFactor(this.Ptr, value);
            }
        }

        public double HaltSamplesPerPixel
        {
            set
            {
                IndigoRenderSettings_HaltSamplesPerPixel(this.Ptr, value);
            }
        }

        public double HaltTime
        {
            set
            {
                IndigoRenderSettings_HaltTime(this.Ptr, value);
            }
        }

        /// <summary>
        /// Each bool property uses the default P/Invoke marshaling for bool, a 4-byte Win32 BOOL,
        /// so the native setter receives an integer rather than a single byte.
        /// </summary>
        public bool Dithering
        {
            set
            {
                IndigoRenderSettings_Dithering(this.Ptr, value);
            }
        }

        public bool Vignetting
        {
            set
            {
                IndigoRenderSettings_Vignetting(this.Ptr, value);
            }
        }

        public bool ShadowPass
        {
            set
            {
                IndigoRenderSettings_ShadowPass(this.Ptr, value);
            }
        }

        public bool ForegroundAlpha
        {
            set
            {
                IndigoRenderSettings_RenderForegroundAlpha(this.Ptr, value);
            }
        }

        public bool MaterialIdTracer
        {
            set
            {
                IndigoRenderSettings_MaterialIdTracer(this.Ptr, value);
            }
        }

        public bool DepthPass
        {
            set
            {
                IndigoRenderSettings_DepthPass(this.Ptr, value);
            }
        }

        public bool InfoOverlay
        {
            set
            {
                IndigoRenderSettings_InfoOverlay(this.Ptr, value);
            }
        }


        /// <summary>
        /// Width and Height are sent through separate calls with no range check here, so zero or
        /// negative values reach the native setter unchanged.
        /// </summary>
        public Int32 Width
        {
            set
            {
                IndigoRenderSettings_Width(this.Ptr, value);
            }
        }

        public Int32 Height
        {
            set
            {
                IndigoRenderSettings_Height(this.Ptr, value);
            }
        }

        public bool Bidirectional
        {
            set
            {
                IndigoRenderSettings_Bidirectional(this.Ptr, value);
            }
        }

        public bool Metropolis
        {
            set
            {
                IndigoRenderSettings_Metropolis(this.Ptr, value);
            }
        }

        public double ImageSavePeriod
        {
            set
            {
                IndigoRenderSettings_ImageSavePeriod(this.Ptr, value);
            }
        }


        /// <summary>
        /// Set only when creation returned a non-zero handle, and cleared by Dispose; IsValid
        /// combines it with a zero check on Ptr.
        /// </summary>
        private bool m_valid;










        /// <summary>
        /// Public and writable so other wrappers can pass the handle to their own native calls;
        /// assigning it changes which native object the setters and Dispose act on.
        /// </summary>
        public IntPtr Ptr;

        /// <summary>
        /// If the native create call returns zero, m_valid stays false and IsValid reports false;
        /// the constructor does not throw, so callers must check IsValid themselves.
        /// </summary>
        public RenderSettings()
        {
            Ptr = IndigoRenderSettings_Create();
            if (Ptr != IntPtr.Zero)
            {
                m_valid = true;
            }
        }







        /// <summary>
        /// All imports use Cdecl, so the caller pops the arguments; this must match how
        /// IndigoAPI.dll exports these functions.
        /// </summary>
        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IndigoRenderSettings_Create();

        /// <summary>
        /// Frees the native object; it is called only from Dispose(bool), after which Ptr is
        /// zeroed.
        /// </summary>
        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_Delete(IntPtr settings);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_SuperSampleFactor(IntPtr settings, Int32 v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_HaltSamplesPerPixel(IntPtr settings, double v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_HaltTime(IntPtr settings, double v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_Dithering(IntPtr settings, bool v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_Vignetting(IntPtr settings, bool v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_ShadowPass(IntPtr settings, bool v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_RenderForegroundAlpha(IntPtr settings, bool v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_MaterialIdTracer(IntPtr settings, bool v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_DepthPass(IntPtr settings, bool v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_InfoOverlay(IntPtr settings, bool v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_Width(IntPtr settings, Int32 v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_Height(IntPtr settings, Int32 v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_Metropolis(IntPtr settings, bool v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_Bidirectional(IntPtr settings, bool v);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderSettings_ImageSavePeriod(IntPtr settings, double v);


        /// <summary>
        /// Checks Ptr first, so a handle zeroed by Dispose or by direct assignment reads as invalid
        /// even if m_valid is still true.
        /// </summary>
        public bool IsValid
        {
            get
            {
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
            // Passes true so the managed branch runs and finalization is suppressed.
            Dispose(true);
        }

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool bDisposing)
        {
            // Zeroing Ptr right after the delete makes a second Dispose a no-op instead of freeing
            // the same handle twice.
            if (Ptr != IntPtr.Zero)
            {
                IndigoRenderSettings_Delete(Ptr);
                Ptr = IntPtr.Zero;
                this.IsValid = false;
            }

            if (bDisposing)
            {
                // Free other state (managed objects).
                GC.SuppressFinalize(this);
            }
        }
    }
}
