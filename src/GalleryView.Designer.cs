namespace Gallery
{
    partial class GalleryView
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
            this.fpnlImages = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlControls = new System.Windows.Forms.Panel();
            this.lblWorking = new System.Windows.Forms.Label();
            this.oMinSize = new System.Windows.Forms.NumericUpDown();
            this.cbxZoom = new System.Windows.Forms.CheckBox();
            this.oThumbSize = new System.Windows.Forms.NumericUpDown();
            this.lnkFilter = new System.Windows.Forms.LinkLabel();
            this.lnkTips = new System.Windows.Forms.LinkLabel();
            this.lblMin = new System.Windows.Forms.Label();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.pnlControls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.oMinSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.oThumbSize)).BeginInit();
            this.SuspendLayout();
            // 
            // fpnlImages
            // 
            this.fpnlImages.AutoScroll = true;
            this.fpnlImages.BackColor = System.Drawing.Color.White;
            this.fpnlImages.Cursor = System.Windows.Forms.Cursors.Default;
            this.fpnlImages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fpnlImages.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fpnlImages.Location = new System.Drawing.Point(0, 25);
            this.fpnlImages.Name = "fpnlImages";
            this.fpnlImages.Size = new System.Drawing.Size(652, 347);
            this.fpnlImages.TabIndex = 0;
            this.fpnlImages.Click += new System.EventHandler(this.fpnlImages_Click);
            // 
            // pnlControls
            // 
            this.pnlControls.Controls.Add(this.lblWorking);
            this.pnlControls.Controls.Add(this.oMinSize);
            this.pnlControls.Controls.Add(this.cbxZoom);
            this.pnlControls.Controls.Add(this.oThumbSize);
            this.pnlControls.Controls.Add(this.lnkFilter);
            this.pnlControls.Controls.Add(this.lnkTips);
            this.pnlControls.Controls.Add(this.lblMin);
            this.pnlControls.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlControls.Location = new System.Drawing.Point(0, 0);
            this.pnlControls.Name = "pnlControls";
            this.pnlControls.Size = new System.Drawing.Size(652, 25);
            this.pnlControls.TabIndex = 1;
            // 
            // lblWorking
            // 
            this.lblWorking.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblWorking.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblWorking.ForeColor = System.Drawing.Color.Red;
            this.lblWorking.Location = new System.Drawing.Point(461, 1);
            this.lblWorking.Name = "lblWorking";
            this.lblWorking.Size = new System.Drawing.Size(75, 20);
            this.lblWorking.TabIndex = 4;
            this.lblWorking.Text = "working...";
            this.lblWorking.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblWorking.Visible = false;
            // 
            // oMinSize
            // 
            this.oMinSize.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.oMinSize.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.oMinSize.Location = new System.Drawing.Point(208, 2);
            this.oMinSize.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.oMinSize.Name = "oMinSize";
            this.oMinSize.Size = new System.Drawing.Size(55, 21);
            this.oMinSize.TabIndex = 2;
            this.oMinSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTips.SetToolTip(this.oMinSize, "Minimum size (in kilobytes) of images to show in the gallery");
            this.oMinSize.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // cbxZoom
            // 
            this.cbxZoom.AutoSize = true;
            this.cbxZoom.Checked = true;
            this.cbxZoom.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbxZoom.ForeColor = System.Drawing.Color.Black;
            this.cbxZoom.Location = new System.Drawing.Point(267, 4);
            this.cbxZoom.Name = "cbxZoom";
            this.cbxZoom.Size = new System.Drawing.Size(188, 17);
            this.cbxZoom.TabIndex = 3;
            this.cbxZoom.Text = "Stretch images in Fullscreen mode";
            this.toolTips.SetToolTip(this.cbxZoom, "When viewing an image full-screen, stretch the image if needed to fill the scree" +
                    "n");
            this.cbxZoom.UseVisualStyleBackColor = true;
            // 
            // oThumbSize
            // 
            this.oThumbSize.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.oThumbSize.Increment = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.oThumbSize.Location = new System.Drawing.Point(3, 1);
            this.oThumbSize.Maximum = new decimal(new int[] {
            800,
            0,
            0,
            0});
            this.oThumbSize.Minimum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.oThumbSize.Name = "oThumbSize";
            this.oThumbSize.Size = new System.Drawing.Size(48, 21);
            this.oThumbSize.TabIndex = 0;
            this.oThumbSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTips.SetToolTip(this.oThumbSize, "Thumbnail size in pixels");
            this.oThumbSize.Value = new decimal(new int[] {
            150,
            0,
            0,
            0});
            // 
            // lnkFilter
            // 
            this.lnkFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkFilter.AutoSize = true;
            this.lnkFilter.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.lnkFilter.Location = new System.Drawing.Point(542, 4);
            this.lnkFilter.Name = "lnkFilter";
            this.lnkFilter.Size = new System.Drawing.Size(74, 13);
            this.lnkFilter.TabIndex = 5;
            this.lnkFilter.TabStop = true;
            this.lnkFilter.Text = "Filter sessions";
            this.toolTips.SetToolTip(this.lnkFilter, "Filter the selected sessions in the session list to just these images");
            // 
            // lnkTips
            // 
            this.lnkTips.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkTips.AutoSize = true;
            this.lnkTips.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.lnkTips.Location = new System.Drawing.Point(622, 4);
            this.lnkTips.Name = "lnkTips";
            this.lnkTips.Size = new System.Drawing.Size(28, 13);
            this.lnkTips.TabIndex = 6;
            this.lnkTips.TabStop = true;
            this.lnkTips.Text = "Help";
            this.toolTips.SetToolTip(this.lnkTips, "Show tips for using the Gallery viewer");
            this.lnkTips.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkTips_LinkClicked);
            // 
            // lblMin
            // 
            this.lblMin.AutoSize = true;
            this.lblMin.ForeColor = System.Drawing.Color.Black;
            this.lblMin.Location = new System.Drawing.Point(52, 5);
            this.lblMin.Name = "lblMin";
            this.lblMin.Size = new System.Drawing.Size(148, 13);
            this.lblMin.TabIndex = 1;
            this.lblMin.Text = "px thumbs for images > (KB):";
            this.lblMin.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // toolTips
            // 
            this.toolTips.AutomaticDelay = 1500;
            this.toolTips.AutoPopDelay = 5000;
            this.toolTips.InitialDelay = 1500;
            this.toolTips.IsBalloon = true;
            this.toolTips.ReshowDelay = 100;
            this.toolTips.StripAmpersands = true;
            // 
            // GalleryView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.fpnlImages);
            this.Controls.Add(this.pnlControls);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "GalleryView";
            this.Size = new System.Drawing.Size(652, 372);
            this.pnlControls.ResumeLayout(false);
            this.pnlControls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.oMinSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.oThumbSize)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.FlowLayoutPanel fpnlImages;
        private System.Windows.Forms.Panel pnlControls;
        public System.Windows.Forms.CheckBox cbxZoom;
        private System.Windows.Forms.Label lblMin;
        public System.Windows.Forms.NumericUpDown oMinSize;
        private System.Windows.Forms.LinkLabel lnkTips;
        public System.Windows.Forms.ToolTip toolTips;
        public System.Windows.Forms.LinkLabel lnkFilter;
        public System.Windows.Forms.Label lblWorking;
        public System.Windows.Forms.NumericUpDown oThumbSize;
    }
}
