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

        [Fact]
        public void SelfCalibrationMovesToTheScenesTiltAndHeight()
        {
            Camera camera = new Camera();
            camera.Open();
            Calculator calc = new Calculator();
            Calculator.Global.firstRun = true;
            for (int i = 0; i < 100; ++i)
            {
                calc.CalculateStuff(camera.GetFrame(), 0.7f, 12f, refColumn);
            }
            Assert.Equal(15f, Calculator.Global.soll_verdrehung, 0);
            Assert.Equal(0.8f, Calculator.Global.soll_verschiebung, 2);
        }
    }
}
