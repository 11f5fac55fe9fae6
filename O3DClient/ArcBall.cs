using System;
using Microsoft.DirectX;

namespace O3DClient
{
    /// <summary>
    /// Maps 2D drag positions onto a unit sphere and turns the arc between two sphere points into a
    /// rotation applied on top of the rotation held when the drag began.
    /// </summary>
    public class ArcBall
    {
        /*------*\
         * Data *
        \*------*/

        #region Data

        private Vector2 startPoint;
        private Quaternion startRotation;

        private float width;
        private float height;

        private Vector3 startVector = new Vector3(0, 0, 1);
        #endregion


        /*---------------*\
         * Initialization *
        \*---------------*/

        #region Initialization
        public ArcBall(float width, float height)
        {
            this.width = width;
            this.height = height;
        }
        #endregion


        /*---------------------*\
         * Public Class Method *
        \*---------------------*/
       
        #region Public Class Methods
        /// <summary>
        /// Start dragging
        /// </summary>
        /// <param name="startPoint">Starting point for dragging procedure</param>
        /// <param name="rotation">Starting rotation</param>
        public void StartDrag(Vector2 startPoint, Quaternion rotation)
        {
            // Must be called before Update; until then startRotation is the default quaternion.
            this.startPoint = startPoint;
            startVector = MapToSphere(startPoint);
            startRotation = rotation;
        }

        /// <summary>
        /// Calculate new ArcBall rotation
        /// </summary>
        /// <param name="currentPoint">Current coordinate</param>
        /// <param name="result">reference to Quarionom of rotation</param>
        public void Update(Vector2 currentPoint, ref Quaternion result)
        {
            Vector3 endVector = MapToSphere(currentPoint);

            // The cross product of two unit vectors gives the axis scaled by the sine of the angle
            // between them, and the dot product gives its cosine.
            Vector3 rotateAxis = Vector3.Cross(startVector, endVector);
            float rotateAngle = Vector3.Dot(startVector, endVector);

            Quaternion rotation = new Quaternion(rotateAxis.X,
                                                 rotateAxis.Y,
                                                 -rotateAxis.Z, //as due to opengl concepts
                                                 -rotateAngle);

            // Composes with the rotation stored at drag start, so each update replaces the
            // previous result rather than accumulating it.
            result = Quaternion.Multiply(startRotation, rotation);
        }
        #endregion

        /*---------------------*\
         * Privite Class Methods *
        \*---------------------*/

        /// <summary>
        /// map from 2d acoordinates to 3d with sphere
        /// </summary>
        /// <param name="point">2d coordinate</param>
        /// <returns>3d Vector coordinate</returns>
        private Vector3 MapToSphere(Vector2 point)
        {
            // Scales point coordinates to [-1, 1] with y pointing up; for a 200x100 area, point
            // (150, 25) maps to x = 0.5, y = 0.5.
            float x = point.X / (width / 2);
            x--;
            float y = point.Y / (height / 2);
            y = 1 - y;

            // Points outside the unit circle get z = 0 and land on the sphere's rim after
            // normalizing.
            float z = 1 - x * x - y * y;
            z = z > 0 ? (float)Math.Sqrt(z) : 0;

            return Vector3.Normalize(new Vector3(x, y, z));

        }
    }
}
