namespace FensaTro
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelDevice = new System.Windows.Forms.Label();
            this.comboDevice = new System.Windows.Forms.ComboBox();
            this.labelFirmware = new System.Windows.Forms.Label();
            this.comboFirmware = new System.Windows.Forms.ComboBox();
            this.labelFile = new System.Windows.Forms.Label();
            this.textFile = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.labelAddress = new System.Windows.Forms.Label();
            this.textAddress = new System.Windows.Forms.TextBox();
            this.labelPort = new System.Windows.Forms.Label();
            this.textPort = new System.Windows.Forms.TextBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.labelStatus = new System.Windows.Forms.Label();
            this.buttonStart = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // labelDevice
            //
            this.labelDevice.AutoSize = true;
            this.labelDevice.Location = new System.Drawing.Point(12, 15);
            this.labelDevice.Name = "labelDevice";
            this.labelDevice.Text = "Device:";
            //
            // comboDevice
            //
            this.comboDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboDevice.Location = new System.Drawing.Point(90, 12);
            this.comboDevice.Name = "comboDevice";
            this.comboDevice.Size = new System.Drawing.Size(300, 21);
            this.comboDevice.SelectedIndexChanged += new System.EventHandler(this.FillFilePath);
            //
            // labelFirmware
            //
            this.labelFirmware.AutoSize = true;
            this.labelFirmware.Location = new System.Drawing.Point(12, 45);
            this.labelFirmware.Name = "labelFirmware";
            this.labelFirmware.Text = "Firmware:";
            //
            // comboFirmware
            //
            this.comboFirmware.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboFirmware.Items.AddRange(new object[] { "Application", "Dialcode", "Bootloader" });
            this.comboFirmware.Location = new System.Drawing.Point(90, 42);
            this.comboFirmware.Name = "comboFirmware";
            this.comboFirmware.Size = new System.Drawing.Size(150, 21);
            this.comboFirmware.SelectedIndexChanged += new System.EventHandler(this.FillFilePath);
            //
            // labelFile
            //
            this.labelFile.AutoSize = true;
            this.labelFile.Location = new System.Drawing.Point(12, 75);
            this.labelFile.Name = "labelFile";
            this.labelFile.Text = "File:";
            //
            // textFile
            //
            this.textFile.Location = new System.Drawing.Point(90, 72);
            this.textFile.Name = "textFile";
            this.textFile.Size = new System.Drawing.Size(330, 20);
            //
            // buttonBrowse
            //
            this.buttonBrowse.Location = new System.Drawing.Point(426, 70);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(80, 23);
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            //
            // labelAddress
            //
            this.labelAddress.AutoSize = true;
            this.labelAddress.Location = new System.Drawing.Point(12, 105);
            this.labelAddress.Name = "labelAddress";
            this.labelAddress.Text = "Address:";
            //
            // textAddress
            //
            this.textAddress.Location = new System.Drawing.Point(90, 102);
            this.textAddress.Name = "textAddress";
            this.textAddress.Size = new System.Drawing.Size(200, 20);
            //
            // labelPort
            //
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new System.Drawing.Point(12, 135);
            this.labelPort.Name = "labelPort";
            this.labelPort.Text = "TCP port:";
            //
            // textPort
            //
            this.textPort.Location = new System.Drawing.Point(90, 132);
            this.textPort.Name = "textPort";
            this.textPort.Size = new System.Drawing.Size(80, 20);
            //
            // progressBar1
            //
            this.progressBar1.Location = new System.Drawing.Point(12, 168);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(494, 23);
            //
            // labelStatus
            //
            this.labelStatus.AutoEllipsis = true;
            this.labelStatus.Location = new System.Drawing.Point(12, 198);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(494, 20);
            //
            // buttonStart
            //
            this.buttonStart.Location = new System.Drawing.Point(345, 226);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(75, 23);
            this.buttonStart.Text = "Start";
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            //
            // buttonCancel
            //
            this.buttonCancel.Location = new System.Drawing.Point(431, 226);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            //
            // MainForm
            //
            this.ClientSize = new System.Drawing.Size(518, 261);
            this.Controls.Add(this.labelDevice);
            this.Controls.Add(this.comboDevice);
            this.Controls.Add(this.labelFirmware);
            this.Controls.Add(this.comboFirmware);
            this.Controls.Add(this.labelFile);
            this.Controls.Add(this.textFile);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.labelAddress);
            this.Controls.Add(this.textAddress);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.textPort);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "FensaTro";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelDevice;
        internal System.Windows.Forms.ComboBox comboDevice;
        private System.Windows.Forms.Label labelFirmware;
        internal System.Windows.Forms.ComboBox comboFirmware;
        private System.Windows.Forms.Label labelFile;
        internal System.Windows.Forms.TextBox textFile;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Label labelAddress;
        internal System.Windows.Forms.TextBox textAddress;
        private System.Windows.Forms.Label labelPort;
        internal System.Windows.Forms.TextBox textPort;
        internal System.Windows.Forms.ProgressBar progressBar1;
        internal System.Windows.Forms.Label labelStatus;
        internal System.Windows.Forms.Button buttonStart;
        internal System.Windows.Forms.Button buttonCancel;
    }
}
