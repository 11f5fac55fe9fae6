// Stand-in for Managed DirectX (Microsoft.DirectX), a Windows renderer that no registry serves.
// It holds only the vector and quaternion math that ArcBall and MainForm call, done by System.Numerics.
using Numerics = System.Numerics;

namespace Microsoft.DirectX
{
    #region Vector2

    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float valueX, float valueY)
        {
            X = valueX;
            Y = valueY;
        }
    }

    #endregion

    #region Vector3

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float valueX, float valueY, float valueZ)
        {
            X = valueX;
            Y = valueY;
            Z = valueZ;
        }

        public static Vector3 Cross(Vector3 left, Vector3 right)
        {
            return From(Numerics.Vector3.Cross(left.ToNumerics(), right.ToNumerics()));
        }

        public static float Dot(Vector3 left, Vector3 right)
        {
            return Numerics.Vector3.Dot(left.ToNumerics(), right.ToNumerics());
        }

        public static Vector3 Normalize(Vector3 source)
        {
            return From(Numerics.Vector3.Normalize(source.ToNumerics()));
        }

        /// <summary>
        /// Transforms the point by the matrix (row vector times matrix) and divides by w.
        /// </summary>
        public static Vector3 TransformCoordinate(Vector3 source, Matrix sourceMatrix)
        {
            // System.Numerics Transform does not divide by w, unlike Managed DirectX
            // TransformCoordinate; the results agree only when the matrix's last column is (0, 0,
            // 0, 1).
            return From(Numerics.Vector3.Transform(source.ToNumerics(), sourceMatrix.value));
        }

        private Numerics.Vector3 ToNumerics()
        {
            return new Numerics.Vector3(X, Y, Z);
        }

        private static Vector3 From(Numerics.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }
    }

    #endregion

    #region Quaternion

    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float valueX, float valueY, float valueZ, float valueW)
        {
            X = valueX;
            Y = valueY;
            Z = valueZ;
            W = valueW;
        }

        public static Quaternion Identity
        {
            get { return new Quaternion(0, 0, 0, 1); }
        }

        /// <summary>
        /// The rotation q1 followed by the rotation q2.
        /// </summary>
        public static Quaternion Multiply(Quaternion q1, Quaternion q2)
        {
            return From(Numerics.Quaternion.Concatenate(q1.ToNumerics(), q2.ToNumerics()));
        }

        internal Numerics.Quaternion ToNumerics()
        {
            return new Numerics.Quaternion(X, Y, Z, W);
        }

        private static Quaternion From(Numerics.Quaternion q)
        {
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }
    }

    #endregion

    #region Matrix

    public struct Matrix
    {
        internal Numerics.Matrix4x4 value;

        public static Matrix RotationQuaternion(Quaternion quat)
        {
            Matrix m = new Matrix();
            m.value = Numerics.Matrix4x4.CreateFromQuaternion(quat.ToNumerics());
            return m;
        }
    }

    #endregion
}
