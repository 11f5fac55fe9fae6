/*
 * Plain mutable holder pairing two points with a radius and color.
 */
using System.Drawing;

namespace Interfaces
{
    public class ResultMarker
    {
        public PointO3D point1;
        public PointO3D point2;
        public float radius;
        public Color color;
    }
}
