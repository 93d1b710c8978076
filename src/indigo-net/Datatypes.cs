/*
 * Defines the small containers the wrappers flatten before passing them to native code: vectors
 * backed by fixed float arrays, 3x3 and 4x4 matrices built from row vectors, and faces stored as
 * tagged integer records. Each Data property returns the backing array itself, so writes through
 * it change the object. The extension methods concatenate these arrays in sequence order, and the
 * Mesh setters pass that layout to native calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Indigo
{
    public class Vec3
    {
        /// <summary>
        /// Always three elements; the parameterless constructor leaves all three at zero.
        /// </summary>
        private float[] data = new float[3];

        public Vec3() { }

        public Vec3(float x, float y, float z)
        {
            data[0] = x;
            data[1] = y;
            data[2] = z;
        }

        public float X { get { return data[0]; } set { data[0] = value; } }
        public float Y { get { return data[1]; } set { data[1] = value; } }
        public float Z { get { return data[2]; } set { data[2] = value; } }

        /// <summary>
        /// Returns the live array, not a copy; Model passes it straight to native code.
        /// </summary>
        public float[] Data { get { return data; } }
    }

    public class Vec4
    {
        private float[] data = new float[4];

        public Vec4() { }

        public Vec4(float x, float y, float z, float w)
        {
            data[0] = x;
            data[1] = y;
            data[2] = z;
            data[3] = w;
        }

        public float X { get { return data[0]; } set { data[0] = value; } }
        public float Y { get { return data[1]; } set { data[1] = value; } }
        public float Z { get { return data[2]; } set { data[2] = value; } }
        public float W { get { return data[3]; } set { data[3] = value; } }

        public float[] Data { get { return data; } }
    }

    public class RotationMatrix
    {
        static RotationMatrix m_default = new RotationMatrix();

        /// <summary>
        /// Each row is a Vec3; the default constructor sets the diagonal to 1, giving the identity.
        /// </summary>
        private Vec3[] data = new Vec3[3] { new Vec3(), new Vec3(), new Vec3() };

        public RotationMatrix()
        {
            data[0].X = 1f;
            data[1].Y = 1f;
            data[2].Z = 1f;
        }

        /// <summary>
        /// Stores the given vectors by reference, so later changes to them show up in the matrix.
        /// </summary>
        public RotationMatrix(Vec3 x, Vec3 y, Vec3 z)
        {
            data[0] = x;
            data[1] = y;
            data[2] = z;
        }

        /// <summary>
        /// Builds a fresh identity on each access, so callers can modify the result without
        /// affecting anyone else.
        /// </summary>
        public static RotationMatrix Default { get { return new RotationMatrix(new Vec3(1f, 0f, 0f), new Vec3(0f, 1f, 0f), new Vec3(0f, 0f, 1f)); } }

        public Vec3 X { get { return data[0]; } set { data[0] = value; } }
        public Vec3 Y { get { return data[1]; } set { data[1] = value; } }
        public Vec3 Z { get { return data[2]; } set { data[2] = value; } }

        public Vec3[] Data { get { return data; } }

        /// <summary>
        /// Row-major order: row X in slots 0-2, Y in 3-5, Z in 6-8, for 9 floats.
        /// </summary>
        public float[] ToFlatArray()
        {
            var result = new float[data.Length * 3];
            Array.Copy(data[0].Data, 0, result, 0, 3);
            Array.Copy(data[1].Data, 0, result, 3, 3);
            Array.Copy(data[2].Data, 0, result, 6, 3);
            return result;
        }
    }

    public class Transform
    {
        /// <summary>
        /// Four rows of four; the default constructor puts 1 on the diagonal.
        /// </summary>
        private Vec4[] data = new Vec4[4]{ new Vec4(), new Vec4(), new Vec4(), new Vec4() };

        public Transform()
        {
            data[0].X = 1f;
            data[1].Y = 1f;
            data[2].Z = 1f;
            data[3].W = 1f;
        }

        public Transform(Vec4 x, Vec4 y, Vec4 z, Vec4 w)
        {
            data[0] = x;
            data[1] = y;
            data[2] = z;
            data[3] = w;
        }

        public static Transform Default { get { return new Transform(new Vec4(1f, 0f, 0f, 0f), new Vec4(0f, 1f, 0f, 0f), new Vec4(0f, 0f, 1f, 0f), new Vec4(0f, 0f, 0f, 1f)); } }

        public Vec4 X { get { return data[0]; } set { data[0] = value; } }
        public Vec4 Y { get { return data[1]; } set { data[1] = value; } }
        public Vec4 Z { get { return data[2]; } set { data[2] = value; } }
        public Vec4 W { get { return data[3]; } set { data[3] = value; } }

        public Vec4[] Data { get { return data; } }

        /// <summary>
        /// Takes the fourth element of the first three rows, so translation sits in each row's W
        /// slot. For example, row X (1,0,0,5) gives position X 5. Row W is not used.
        /// </summary>
        public Vec3 ToPosition { get { return new Vec3(X.W, Y.W, Z.W); } }

        /// <summary>
        /// Copies the upper-left 3x3 block into new vectors, so the result shares no storage with
        /// this transform.
        /// </summary>
        public RotationMatrix ToRotationMatrix { get { return new RotationMatrix(new Vec3(X.X, X.Y, X.Z), new Vec3(Y.X, Y.Y, Y.Z), new Vec3(Z.X, Z.Y, Z.Z)); } }

        /// <summary>
        /// Row-major 16 floats, with row X first.
        /// </summary>
        public float[] ToFlatArray()
        {
            var result = new float[data.Length * 4];
            Array.Copy(data[0].Data, 0, result, 0, 4);
            Array.Copy(data[1].Data, 0, result, 4, 4);
            Array.Copy(data[2].Data, 0, result, 8, 4);
            Array.Copy(data[3].Data, 0, result, 12, 4);
            return result;
        }
    }

    public class Vec2
    {
        private float[] data = new float[2];

        public Vec2(float x, float y)
        {
            data[0] = x;
            data[1] = y;
        }

        public float X { get { return data[0]; } set { data[0] = value; } }
        public float Y { get { return data[1]; } set { data[1] = value; } }

        public float[] Data { get { return data; } }
    }

    /// <summary>
    /// Subclasses fill data with a record whose first element is the face type and whose last
    /// element is the material id.
    /// </summary>
    public abstract class Face
    {
        protected int[] data;

        protected Face() { }

        public int[] Data { get { return data; } }
    }

    public class Triangle : Face
    {
        public Triangle(int a, int b, int c, int mat_id=0)
        {
            // Layout is [type, a, b, c, uva, uvb, uvc, mat_id]; the UV slots stay 0 unless the
            // longer constructor sets them.
            data = new int[8];
            data[0] = (int)FaceType.TRI;
            data[1] = a;
            data[2] = b;
            data[3] = c;
            data[7] = mat_id;
        }
        
        public Triangle(int a, int b, int c, int uva = 0, int uvb = 0, int uvc = 0, int mat_id = 0) : this(a, b, c, mat_id)
        {
            data[4] = uva;
            data[5] = uvb;
            data[6] = uvc;
        }

        public int A { get { return data[1]; } set { data[1] = value; } }
        public int B { get { return data[2]; } set { data[2] = value; } }
        public int C { get { return data[3]; } set { data[3] = value; } }

        public int UVa { get { return data[4]; } set { data[4] = value; } }
        public int UVb { get { return data[5]; } set { data[5] = value; } }
        public int UVc { get { return data[6]; } set { data[6] = value; } }

        public int MatID { get { return data[7]; } set { data[7] = value; } }

    }

    public class Quad : Face
    {
        public Quad(int a, int b, int c, int d, int mat_id = 0)
        {
            // Layout is [type, a, b, c, d, uva, uvb, uvc, uvd, mat_id], ten ints.
            data = new int[10];
            data[0] = (int)FaceType.QUAD;
            data[1] = a;
            data[2] = b;
            data[3] = c;
            data[4] = d;
            data[9] = mat_id;
        }

        public Quad(int a, int b, int c, int d, int uva = 0, int uvb = 0, int uvc = 0, int uvd = 0, int mat_id = 0) : this(a, b, c, d, mat_id)
        {
            data[5] = uva;
            data[6] = uvb;
            data[7] = uvc;
            data[8] = uvd;
        }

        public int A { get { return data[1]; } set { data[1] = value; } }
        public int B { get { return data[2]; } set { data[2] = value; } }
        public int C { get { return data[3]; } set { data[3] = value; } }
        public int D { get { return data[4]; } set { data[4] = value; } }

        public int UVa { get { return data[5]; } set { data[5] = value; } }
        public int UVb { get { return data[6]; } set { data[6] = value; } }
        public int UVc { get { return data[7]; } set { data[7] = value; } }
        public int UVd { get { return data[8]; } set { data[8] = value; } }

        public int MatID { get { return data[9]; } set { data[9] = value; } }
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// Concatenates each element's Data in order; for example, two Vec3 give 6 floats.
        /// </summary>
        public static float[] ToFlatArray(this IEnumerable<Vec3> arr) { return arr.SelectMany(x => x.Data).ToArray(); }
        public static float[] ToFlatArray(this IEnumerable<Vec2> arr) { return arr.SelectMany(x => x.Data).ToArray(); }
        /// <summary>
        /// Each record keeps its own length, so a list with a triangle and a quad yields 8 + 10 =
        /// 18 ints, each record starting with its type element.
        /// </summary>
        public static int[] ToFlatArray(this IEnumerable<Face> arr) { return arr.SelectMany(x => x.Data).ToArray(); }
    }
}
