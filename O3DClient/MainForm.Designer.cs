namespace O3DClient
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pluginTabControl = new System.Windows.Forms.TabControl();
            this.startButton = new System.Windows.Forms.Button();
            this.authorLabel = new System.Windows.Forms.Label();
            this.viewPictureBox = new System.Windows.Forms.PictureBox();
            this.frameTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.viewPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // pluginTabControl
            // 
            this.pluginTabControl.Location = new System.Drawing.Point(12, 12);
            this.pluginTabControl.Name = "pluginTabControl";
            this.pluginTabControl.SelectedIndex = 0;
            this.pluginTabControl.Size = new System.Drawing.Size(340, 330);
            this.pluginTabControl.TabIndex = 0;
            this.pluginTabControl.SelectedIndexChanged += new System.EventHandler(this.pluginTabControl_SelectedIndexChanged);
            // 
            // startButton
            // 
            this.startButton.Location = new System.Drawing.Point(12, 350);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(75, 23);
            this.startButton.TabIndex = 1;
            this.startButton.Text = "Start";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // authorLabel
            // 
            this.authorLabel.AutoSize = true;
            this.authorLabel.Location = new System.Drawing.Point(100, 355);
            this.authorLabel.Name = "authorLabel";
            this.authorLabel.Size = new System.Drawing.Size(0, 13);
            this.authorLabel.TabIndex = 2;
            // 
            // viewPictureBox
            // 
            this.viewPictureBox.BackColor = System.Drawing.Color.Black;
            this.viewPictureBox.Location = new System.Drawing.Point(360, 12);
            this.viewPictureBox.Name = "viewPictureBox";
            this.viewPictureBox.Size = new System.Drawing.Size(400, 361);
            this.viewPictureBox.TabIndex = 3;
            this.viewPictureBox.TabStop = false;
            this.viewPictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.viewPictureBox_Paint);
            this.viewPictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.viewPictureBox_MouseDown);
            this.viewPictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.viewPictureBox_MouseMove);
            // 
            // frameTimer
            // 
            this.frameTimer.Interval = 100;
            this.frameTimer.Tick += new System.EventHandler(this.frameTimer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(772, 385);
            this.Controls.Add(this.viewPictureBox);
            this.Controls.Add(this.authorLabel);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.pluginTabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "O3DClient";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.viewPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TabControl pluginTabControl;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Label authorLabel;
        private System.Windows.Forms.PictureBox viewPictureBox;
        private System.Windows.Forms.Timer frameTimer;
    }
}
