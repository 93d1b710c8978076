/*
 * Wraps a named native mesh handle that is filled through write-only properties. Each assignment
 * to Vertices, TextureCoordinates or Faces flattens the array with the extension methods and makes
 * one native add call. That call carries the element count, not the flattened length, and the
 * managed side keeps no copy. Build, WriteToFile and AddUsedMaterial forward directly to native
 * calls on the same handle, and Dispose deletes it.
 */
using System;
using System.Runtime.InteropServices;

namespace Indigo
{
    public class Mesh : IDisposable
    {
        public IntPtr Ptr;
        private bool m_valid = false;
        private readonly string m_name;
        /// <summary>
        /// Cached so the getter can report the last value sent without querying native code.
        /// </summary>
        private bool m_normal_smoothing;

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IndigoMesh_Create(string name);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoMesh_Delete(IntPtr mesh);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoMesh_AddVertices(IntPtr mesh, int num_verts, float[] verts);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoMesh_AddFaces(IntPtr mesh, int num_faces, int[] faces);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoMesh_AddTextureCoordinates(IntPtr mesh, int num_uvs, float[] uvs);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoMesh_Build(IntPtr mesh);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoMesh_SetNormalSmoothing(IntPtr mesh, bool smooth);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoMesh_WriteToFile(IntPtr mesh, string path);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoMesh_AddMaterialUsed(IntPtr mesh_node, string material_name);

        public string Name { get { return m_name; } }

        public bool NormalSmoothing
        {
            get { return m_normal_smoothing; }
            // The field is updated before the native call, so the getter shows the new value even
            // when the handle is zero.
            set { m_normal_smoothing = value; IndigoMesh_SetNormalSmoothing(Ptr, m_normal_smoothing); }
        }

        /// <summary>
        /// The count is the number of vectors, so 4 vertices send 4 with a 12-float array. A null
        /// array throws inside the LINQ flattening before any native call is made.
        /// </summary>
        public Vec3[] Vertices { set { var arr = value.ToFlatArray(); IndigoMesh_AddVertices(Ptr, value.Length, arr); } }
        /// <summary>
        /// Same pattern as Vertices with two floats per entry: 3 UVs send 3 with a 6-float array.
        /// </summary>
        public Vec2[] TextureCoordinates { set { var arr = value.ToFlatArray(); IndigoMesh_AddTextureCoordinates(Ptr, value.Length, arr); } }
        /// <summary>
        /// Sends the face count while the int array holds every face's full record. For example, 2
        /// triangles send 2 with 16 ints, and each record begins with its type.
        /// </summary>
        public Face[] Faces { set { var arr = value.ToFlatArray(); IndigoMesh_AddFaces(Ptr, value.Length, arr); } }   

        public Mesh(string name)
        {
            m_name = name;
            // A zero handle leaves IsValid false instead of throwing.
            Ptr = IndigoMesh_Create(name);
            if (Ptr != IntPtr.Zero)
            {
                m_valid = true;
            }
        }

        public void Build()
        {
            IndigoMesh_Build(Ptr); 
        }

        public void WriteToFile(string path)
        {
            IndigoMesh_WriteToFile(Ptr, path);
        }

        public void AddUsedMaterial(string material_name)
        {
            IndigoMesh_AddMaterialUsed(Ptr, material_name);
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
            // Zeroing Ptr makes a second Dispose call do nothing further.
            if (Ptr != IntPtr.Zero)
            {
                IndigoMesh_Delete(Ptr);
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
