using System;
using System.Globalization;
using System.Linq;
using CurbPlugin;
using Interfaces;
using O3DCamera;
using Xunit;

namespace O3DClient.Tests
{
    public class CalculatorTests
    {
        // The default settings' curb profile
        private static readonly float[] refColumn = new CurbPlugin.Properties.Settings().RefColumn.Split(',').Take(64).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();

        /// <summary>
        /// A frame in world coordinates, 2 cm apart; the curb stands 0.1 m high where curb(row, point) holds.
        /// </summary>
        private static PointO3D[] Scene(Func<int, PointO3D, bool> curb)
        {
            PointO3D[] frame = new PointO3D[3200];
            for (int row = 0; row < 50; ++row)
            {
                for (int column = 0; column < 64; ++column)
                {
                    PointO3D p = new PointO3D();
                    p.X = 0.02f * (row - 24.5f);
                    p.Y = -1.2f + 0.02f * column;
                    p.Z = curb(row, p) ? 0.1f : 0f;
                    frame[row * 64 + column] = p;
                }
            }
            return frame;
        }

        [Fact]
        public void SelfCalibrationMovesToTheScenesTiltAndHeight()
        {
            // A camera mounted far higher than the first guess, then one near it
            foreach (string height in new[] { "4", "0.8" })
            {
                Environment.SetEnvironmentVariable("O3D_SCENE", "0.5,0.1," + height + ",15");
                Camera camera = new Camera();
                camera.Open();
                Environment.SetEnvironmentVariable("O3D_SCENE", null);
                Calculator calc = new Calculator();
                Calculator.Global.firstRun = true;
                for (int i = 0; i < 100; ++i)
                {
                    calc.CalculateStuff(camera.GetFrame(), 0.7f, 12f, refColumn);
                }
                Assert.Equal(15, Calculator.Global.soll_verdrehung, 0.5);
                Assert.Equal(double.Parse(height, CultureInfo.InvariantCulture), Calculator.Global.soll_verschiebung, 0.01);
            }
        }

        [Fact]
        public void DiagonalCurbWhoseFirstRowsShowOnlyRoadIsFound()
        {
            // The curb edge runs at Y = -0.5 + 0.5 * X (26.6°) from row 5 on
            Calculator.Global.firstRun = true;
            object[] data = new Calculator().CalculateStuff(Scene((row, p) => row >= 5 && p.Y < -0.5f + 0.5f * p.X), 0f, 0f, refColumn);
            Assert.Equal(0.49, (float)data[1], 0.01);
            Assert.Equal(26.5, (float)data[4], 0.5);
            Assert.InRange((int)data[3], 0, 3);

            // From row 1 on the edge is at column 15, where the profile fits at the first window position
            Calculator.Global.firstRun = true;
            data = new Calculator().CalculateStuff(Scene((row, p) => p.Y < (row == 0 ? -0.5f : -0.9f) - 0.01f), 0f, 0f, refColumn);
            Assert.Equal(0.9, (float)data[1], 0.01);
            Assert.Equal(0, (float)data[4], 0.5);
        }
    }
}
