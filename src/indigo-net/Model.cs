/*
 * Wraps a native model that places a mesh. The constructor binds it to the mesh's native handle.
 * Transform sends a rotation and a location for a keyframe as flat float arrays, and SetMaterials
 * passes the materials' handles in array order. Dispose deletes only the model handle; the mesh
 * and materials have their own Dispose.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Indigo
{
    public class Model : IDisposable
    {
        public IntPtr Ptr;
        private bool m_valid = false;
        public Mesh Mesh;
        public int ModelID;

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IndigoModel_Create(string name, IntPtr mesh);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoModel_Delete(IntPtr model);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int IndigoModel_SetTransformation(IntPtr model, float[] rotation, float[] location, int keyframe);

        [DllImport("IndigoAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IndigoModel_SetMaterials(IntPtr model, int num_materials, IntPtr[] mat_ids);

        public Model(string name, Mesh mesh)
        {
            // mesh must not be null; only its handle is passed, and the Mesh field is not assigned
            // here.
            Ptr = IndigoModel_Create(name, mesh.Ptr);
            if (Ptr != IntPtr.Zero)
            {
                m_valid = true;
            }
        }

        public void Transform(Transform xform, int keyframe=0)
        {
            // Splits the 4x4 into the 9-float rotation block and a 3-float position taken from the
            // W column; row W of the transform is not sent.
            IndigoModel_SetTransformation(Ptr, xform.ToRotationMatrix.ToFlatArray(), xform.ToPosition.Data, keyframe);
        }

        public void Transform(RotationMatrix xrot, Vec3 xloc, int keyframe=0)
        {
            // Sends the rotation's 9 floats in row order and the live backing array of xloc.
            IndigoModel_SetTransformation(Ptr, xrot.ToFlatArray(), xloc.Data, keyframe);
        }

        public void SetMaterials(Material[] materials)
        {
            // Handles follow the order of the materials array; an empty array sends a count of 0.
            IndigoModel_SetMaterials(Ptr, materials.Length, materials.Select(x => x.Ptr).ToArray());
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
                IndigoModel_Delete(Ptr);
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
