using System.Xml.Serialization;

namespace Interfaces
{
    public struct PointO3D
    {
        public float X;
        public float Y;
        public float Z;
        public float I;

        public static PointO3D operator -(PointO3D c1, PointO3D c2)
        {
            PointO3D rez = new PointO3D();
            rez.I = c1.I - c2.I;
            rez.X = c1.X - c2.X;
            rez.Y = c1.Y - c2.Y;
            rez.Z = c1.Z - c2.Z;
            return rez;
        }
        public static PointO3D operator +(PointO3D c1, PointO3D c2)
        {
            PointO3D rez = new PointO3D();
            rez.I = c1.I + c2.I;
            rez.X = c1.X + c2.X;
            rez.Y = c1.Y + c2.Y;
            rez.Z = c1.Z + c2.Z;
            return rez;
        }
        /// <summary>
        /// Multiplies component by component, so (1,2,3,4) times (2,2,2,2) gives (2,4,6,8); this is
        /// neither a dot nor a cross product.
        /// </summary>
        public static PointO3D operator *(PointO3D c1, PointO3D c2)
        {
            PointO3D rez = new PointO3D();
            rez.I = c1.I * c2.I;
            rez.X = c1.X * c2.X;
            rez.Y = c1.Y * c2.Y;
            rez.Z = c1.Z * c2.Z;
            return rez;
        }
        public static PointO3D operator *(PointO3D c1, float c2)
        {
            PointO3D rez = new PointO3D();
            rez.I = c1.I * c2;
            rez.X = c1.X * c2;
            rez.Y = c1.Y * c2;
            rez.Z = c1.Z * c2;
            return rez;
        }
        /// <summary>
        /// Uses float division, so a zero divisor gives infinity or NaN components instead of
        /// throwing.
        /// </summary>
        public static PointO3D operator /(PointO3D c1, float c2)
        {
            PointO3D rez = new PointO3D();
            rez.I = c1.I / c2;
            rez.X = c1.X / c2;
            rez.Y = c1.Y / c2;
            rez.Z = c1.Z / c2;
            return rez;
        }
    }
}
