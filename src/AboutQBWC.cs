/*
 * A fixed-size product information dialog. Its load handler replaces the designer header text with
 * QBWebConnector.productLongName and appends QBWebConnector.productVersion to the version label.
 * The OK button disposes the form. The second constructor places the window manually, up and to
 * the left of a given point.
 */
using System; 
using System.Drawing; 
using System.ComponentModel; 
using System.Windows.Forms; 

namespace QBWebConnector
{
    public class AboutQBWC : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Label lblHeader;
        private System.Windows.Forms.Label label1;
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        public AboutQBWC()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        public AboutQBWC(int LocX, int LocY, int SizeW, int SizeH)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            // Each size argument moves the window ten pixels: LocX 500, LocY 400, SizeW 2, SizeH 3
            // give (480, 370). Setting StartPosition to Manual first keeps this Location from
            // being overridden by the designer's CenterScreen.
            this.Location = new System.Drawing.Point(LocX - (SizeW*10), LocY - (SizeH*10));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing) 
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutQBWC));
			this.lblHeader = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblHeader
			// 
			this.lblHeader.Font = new System.Drawing.Font("Arial", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.World, ((System.Byte)(0)));
			this.lblHeader.ForeColor = System.Drawing.Color.Green;
			this.lblHeader.Location = new System.Drawing.Point(0, 8);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(312, 23);
			this.lblHeader.TabIndex = 0;
			this.lblHeader.Text = "QuickBooks Web Connector";
			this.lblHeader.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblVersion
			// 
			this.lblVersion.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.World, ((System.Byte)(0)));
			this.lblVersion.ForeColor = System.Drawing.Color.Green;
			this.lblVersion.Location = new System.Drawing.Point(0, 32);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(312, 23);
			this.lblVersion.TabIndex = 1;
			this.lblVersion.Text = "Version ";
			this.lblVersion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((System.Byte)(0)));
			this.label4.ForeColor = System.Drawing.Color.Black;
			this.label4.Location = new System.Drawing.Point(8, 56);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(304, 72);
			this.label4.TabIndex = 4;
			this.label4.Text = "The QuickBooks Web Connector is a software application that runs on Microsoft Wind" +
				"ows and enables specially designed web-based applications to exchange data with" +
				" QuickBooks products. ";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(120, 160);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 5;
			this.buttonOK.Text = "&OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(8, 128);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(304, 16);
			this.label1.TabIndex = 6;
			this.label1.Text = "Copyright (c) 2005-2007 Example Software, Inc";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// AboutQBWC
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(320, 190);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lblHeader);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutQBWC";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Product Information";
			this.Load += new System.EventHandler(this.AboutQBWC_Load);
			this.ResumeLayout(false);

        }
        #endregion

        private void AboutQBWC_Load(object sender, System.EventArgs e)
        {
            // Populate the product name and version
            lblHeader.Text = QBWebConnector.productLongName;
            // This appends to whatever the label already holds, which is the designer text
            // "Version ". If the handler ran a second time, the version would appear twice.
            lblVersion.Text = lblVersion.Text + QBWebConnector.productVersion;
        }

        /// <summary>
        /// Dispose closes and frees the dialog at once, with no DialogResult set.
        /// </summary>
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            // Close the AboutQBWC form
            Dispose();
        }
    }
}
