/*
 * Wraps a native scene root from IndigoAPI.dll and lets callers attach other wrapped objects to
 * it. Each Add overload takes one wrapper type, reads its public Ptr and passes the scene handle
 * and that object handle to the matching native add call; the call is chosen by the argument's
 * static type. The scene stores no managed references to what was added, so the added wrappers'
 * lifetimes stay with the caller. WriteToXML and AddGroundPlane forward straight to the library,
 * and Dispose deletes the root once.
 */
using System;
using System.Runtime.InteropServices;

namespace Indigo
{
    public class Scene : IDisposable
    {
        /// <summary>
        /// Scene root handle; Renderer.InitializeWithScene reads it through this field.
        /// </summary>
        public IntPtr Ptr;

        private bool m_valid;

        
        public Scene()
        {
            // A zero result leaves m_valid false; no exception is thrown.
            Ptr = IndigoScene_Create();
            if (Ptr != IntPtr.Zero)
            {
                m_valid = true;
            }
        }

        /// <summary>
        /// Reads model.Ptr at call time, so a null model throws NullReferenceException before the
        /// native call, and a disposed model passes a zero handle; every other Add overload behaves
        /// the same way.
        /// </summary>
        public void Add(Model model)
        {
            IndigoScene_AddModel(Ptr, model.Ptr);
        }

        public void Add(Tonemapping tm)
        {
            IndigoScene_AddTonemapping(Ptr, tm.Ptr);
        }

        public void Add(RenderSettings rs)
        {
            IndigoScene_AddRenderSettings(Ptr, rs.Ptr);
        }

        public void Add(Camera cam)
        {
            IndigoScene_AddCamera(Ptr, cam.Ptr);
        }

        public void Add(Mesh mesh)
        {
            IndigoScene_AddMesh(Ptr, mesh.Ptr);
        }

        public void Add(Material material)
        {
            IndigoScene_AddMaterial(Ptr, material.Ptr);
        }

        public void Add(Background bg)
        {
            IndigoScene_AddBackground(Ptr, bg.Ptr);
        }

        /// <summary>
        /// No CharSet is given, so the path is marshaled as a null-terminated copy in the default
        /// DllImport character set for the duration of the call.
        /// </summary>
        public void WriteToXML(string path)
        {
            IndigoScene_WriteToXML(Ptr, path);
        }

        /// <summary>
        /// altitude and width are forwarded without any range check.
        /// </summary>
        public void AddGroundPlane(double altitude, double width)
        {
            IndigoScene_AddGroundPlane(Ptr, altitude, width);
        }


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

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool bDisposing)
        {
            if (Ptr != IntPtr.Zero)
            {
                // The handle is zeroed right after deletion so a repeated Dispose skips this
                // block.
                IndigoScene_Delete(Ptr);
                Ptr = IntPtr.Zero;
                this.IsValid = false;
            }

            if (bDisposing)
            {
                // Free other state (managed objects).
                GC.SuppressFinalize(this);
            }
        }



        /// <summary>
        /// Cdecl matches the other wrappers' imports of the same library.
        /// </summary>
        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IndigoScene_Create();

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoScene_Delete(IntPtr scene);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoScene_AddModel(IntPtr root, IntPtr model);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoScene_AddTonemapping(IntPtr root, IntPtr tonemapping);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoScene_AddRenderSettings(IntPtr root, IntPtr render_settings);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoScene_AddCamera(IntPtr root, IntPtr camera);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoScene_AddMesh(IntPtr root, IntPtr mesh);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoScene_AddMaterial(IntPtr root, IntPtr material);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoScene_AddBackground(IntPtr root, IntPtr bg);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoScene_WriteToXML(IntPtr root, string path);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoScene_AddGroundPlane(IntPtr root, double altitude, double width);
    }
}
