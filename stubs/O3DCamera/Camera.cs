// Stand-in for the O3D depth camera, a device that is not here. It samples a synthetic road with a
// curb, in the camera's layout: 50 rows of 64 points, index row*64+column, in camera coordinates.
using System;
using System.Globalization;
using Interfaces;

namespace O3DCamera
{
    public class Camera
    {
        #region Data

        private double distance;
        private double curbHeight;
        private double cameraHeight;
        private double tilt;
        private Random random;

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the scene from O3D_SCENE = "distance,curb height,camera height,tilt" (metres,
        /// degrees); without it the scene agrees with the curb plugin's default settings.
        /// </summary>
        public void Open()
        {
            string scene = Environment.GetEnvironmentVariable("O3D_SCENE");
            string[] values = (string.IsNullOrEmpty(scene) ? "0.5,0.1,0.8,15" : scene).Split(',');
            CultureInfo ci = CultureInfo.InvariantCulture;
            distance = Convert.ToDouble(values[0], ci);
            curbHeight = Convert.ToDouble(values[1], ci);
            cameraHeight = Convert.ToDouble(values[2], ci);
            tilt = Convert.ToDouble(values[3], ci) * Math.PI / 180.0;
            random = new Random();
        }

        public void Close()
        {
            random = null;
        }

        /// <summary>
        /// World X runs along the curb, Y across it, Z up; the curb stands where Y is below
        /// -distance. The camera sees world - (0, 0, camera height) turned by -tilt about X.
        /// </summary>
        public PointO3D[] GetFrame()
        {
            PointO3D[] frame = new PointO3D[3200];
            double cos = Math.Cos(-tilt);
            double sin = Math.Sin(-tilt);
            for (int row = 0; row < 50; ++row)
            {
                for (int column = 0; column < 64; ++column)
                {
                    double x = 0.02 * (row - 24.5);
                    double y = -1.2 + 0.02 * column;
                    double z = (y < -distance ? curbHeight : 0) - cameraHeight;

                    PointO3D p = new PointO3D();
                    p.X = (float)(x + Noise());
                    p.Y = (float)(cos * y - sin * z + Noise());
                    p.Z = (float)(sin * y + cos * z + Noise());
                    p.I = 1000f;
                    frame[row * 64 + column] = p;
                }
            }
            return frame;
        }

        #endregion

        #region Helpers

        // About 2 mm of measurement noise
        private double Noise()
        {
            return (random.NextDouble() - 0.5) * 0.004;
        }

        #endregion
    }
}
