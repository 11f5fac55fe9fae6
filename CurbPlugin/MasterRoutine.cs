/*
 * Builds a settings panel on the host when the plugin is selected, fills it from stored settings,
 * and saves the values back when it is deselected. StartPlugin opens the serial port chosen in the
 * combo box, if any, and enables capture of a reference column; StopPlugin closes the port. Each
 * PerformAction passes the point data, the camera translation and rotation and the reference
 * column to the calculator, shows distance, angle and two quality values, writes a framed record
 * to the open port, and returns the results with optional line and plane marks. All state lives in
 * the static Global class, so SelectPlugin must run before the other members, which read the
 * controls it assigns.
 */
using System;
using System.Collections.Generic;
using Interfaces;
using System.Reflection;
using System.IO.Ports;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace CurbPlugin
{
    /// <summary>
    /// Keeps no instance state: every member reads or writes the static fields of Global, so all
    /// instances share one panel, one port and one reference column.
    /// </summary>
    public class MasterRoutine : IPlugin
    {
        /// <summary>
        /// The control fields stay null until SelectPlugin creates them; a second SelectPlugin adds
        /// new controls and replaces these references.
        /// </summary>
        public static class Global
        {
            public static IHost host;
            /// <summary>
            /// Holds the persisted values; they are read in SelectPlugin and written to disk only
            /// by the Save call in DeselectPlugin.
            /// </summary>
            public static CurbPlugin.Properties.Settings settings = new CurbPlugin.Properties.Settings();
            public static Calculator calc = new Calculator();
            public static SerialPort port;
            /// <summary>
            /// Set from data[0] on every PerformAction and read by CatchRefColumn; while it is
            /// still null, Catch shows a message instead of sampling.
            /// </summary>
            public static PointO3D[] transformedImageData;

            // Reference Column
            public static float[] refColumn;
           
            // Plugin Controls
            public static ComboBox portNameComboBox;
            public static CheckBox showLineCheckBox;
            public static CheckBox showPlaneCheckBox;
            public static Label distanceLabel;
            public static Label angleLabel;
            public static Label qualityALabel;
            public static Label qualityBLabel;
            public static NumericUpDown translationNumericUpDown;
            public static NumericUpDown rotationNumericUpDown;
            public static NumericUpDown includedNumericUpDown;
            public static LinkLabel catchLinkLabel;
            public static Label refColLabel;
        }

        #region IPlugin Members

        public string Name
        {
            get
            {
                return "Curb Detection";
            }
        }

        public string Version
        {
            get 
            {
                // Reads the product version from the file the executing assembly was loaded from.
                return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
            }
        }

        public string Author
        {
            get
            {
                return "JD / RS";
            }
        }

        public PluginType Type
        {
            get
            {
                return PluginType.Calculation;
            }
        }

        public IHost Host
        {
            set
            {
                // Must be set before SelectPlugin, which adds every control through this host.
                Global.host = value;
            }
        }

        /// <summary>
        /// Rows sit 13 pixels apart; captions are placed at x = 6 and their value labels at x = 101
        /// on the same row, so a new row must shift the controls below it.
        /// </summary>
        public void SelectPlugin()
        {
            // Create labels and pictureboxes on user interface

            // Calculation Results Label
            CreateLabel(new Point(6, 17), "Calculation Results", true);

            // Distance Label
            CreateLabel(new Point(6, 30), "Distance [m]:", false);
            // Angle Label
            CreateLabel(new Point(6, 43), "Angle [°]:", false);
            // Quality A Label
            CreateLabel(new Point(6, 56), "Quality A:", false);
            // Quality B Label
            CreateLabel(new Point(6, 69), "Quality B:", false);
            

            // Distance Value Label
            Global.distanceLabel = CreateLabel(new Point(101, 30), "-", false);
            // Angle Value Label
            Global.angleLabel = CreateLabel(new Point(101, 43), "-", false);
            // Quality A Value Label
            Global.qualityALabel = CreateLabel(new Point(101, 56), "-", false);
            // Quality B Value Label
            Global.qualityBLabel = CreateLabel(new Point(101, 69), "-", false);
            

            // Placeholder Picture
            CreatePlaceholder(new Point(6, 82));
                        
            // Result Marks Label
            CreateLabel(new Point(6, 99), "Result Marks:", false);

            // Show Line CheckBox
            CheckBox showLineCheckBox = new CheckBox();
            showLineCheckBox.Location = new Point(104, 98);
            showLineCheckBox.AutoSize = true;
            showLineCheckBox.Text = "Line";
            showLineCheckBox.Checked = Global.settings.LineMark;
            Global.host.AddPluginControl(showLineCheckBox);
            Global.showLineCheckBox = showLineCheckBox;

            // Show Plane CheckBox
            CheckBox showPlaneCheckBox = new CheckBox();
            showPlaneCheckBox.Location = new Point(104, 121);
            showPlaneCheckBox.AutoSize = true;
            showPlaneCheckBox.Text = "Plane";
            showPlaneCheckBox.Checked = Global.settings.PlaneMark;
            Global.host.AddPluginControl(showPlaneCheckBox);
            Global.showPlaneCheckBox = showPlaneCheckBox;

            // Serial Output label
            CreateLabel(new Point(170, 99), "Serial Output:", false);

            // Serial Port Name Combobox
            ComboBox portNameComboBox = new ComboBox();
            portNameComboBox.Location = new Point(253, 96);
            portNameComboBox.Width = 60;
            portNameComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            portNameComboBox.Items.Add("None");
            portNameComboBox.Items.AddRange(SerialPort.GetPortNames());
            // The saved index refers to this list order, with "None" at 0 followed by the ports
            // found now; if fewer ports exist than when it was saved, "None" is selected.
            portNameComboBox.SelectedIndex = Global.settings.ComPortIndex < portNameComboBox.Items.Count ? Global.settings.ComPortIndex : 0;
            Global.host.AddPluginControl(portNameComboBox);
            Global.portNameComboBox = portNameComboBox;
            
            // Placeholder Picture
            CreatePlaceholder(new Point(6, 141));
            
            // Camera Installation Label
            CreateLabel(new Point(6, 154), "Camera Installation", true);

            // Translation-Z Label
            CreateLabel(new Point(6, 172), "Translation Z [m]:", false);
            // Rotation-X Label
            CreateLabel(new Point(170, 172), "Rotation X [°]:", false);

            // Translation-Z Control
            NumericUpDown translationNumericUpDown = new NumericUpDown();
            translationNumericUpDown.Location = new Point(104, 170);
            translationNumericUpDown.Width = 60;
            // A decimal with scale 3, so the maximum is 9.999 m and each step 0.001 m; the minimum
            // stays at the default 0, and a stored TranslationZ outside this range makes the Value
            // assignment throw.
            translationNumericUpDown.Maximum = new decimal(9999, 0, 0, false, 3);
            translationNumericUpDown.DecimalPlaces = 3;
            translationNumericUpDown.Increment = new decimal(1, 0, 0, false, 3);
            translationNumericUpDown.Value = Global.settings.TranslationZ;
            Global.host.AddPluginControl(translationNumericUpDown);
            Global.translationNumericUpDown = translationNumericUpDown;

            // Rotation-X Control
            NumericUpDown rotationNumericUpDown = new NumericUpDown();
            rotationNumericUpDown.Location = new Point(253, 170);
            rotationNumericUpDown.Width = 60;
            // Scale 1 gives a maximum of 359.9 degrees in steps of 0.1 from a minimum of 0.
            rotationNumericUpDown.Maximum = new decimal(3599, 0, 0, false, 1);
            rotationNumericUpDown.DecimalPlaces = 1;
            rotationNumericUpDown.Increment = new decimal(1, 0, 0, false, 1);
            rotationNumericUpDown.Value = Global.settings.RotationX;
            Global.host.AddPluginControl(rotationNumericUpDown);
            Global.rotationNumericUpDown = rotationNumericUpDown;

            // Placeholder Picture
            CreatePlaceholder(new Point(6, 194));

            // Reference Column Label
            CreateLabel(new Point(6, 207), "Reference Column", true);

            // Included Cols Label
            CreateLabel(new Point(170, 225), "Included Cols:", false);
            
            // Included Cols Control
            NumericUpDown includedNumericUpDown = new NumericUpDown();
            includedNumericUpDown.Location = new Point(253, 223);
            includedNumericUpDown.Width = 60;
            // The range 1 to 50 matches the 50 rows CatchRefColumn can reach when it averages rows
            // centred on row 25.
            includedNumericUpDown.Minimum = 1;
            includedNumericUpDown.Maximum = 50;
            includedNumericUpDown.Value = Global.settings.IncludedCols;
            Global.host.AddPluginControl(includedNumericUpDown);
            Global.includedNumericUpDown = includedNumericUpDown;

            // Catch LinkLabel
            LinkLabel catchLinkLabel = new LinkLabel();
            catchLinkLabel.Location = new Point(129, 207);
            catchLinkLabel.AutoSize = true;
            catchLinkLabel.Text = "Catch";
            // Stays disabled until StartPlugin, since before then there is no transformed frame to
            // sample.
            catchLinkLabel.Enabled = false;
            catchLinkLabel.Click += new EventHandler(CatchRefColumn);
            Global.host.AddPluginControl(catchLinkLabel);
            Global.catchLinkLabel = catchLinkLabel;

            // Reference Column Pricture
            Label refColLabel = new Label();
            refColLabel.Location = new Point(6, 223);
            refColLabel.AutoSize = false;
            refColLabel.Width = 158;
            refColLabel.Height = 65;
            refColLabel.BackColor = Color.Black;
            Global.host.AddPluginControl(refColLabel);
            Global.refColLabel = refColLabel;

            // Parse Reference Column String
            string[] ss = Global.settings.RefColumn.Split(',');
            Global.refColumn = new float[64];
            
            CultureInfo ci = CultureInfo.InvariantCulture;
            for (int i = 0; i < 64; ++i)            
            {
                Global.refColumn[i] = Convert.ToSingle(ss[i], ci);
            }

            // Ref Column Image
            Global.refColLabel.Image = GetRefColumnImage();
        }

        public void DeselectPlugin()
        {
            // Save Settings
            Global.settings.LineMark = Global.showLineCheckBox.Checked;
            Global.settings.PlaneMark = Global.showPlaneCheckBox.Checked;
            // Stores the position in the list rather than the port name, so it points to whatever
            // port holds that position when the panel is next built.
            Global.settings.ComPortIndex = Global.portNameComboBox.SelectedIndex;
            Global.settings.TranslationZ = Global.translationNumericUpDown.Value;
            Global.settings.RotationX = Global.rotationNumericUpDown.Value;
            Global.settings.IncludedCols = Global.includedNumericUpDown.Value;
            string refColumnString = "";
            CultureInfo ci = CultureInfo.InvariantCulture;
            for (int i = 0; i < 64; ++i)
            {
                // Each value gets a comma after it, including the last, in the invariant culture
                // so the parse in SelectPlugin reads it back regardless of locale.
                refColumnString += Global.refColumn[i].ToString(ci) + ",";
            }
            Global.settings.RefColumn = refColumnString;

            Global.settings.Save();
        }

        public void StartPlugin()
        {
            // Open COM Port
            string portName = Global.portNameComboBox.Text;
            // A port whose Open failed at an earlier Start is dropped, so only a port opened now
            // gets the results.
            Global.port = null;
            if (portName != "None") 
            {
                Global.port = new SerialPort();            
                // The line runs at 38400 baud, 8 data bits, no parity and one stop bit; if Open
                // throws, the control changes below are skipped and the panel stays editable.
                Global.port.BaudRate = 38400;
                Global.port.DataBits = 8;
                Global.port.Parity = Parity.None;
                Global.port.StopBits = StopBits.One;
                Global.port.PortName = portName;
                Global.port.Open();
            }

            // En/Disable Controls
            Global.portNameComboBox.Enabled = false;
            Global.catchLinkLabel.Enabled = true;
        }

        public void StopPlugin()
        {
            // Close COM Port
            if (Global.port != null)
            {
                Global.port.Close();
                // Clearing the field stops PerformAction from calling SendData after the plugin
                // stops.
                Global.port = null;
            }

            // En/Disable Controls
            Global.portNameComboBox.Enabled = true;
            Global.catchLinkLabel.Enabled = false;
        }

        /// <summary>
        /// args[0] must be a PointO3D array. The calculator's result is read as: 0 transformed
        /// points, 1 distance and 4 angle as floats, 2 and 3 quality values as ints, 5 and 6 line
        /// end points, 7 the plane mark.
        /// </summary>
        public object[] PerformAction(object[] args)
        {
            // Conversion
            PointO3D[] imageData = (PointO3D[])args[0];
            // The controls hold decimals; the calculator takes floats.
            float translationZ = (float)Global.translationNumericUpDown.Value;
            float rotationX = (float)Global.rotationNumericUpDown.Value;
            float[] refColumn = Global.refColumn;

            // Calculation
            object[] data = Global.calc.CalculateStuff(imageData, translationZ, rotationX, refColumn);

            // Serial Output
            if (Global.port != null)
            {
                // The record goes out before the labels update, using the same calculator result.
                SendData(data);
            }

            // Update and Show Transformed Image
            Global.transformedImageData = (PointO3D[])data[0];
            
            // Update Values
            Global.distanceLabel.Text = ((float)data[1]).ToString("0.000");
            Global.angleLabel.Text = ((float)data[4]).ToString("0.000");
            Global.qualityALabel.Text = data[2].ToString();
            Global.qualityBLabel.Text = data[3].ToString();

            // Conversion
            object[] results = new object[7];
            results[0] = data[1];   // Distance
            results[1] = data[4];   // Angle
            results[2] = data[2];   // Quality A
            results[3] = data[3];   // Quality B
            results[4] = data[0];   // Transformed point data
            results[5] = null;      // Line mark data
            results[6] = null;      // Plane mark data

            // The line mark is added only when quality A is at least 15, as well as when the box
            // is checked; otherwise slot 5 stays null.
            if (Global.showLineCheckBox.Checked && (int)data[2]>=15)
            {
                // Result Line
                ResultMarker lineMark = new ResultMarker();
                lineMark.point1 = (PointO3D)data[5];
                lineMark.point2 = (PointO3D)data[6];
                lineMark.radius = 0.01f;
                lineMark.color = Color.Red;
                results[5] = lineMark;              
            }

            if (Global.showPlaneCheckBox.Checked)
            {
                // The plane mark is passed through from data[7] unchanged.
                results[6] = data[7];
            }

            return results;
        }

        #endregion

        #region Helpers

        private Label CreateLabel(Point location, String text, bool bold)
        {
            Label label = new Label();
            label.Location = location;
            label.AutoSize = true;
            label.Text = text;
            Global.host.AddPluginControl(label);
            // The bold font is derived from the label's current font, after the host has added it.
            if (bold) { label.Font = new Font(label.Font, FontStyle.Bold); }
            return label;
        }

        /// <summary>
        /// Draws a 307 by 13 pixel separator bar between the panel's sections.
        /// </summary>
        private void CreatePlaceholder(Point location)
        {
            Label label = new Label();
            label.Location = location;
            label.AutoSize = false;
            label.Width = 307;
            label.Height = 13;            
            label.Image = GetPlaceholderImage(label.Width, label.Height);
            Global.host.AddPluginControl(label);
        }

        private Bitmap GetPlaceholderImage(int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(bmp);
            // Integer division puts the line at y = 6 for a height of 13.
            g.DrawLine(Pens.Orange, new Point(0, height / 2), new Point(width, height / 2));
            g.Dispose();
            return bmp;
        }

        /// <summary>
        /// Plots the 64 reference values across the label's area with a small inset. Because min
        /// and max start at 0, the range always includes zero: values between 2 and 5 plot against
        /// 0 to 5, not 2 to 5.
        /// </summary>
        private Bitmap GetRefColumnImage()
        {
            // Destination Image Properties
            int w = Global.refColLabel.Width;
            int h = Global.refColLabel.Height;
            Bitmap bmp = new Bitmap(w, h);
            Graphics g = Graphics.FromImage(bmp);

            // Data Min Max
            float[] data = Global.refColumn;
            float max = 0.0f;
            float min = 0.0f;
            for (int i = 0; i < 64; ++i)
            {
                if (data[i] > max) max = data[i];
                if (data[i] < min) min = data[i];
            }
            // An all-zero column has no range; it is drawn as a flat line at the bottom.
            if (max == min) max = min + 1f;

            // Data Points
            PointF[] points = new PointF[64];
            for (int i = 0; i < 64; ++i)
            {
                // With the label's 158 pixel width, column 0 lands at x = 3 and column 63 at 63 *
                // 154 / 64 + 3, about 154.6.
                points[i].X = i * (w - 4f) / 64f + 3f;
                // Maps min to the bottom inset (h - 5) and max to the top inset (5).
                points[i].Y = h - 5f - (data[i] - min) * (h - 10f) / (max - min);
            }

            // Rendering
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            Pen pen = new Pen(Color.Orange, 2.0f);
            g.DrawLines(pen, points);
            // The pen and graphics hold GDI handles, so both are disposed once drawing is done;
            // the bitmap is returned for the label to show.
            pen.Dispose();
            g.Dispose();
            
            return bmp;
        }
        
        /// <summary>
        /// Handles clicks on Catch; without any frame yet it only draws a message into the label
        /// and leaves refColumn unchanged.
        /// </summary>
        private void CatchRefColumn(Object sender, EventArgs e)
        {
            if (Global.transformedImageData == null) 
            {
                // Destination Image Properties
                int w = Global.refColLabel.Width;
                int h = Global.refColLabel.Height;
                Bitmap bmp = new Bitmap(w, h);
                Graphics g = Graphics.FromImage(bmp);

                string message = "No Image Source";
                Font font = new Font("Tahoma", 7f);
                g.DrawString(message, font, Brushes.Orange, 5f, 5f);
                font.Dispose();
                g.Dispose();
                
                Global.refColLabel.Image = bmp;
                return; 
            }

            // Average the reference column over the included middle rows of the data
            Global.refColumn = new float[64];
            for (int x = 0; x < 64; ++x)
            {
                for (int y = 0; y < Global.includedNumericUpDown.Value; ++y)
                {
                    // Points are read as rows of 64; with 5 included rows, 5 / 2 = 2 gives rows 23
                    // to 27, and with 50 rows, rows 0 to 49, so each frame must hold at least 50 *
                    // 64 = 3200 points.
                    int i = (25 - (int)Global.includedNumericUpDown.Value / 2 + y) * 64 + x;
                    Global.refColumn[x] += Global.transformedImageData[i].Z;
                }
                // Dividing by the included row count turns the summed Z values into a mean per
                // column.
                Global.refColumn[x] /= (float)Global.includedNumericUpDown.Value;                
            }

            // Ref Column Image            
            Global.refColLabel.Image = GetRefColumnImage();
        }

        /// <summary>
        /// Builds a 21-byte record: byte 2 to start, fields separated by ';', each field written as
        /// hex digits with the lowest nibble first, a one-byte sum, then CR and LF.
        /// </summary>
        private void SendData(object[] data)
        {
            // Convert
            int distance = (int)((float)data[1] * 1000.0f);
            int angle = (int)((float)data[4] * 100.0f);
            int qa = (int)data[2];
            int qb = (int)data[3];
            
            // Output Array
            Byte[] output = new Byte[21];
            output[0] = 2;          // Start
            output[1] = (Byte)';';  // Separator
            // Four digits keep only the low 16 bits of each value, so a negative value is sent as
            // its two's complement low bits.
            output[2] = (Byte)HexToASCII(distance);
            output[3] = (Byte)HexToASCII(distance >> 4);
            output[4] = (Byte)HexToASCII(distance >> 8);
            output[5] = (Byte)HexToASCII(distance >> 12);
            output[6] = (Byte)';';  // Separator
            output[7] = (Byte)HexToASCII(angle);
            output[8] = (Byte)HexToASCII(angle >> 4);
            output[9] = (Byte)HexToASCII(angle >> 8);
            output[10] = (Byte)HexToASCII(angle >> 12);
            output[11] = (Byte)';'; // Separator
            // Each quality value keeps only its low 8 bits in two digits.
            output[12] = (Byte)HexToASCII(qa);
            output[13] = (Byte)HexToASCII(qa >> 4);
            output[14] = (Byte)';'; // Separator
            output[15] = (Byte)HexToASCII(qb);
            output[16] = (Byte)HexToASCII(qb >> 4);
            output[17] = (Byte)';'; // Separator

            // CRC
            for (int i = 0; i < 18; ++i) output[18] += output[i];

            // End
            output[19] = 13;
            output[20] = 10;

            // Send
            Global.port.Write(output, 0, 21);
        }

        /// <summary>
        /// Keeps only the lowest 4 bits and maps 0 to 9 to the characters '0' to '9' (+48) and 10
        /// to 15 to 'A' to 'F' (+55); for example 13 gives 68, which is 'D'.
        /// </summary>
        private char HexToASCII(int i)
        {
            char c;
            if ((i & 15) > 9) c = (char)((i & 15) + 55);
            else c = (char)((i & 15) + 48);
            return c;
        }
        #endregion
    }
}
