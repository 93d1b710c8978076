/*
 * Wraps a native renderer from IndigoAPI.dll. The constructor creates it from a Context's handle,
 * InitializeWithScene hands it the context and a Scene's handle, and Start, Pause, Resume,
 * UpdateScene and Stop each forward one call on the stored handle. The wrapper keeps no run state,
 * enforces no order between these calls and does not check IsValid first. Dispose deletes the
 * native renderer once and zeroes Ptr.
 */
using System;
using System.Runtime.InteropServices;

namespace Indigo
{
    // A C# wrapper around the Indigo Renderer API
    public class Renderer : IDisposable
    {
        /// <summary>
        /// Native renderer handle; it is zero after a failed create or after Dispose, and the
        /// control methods pass it on unchecked either way.
        /// </summary>
        public IntPtr Ptr;

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IndigoRenderer_Create(IntPtr context);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderer_Delete(IntPtr ptr);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderer_Stop(IntPtr renderer);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderer_Pause(IntPtr renderer);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderer_Resume(IntPtr renderer);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderer_Start(IntPtr renderer);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderer_UpdateScene(IntPtr renderer);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoRenderer_InitializeWithScene(IntPtr renderer, IntPtr context, IntPtr root);


        // Constructor
        public Renderer(Context ctx)
        {
            // Only ctx.Ptr is passed and no reference to ctx is kept; a zero result leaves m_valid
            // false instead of throwing.
            this.Ptr = IndigoRenderer_Create(ctx.Ptr);
            if (this.Ptr != IntPtr.Zero)
            {
                m_valid = true;
            }
        }

        /// <summary>
        /// Passes three raw handles; no managed reference to ctx or scene is kept after the call
        /// returns, so keeping those wrappers alive and undisposed is the caller's job.
        /// </summary>
        public void InitializeWithScene(Context ctx, Scene scene)
        {
            IndigoRenderer_InitializeWithScene(this.Ptr, ctx.Ptr, scene.Ptr);
        }

        public void Start()
        {
            IndigoRenderer_Start(this.Ptr);
        }

        public void Pause()
        {
            IndigoRenderer_Pause(this.Ptr);
        }

        public void Resume()
        {
            IndigoRenderer_Resume(this.Ptr);
        }

        public void UpdateScene()
        {
            IndigoRenderer_UpdateScene(this.Ptr);
        }

        public void Stop()
        {
            IndigoRenderer_Stop(this.Ptr);
        }

        private bool m_valid;


        public bool IsValid
        {
            get
            {
                // A zero Ptr, from a failed create or from Dispose, overrides m_valid.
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

        // The Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool bDisposing)
        {
            // Deleting and zeroing together keep repeated Dispose calls from freeing the renderer
            // twice.
            if (Ptr != IntPtr.Zero)
            {
                IndigoRenderer_Delete(Ptr);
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
