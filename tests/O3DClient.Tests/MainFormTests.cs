using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CurbPlugin;
using Microsoft.DirectX;
using O3DClient;
using Xunit;

// The plugin keeps its state in static fields and the windows share one display
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace O3DClient.Tests
{
    public class MainFormTests
    {
        #region Helpers

        internal static MainForm OpenForm()
        {
            MainForm form = new MainForm();
            form.Show();
            // This lets the load and show handlers run before a test reads the controls.
            Application.DoEvents();
            return form;
        }

        internal static T Find<T>(Form form, string name) where T : Control
        {
            // The search is recursive, and [0] throws IndexOutOfRangeException when no control has
            // that name.
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Runs the message loop, so the frame timer ticks, until done or ten seconds passed.
        /// </summary>
        internal static void Pump(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // This returns without failing after ten seconds, so callers assert the condition
            // again afterwards.
            while (!done() && watch.ElapsedMilliseconds < 10000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        internal static void Frames(MainForm form, int count)
        {
            int seen = 0;
            object last = null;
            Pump(delegate
            {
                // Frames are compared by reference, so only a newly assigned frame counts. The
                // first change may be the frame already shown before the call, hence seen > count.
                if (form.frame != last) { last = form.frame; seen++; }
                return seen > count;
            });
        }

        // Raises a protected event method, as the user's mouse would
        private static void Raise(Control control, string method, EventArgs e)
        {
            // A misspelled method name gives null here and a NullReferenceException on Invoke.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        private static Bitmap Draw(MainForm form)
        {
            PictureBox view = Find<PictureBox>(form, "viewPictureBox");
            Bitmap bmp = new Bitmap(view.Width, view.Height);
            view.DrawToBitmap(bmp, new Rectangle(0, 0, view.Width, view.Height));
            return bmp;
        }

        private static int Count(Bitmap bmp, Color color)
        {
            int n = 0;
            // Only exact ARGB matches count, so blended edge pixels are left out.
            for (int x = 0; x < bmp.Width; ++x)
                for (int y = 0; y < bmp.Height; ++y)
                    if (bmp.GetPixel(x, y).ToArgb() == color.ToArgb()) n++;
            return n;
        }

        #endregion

        [Fact]
        public void StartShowsThePluginTabWithItsControlsAndReferenceColumn()
        {
            MainForm form = OpenForm();
            TabPage page = Find<TabControl>(form, "pluginTabControl").TabPages[0];
            Assert.StartsWith("Curb Detection ", page.Text);
            Assert.Contains(MasterRoutine.Global.distanceLabel, page.Controls.Cast<Control>());
            Assert.Contains(MasterRoutine.Global.refColLabel, page.Controls.Cast<Control>());
            Assert.NotNull(MasterRoutine.Global.refColLabel.Image);
            // Global is static and outlives the form, so the column is put back after the test.
            float[] saved = MasterRoutine.Global.refColumn;
            form.Close();

            // An all-zero reference column is drawn as a flat line
            MasterRoutine.Global.settings.RefColumn = string.Join(",", Enumerable.Repeat("0", 64));
            form = OpenForm();
            Bitmap image = (Bitmap)MasterRoutine.Global.refColLabel.Image;
            // A value of zero is drawn 5 pixels above the image's bottom edge.
            Assert.Equal(Color.Orange.ToArgb(), image.GetPixel(image.Width / 2, image.Height - 5).ToArgb());
            MasterRoutine.Global.refColumn = saved;
            form.Close();
        }

        [Fact]
        public void DetectionReadsTheSceneAndMarksTheView()
        {
            MainForm form = OpenForm();
            Button start = Find<Button>(form, "startButton");
            start.PerformClick();
            Frames(form, 10);
            Assert.Equal(0.5, float.Parse(MasterRoutine.Global.distanceLabel.Text), 0.01);
            Assert.Equal(0, float.Parse(MasterRoutine.Global.angleLabel.Text), 0.5);
            Assert.Equal("50", MasterRoutine.Global.qualityALabel.Text);
            Bitmap view = Draw(form);
            Assert.True(Count(view, Color.Red) > 100, "line mark drawn");
            // About one frame in 600 has a seed too noisy to grow the plane; a later frame shows it
            Pump(() => Count(Draw(form), Color.LimeGreen) > 1000);
            // Pump gives up silently, so the mask is asserted here.
            Assert.True(Count(Draw(form), Color.LimeGreen) > 1000, "plane mask drawn");

            // Another scene gives its own distance
            start.PerformClick();
            Environment.SetEnvironmentVariable("O3D_SCENE", "0.4,0.1,0.8,15");
            start.PerformClick();
            Frames(form, 10);
            Environment.SetEnvironmentVariable("O3D_SCENE", null);
            Assert.Equal(0.4, float.Parse(MasterRoutine.Global.distanceLabel.Text), 0.01);
            form.Close();
        }

        [Fact]
        public void CatchStoresTheMeanProfileOnlyOnceFramesArrive()
        {
            MainForm form = OpenForm();
            LinkLabel catchLink = MasterRoutine.Global.catchLinkLabel;
            float[] saved = MasterRoutine.Global.refColumn;
            Image shown = MasterRoutine.Global.refColLabel.Image;
            // Catch stays disabled until detection starts.
            Assert.False(catchLink.Enabled);

            // Before the first frame: "No Image Source", the old column stays
            MasterRoutine.Global.transformedImageData = null;
            // Calling OnClick directly bypasses Enabled, so the disabled link still runs its
            // handler.
            Raise(catchLink, "OnClick", EventArgs.Empty);
            Assert.Same(saved, MasterRoutine.Global.refColumn);
            // The image is replaced even though the column is kept.
            Assert.NotSame(shown, MasterRoutine.Global.refColLabel.Image);

            Find<Button>(form, "startButton").PerformClick();
            Assert.True(catchLink.Enabled);
            Frames(form, 3);
            shown = MasterRoutine.Global.refColLabel.Image;
            Raise(catchLink, "OnClick", EventArgs.Empty);
            float[] caught = MasterRoutine.Global.refColumn;
            // In the default scene column 10 lies at Y = -1.0, on the 0.1 m curb, and column 50
            // lies at Y = -0.2, on the road.
            Assert.Equal(0.1, caught[10], 0.01);
            Assert.Equal(0, caught[50], 0.01);
            Assert.NotSame(shown, MasterRoutine.Global.refColLabel.Image);

            MasterRoutine.Global.refColumn = saved;
            form.Close();
        }

        [Fact]
        public void SettingsComeBackInTheNextWindow()
        {
            MainForm form = OpenForm();
            NumericUpDown translation = MasterRoutine.Global.translationNumericUpDown;
            NumericUpDown rotation = MasterRoutine.Global.rotationNumericUpDown;
            NumericUpDown included = MasterRoutine.Global.includedNumericUpDown;
            // These are restored below so the values persisted for later tests stay as they were.
            decimal[] saved = { translation.Value, rotation.Value, included.Value };
            int ports = MasterRoutine.Global.portNameComboBox.Items.Count;
            MasterRoutine.Global.showLineCheckBox.Checked = false;
            translation.Value = 1.234m;
            rotation.Value = 20.5m;
            included.Value = 7;
            form.Close();

            form = OpenForm();
            Assert.False(MasterRoutine.Global.showLineCheckBox.Checked);
            Assert.Equal(1.234m, MasterRoutine.Global.translationNumericUpDown.Value);
            Assert.Equal(20.5m, MasterRoutine.Global.rotationNumericUpDown.Value);
            Assert.Equal(7m, MasterRoutine.Global.includedNumericUpDown.Value);

            MasterRoutine.Global.showLineCheckBox.Checked = true;
            MasterRoutine.Global.translationNumericUpDown.Value = saved[0];
            MasterRoutine.Global.rotationNumericUpDown.Value = saved[1];
            MasterRoutine.Global.includedNumericUpDown.Value = saved[2];
            form.Close();

            // A port saved when one more was listed, as before its adapter was unplugged, comes back as None
            MasterRoutine.Global.settings.ComPortIndex = ports;
            form = OpenForm();
            // Global's controls belong to the most recently opened form.
            Assert.Same(form, MasterRoutine.Global.portNameComboBox.FindForm());
            Assert.Equal("None", MasterRoutine.Global.portNameComboBox.Text);
            form.Close();
        }

        [Fact]
        public void DragTurnsTheView()
        {
            MainForm form = OpenForm();
            Find<Button>(form, "startButton").PerformClick();
            // One frame is taken and then detection stops, so only the drag can change the
            // picture.
            Frames(form, 1);
            Find<Button>(form, "startButton").PerformClick();
            Bitmap before = Draw(form);

            PictureBox view = Find<PictureBox>(form, "viewPictureBox");
            Raise(view, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 200, 180, 0));
            Raise(view, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 260, 220, 0));
            // Quaternion has no Equals override, so all four components are compared field by
            // field.
            Assert.NotEqual(Quaternion.Identity, form.rotation);
            Bitmap after = Draw(form);
            Assert.NotEqual(Count(before, Color.Gray), Count(after, Color.Gray));
            form.Close();
        }
    }
}
