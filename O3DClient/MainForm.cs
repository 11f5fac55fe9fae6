using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Interfaces;
using Microsoft.DirectX;
using O3DCamera;

namespace O3DClient
{
    /// <summary>
    /// Main window and plugin host: a tab page per plugin, a Start/Stop button that runs the camera,
    /// and a 3D view of the camera's points with the marks the shown plugin returns.
    /// </summary>
    public partial class MainForm : Form, IHost
    {
        #region Data

        private Camera camera = new Camera();
        private TabPage shownPage;
        private ArcBall arcBall;

        // What the view draws
        internal PointO3D[] frame;
        internal ResultMarker lineMark;
        internal int[] plane;
        internal Quaternion rotation = Quaternion.Identity;

        #endregion

        #region Initialization

        public MainForm()
        {
            InitializeComponent();
            arcBall = new ArcBall(viewPictureBox.Width, viewPictureBox.Height);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Every public plugin class in the DLLs beside O3DClient.exe gets a tab page
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                {
                    if (type.IsClass && !type.IsAbstract && typeof(IPlugin).IsAssignableFrom(type))
                    {
                        IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
                        plugin.Host = this;
                        TabPage page = new TabPage(plugin.Name + " " + plugin.Version);
                        page.Tag = plugin;
                        pluginTabControl.TabPages.Add(page);
                    }
                }
            }
            ShowPlugin(pluginTabControl.SelectedTab);
        }

        #endregion

        #region IHost Members

        public void AddPluginControl(Control control)
        {
            shownPage.Controls.Add(control);
        }

        #endregion

        #region Plugin Pages

        private IPlugin ShownPlugin
        {
            get { return (IPlugin)shownPage.Tag; }
        }

        /// <summary>
        /// Deselects the plugin shown so far and selects the one on the given page (none for null).
        /// </summary>
        private void ShowPlugin(TabPage page)
        {
            if (shownPage != null)
            {
                ShownPlugin.DeselectPlugin();
                shownPage.Controls.Clear();
            }
            shownPage = page;
            if (shownPage != null)
            {
                authorLabel.Text = "Author: " + ShownPlugin.Author;
                ShownPlugin.SelectPlugin();
            }
        }

        private void pluginTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (pluginTabControl.SelectedTab != shownPage)
            {
                ShowPlugin(pluginTabControl.SelectedTab);
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (frameTimer.Enabled)
            {
                StopCamera();
            }
            // Saves the plugin's settings
            ShowPlugin(null);
        }

        #endregion

        #region Camera

        private void startButton_Click(object sender, EventArgs e)
        {
            if (frameTimer.Enabled)
            {
                StopCamera();
            }
            else
            {
                camera.Open();
                ShownPlugin.StartPlugin();
                frameTimer.Start();
                startButton.Text = "Stop";
            }
        }

        private void StopCamera()
        {
            frameTimer.Stop();
            ShownPlugin.StopPlugin();
            camera.Close();
            startButton.Text = "Start";
        }

        private void frameTimer_Tick(object sender, EventArgs e)
        {
            frame = camera.GetFrame();
            if (ShownPlugin.Type == PluginType.Calculation)
            {
                object[] results = ShownPlugin.PerformAction(new object[] { frame });
                lineMark = (ResultMarker)results[5];
                plane = (int[])results[6];
            }
            viewPictureBox.Invalidate();
        }

        #endregion

        #region 3D View

        private void viewPictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            arcBall.StartDrag(new Vector2(e.X, e.Y), rotation);
        }

        private void viewPictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                arcBall.Update(new Vector2(e.X, e.Y), ref rotation);
                viewPictureBox.Invalidate();
            }
        }

        private void viewPictureBox_Paint(object sender, PaintEventArgs e)
        {
            if (frame == null) return;

            // The points turn about their centre
            Vector3 centre = new Vector3(0, 0, 0);
            foreach (PointO3D p in frame)
            {
                centre.X += p.X / frame.Length;
                centre.Y += p.Y / frame.Length;
                centre.Z += p.Z / frame.Length;
            }
            Matrix m = Matrix.RotationQuaternion(rotation);

            // Plane mask is in reversed order: point i goes with plane[3199 - i]
            for (int i = 0; i < frame.Length; ++i)
            {
                Brush brush = plane != null && plane[3199 - i] != 0 ? Brushes.LimeGreen : Brushes.Gray;
                PointF s = Project(frame[i], centre, m);
                e.Graphics.FillRectangle(brush, s.X - 1, s.Y - 1, 2, 2);
            }

            if (lineMark != null)
            {
                using (Pen pen = new Pen(lineMark.color, 3f))
                {
                    e.Graphics.DrawLine(pen, Project(lineMark.point1, centre, m), Project(lineMark.point2, centre, m));
                }
            }
        }

        /// <summary>
        /// Turns a camera point about the centre and maps it to the view, 200 pixels per metre.
        /// </summary>
        private PointF Project(PointO3D p, Vector3 centre, Matrix m)
        {
            Vector3 v = Vector3.TransformCoordinate(new Vector3(p.X - centre.X, p.Y - centre.Y, p.Z - centre.Z), m);
            return new PointF(viewPictureBox.Width / 2f + v.X * 200f, viewPictureBox.Height / 2f - v.Y * 200f);
        }

        #endregion
    }
}
