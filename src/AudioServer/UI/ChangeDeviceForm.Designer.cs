using System;
using System.Drawing;
using System.Windows.Forms;

namespace Com.VelneLia.AudioServer.UI
{
    /// <summary>
    /// Defines a modal message dialog used to ask confirmation about reassigning
    /// the ID for a given device.
    /// </summary>
    /// 
    partial class ChangeDeviceForm
    {
        #region Fields

        /// <summary>
        /// Defines the container for the components in this form.
        /// </summary>
        /// 
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Defines the label that contains the question being asked and the
        /// device ID being changed.
        /// </summary>
        /// 
        private System.Windows.Forms.Label titleLabel;

        /// <summary>
        /// Defines the primary value that is being changed.
        /// </summary>
        /// 
        private System.Windows.Forms.NumericUpDown valueUpDown;

        #endregion

        #region Methods

        /// <summary>
        /// Releases the unmanaged resources used by the form and optionally
        /// releases the managed resources.
        /// </summary>
        ///
        /// <param name="disposing">
        /// True to release both managed and unmanaged resources; false to
        /// release only unmanaged resources.
        /// </param>
        /// 
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disposable.SafeDispose(ref components);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify the contents of
        /// this method with the code editor.
        /// </summary>
        /// 
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(
                    typeof(ChangeDeviceForm));
            this.titleLabel = new Label();
            this.valueUpDown = new NumericUpDown();
            Button acceptButton = new Button();
            Button cancelButton = new Button();
            PictureBox warningBox = new PictureBox();
            Panel divider1Panel = new Panel();
            Panel divider2Panel = new Panel();
            System.Windows.Forms.Label deviceLabel = new System.Windows.Forms.Label();
            
            ((System.ComponentModel.ISupportInitialize)(warningBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)
                (this.valueUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // acceptButton
            // 
            acceptButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom
                | AnchorStyles.Right)));
            acceptButton.Location = new System.Drawing.Point(207, 184);
            acceptButton.Name = "acceptButton";
            acceptButton.Size = new System.Drawing.Size(75, 23);
            acceptButton.TabIndex = 5;
            acceptButton.Text = "&OK";
            acceptButton.UseVisualStyleBackColor = true;
            acceptButton.Click += new EventHandler(this.AcceptButton_Click);
            // 
            // cancelButton
            // 
            cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom
                | AnchorStyles.Right)));
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(287, 184);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 6;
            cancelButton.Text = "&Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new EventHandler(this.CancelButton_Click);
            // 
            // warningBox
            // 
            warningBox.Image = ((System.Drawing.Image)(resources.GetObject(
                "warningBox.Image")));
            warningBox.Location = new System.Drawing.Point(16, 16);
            warningBox.Name = "warningBox";
            warningBox.Size = new System.Drawing.Size(72, 48);
            warningBox.SizeMode = PictureBoxSizeMode.CenterImage;
            warningBox.TabIndex = 2;
            warningBox.TabStop = false;
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new System.Drawing.Font(
                "Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new System.Drawing.Point(96, 20);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(256, 48);
            this.titleLabel.Tag = "Are you sure you want to change the ID for Device {0}?";
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Are you sure you want to change the ID for Device {0}?";
            // 
            // divider1Panel
            // 
            divider1Panel.Anchor = ((AnchorStyles)(((AnchorStyles.Top
                | AnchorStyles.Left) | AnchorStyles.Right)));
            divider1Panel.BackColor = System.Drawing.SystemColors.ControlLight;
            divider1Panel.Location = new System.Drawing.Point(96, 76);
            divider1Panel.Name = "divider1Panel";
            divider1Panel.Size = new System.Drawing.Size(264, 1);
            divider1Panel.TabIndex = 1;
            // 
            // divider2Panel
            // 
            divider2Panel.Anchor = ((AnchorStyles)(((AnchorStyles.Top
                | AnchorStyles.Left) | AnchorStyles.Right)));
            divider2Panel.BackColor = System.Drawing.SystemColors.ControlLight;
            divider2Panel.Location = new System.Drawing.Point(96, 168);
            divider2Panel.Name = "dividerPanel2";
            divider2Panel.Size = new System.Drawing.Size(264, 1);
            divider2Panel.TabIndex = 4;
            // 
            // deviceLabel
            // 
            deviceLabel.AutoSize = true;
            deviceLabel.Location = new System.Drawing.Point(120, 114);
            deviceLabel.Name = "deviceLabel";
            deviceLabel.Size = new System.Drawing.Size(83, 13);
            deviceLabel.TabIndex = 2;
            deviceLabel.Text = "New Device ID:";
            // 
            // valueUpDown
            // 
            this.valueUpDown.Location = new System.Drawing.Point(208, 112);
            this.valueUpDown.Maximum = new decimal(new int[] {
            199,
            0,
            0,
            0});
            this.valueUpDown.Minimum = new decimal(new int[] {
            101,
            0,
            0,
            0});
            this.valueUpDown.Name = "valueUpDown";
            this.valueUpDown.Size = new System.Drawing.Size(72, 22);
            this.valueUpDown.Value = new decimal(new int[] {
            101,
            0,
            0,
            0});
            this.valueUpDown.TabIndex = 3;
            // 
            // ChangeDeviceForm
            // 
            this.AcceptButton = acceptButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = cancelButton;
            this.ClientSize = new System.Drawing.Size(371, 219);
            this.Controls.Add(this.valueUpDown);
            this.Controls.Add(deviceLabel);
            this.Controls.Add(divider2Panel);
            this.Controls.Add(divider1Panel);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(warningBox);
            this.Controls.Add(cancelButton);
            this.Controls.Add(acceptButton);
            this.Font = new System.Drawing.Font(
                "Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangeDeviceForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Change Device ID";
            ((System.ComponentModel.ISupportInitialize)(warningBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(
                this.valueUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
