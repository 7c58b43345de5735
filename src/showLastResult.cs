/*
 * Shows a read-only dialog with one application's last result message and description, filled by
 * set_lastResultWindow, with buttons to copy the text, open the support URL in a browser, or
 * close.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;


namespace QBWebConnector
{
	public class ShowLastResult : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblHeader;
		private System.Windows.Forms.TextBox txtBxLastResult;
		public QBWebConnector mForm;
		public string AppName;
		private Syncfusion.Windows.Forms.ButtonAdv btnClose;
		private Syncfusion.Windows.Forms.ButtonAdv btnCopyToClipboard;
		private Syncfusion.Windows.Forms.ButtonAdv btnContactApplicationSupport;
		public string AppSupportURL;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ShowLastResult(QBWebConnector mainForm)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			mForm = mainForm;
			
		}

		/// <summary>
		/// Call once after construction: the header label is appended to, so a second call would
		/// repeat the name. slr and llr fill the Message and Description sections.
		/// </summary>
		public void set_lastResultWindow( string appname, string appSupportURL, string slr, string llr ){
			this.lblHeader.Text += "'" + appname.ToString() + "'";
			AppName = appname;
			AppSupportURL = appSupportURL.ToString();
			this.txtBxLastResult.Text = "Message:\r\n" + slr + "\r\n\r\nDescription:\r\n" + llr;
			this.txtBxLastResult.AppendText("");
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ShowLastResult));
			this.lblHeader = new System.Windows.Forms.Label();
			this.txtBxLastResult = new System.Windows.Forms.TextBox();
			this.btnCopyToClipboard = new Syncfusion.Windows.Forms.ButtonAdv();
			this.btnContactApplicationSupport = new Syncfusion.Windows.Forms.ButtonAdv();
			this.btnClose = new Syncfusion.Windows.Forms.ButtonAdv();
			this.SuspendLayout();
			// 
			// lblHeader
			// 
			this.lblHeader.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblHeader.Location = new System.Drawing.Point(16, 8);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(360, 40);
			this.lblHeader.TabIndex = 2;
			this.lblHeader.Text = "Showing last result for application:";
			// 
			// txtBxLastResult
			// 
			this.txtBxLastResult.AcceptsTab = true;
			this.txtBxLastResult.BackColor = System.Drawing.Color.Ivory;
			this.txtBxLastResult.ForeColor = System.Drawing.Color.DarkGreen;
			this.txtBxLastResult.Location = new System.Drawing.Point(8, 56);
			this.txtBxLastResult.Multiline = true;
			this.txtBxLastResult.Name = "txtBxLastResult";
			this.txtBxLastResult.ReadOnly = true;
			this.txtBxLastResult.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtBxLastResult.Size = new System.Drawing.Size(376, 168);
			this.txtBxLastResult.TabIndex = 3;
			this.txtBxLastResult.Text = "";
			// 
			// btnCopyToClipboard
			// 
			this.btnCopyToClipboard.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.OfficeXP;
			this.btnCopyToClipboard.ComboEditBackColor = System.Drawing.Color.Empty;
			this.btnCopyToClipboard.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnCopyToClipboard.IsMouseDown = false;
			this.btnCopyToClipboard.Location = new System.Drawing.Point(8, 232);
			this.btnCopyToClipboard.Name = "btnCopyToClipboard";
			this.btnCopyToClipboard.Size = new System.Drawing.Size(112, 24);
			this.btnCopyToClipboard.TabIndex = 66;
			this.btnCopyToClipboard.Text = "Copy to Clipboard";
			this.btnCopyToClipboard.UseVisualStyle = true;
			this.btnCopyToClipboard.Click += new System.EventHandler(this.btnCopyToClipboard_Click);
			// 
			// btnContactApplicationSupport
			// 
			this.btnContactApplicationSupport.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.OfficeXP;
			this.btnContactApplicationSupport.ComboEditBackColor = System.Drawing.Color.Empty;
			this.btnContactApplicationSupport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnContactApplicationSupport.IsMouseDown = false;
			this.btnContactApplicationSupport.Location = new System.Drawing.Point(128, 232);
			this.btnContactApplicationSupport.Name = "btnContactApplicationSupport";
			this.btnContactApplicationSupport.Size = new System.Drawing.Size(152, 24);
			this.btnContactApplicationSupport.TabIndex = 67;
			this.btnContactApplicationSupport.Text = "Contact Application Support";
			this.btnContactApplicationSupport.UseVisualStyle = true;
			this.btnContactApplicationSupport.Click += new System.EventHandler(this.btnContactApplicationSupport_Click);
			// 
			// btnClose
			// 
			this.btnClose.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.OfficeXP;
			this.btnClose.ComboEditBackColor = System.Drawing.Color.Empty;
			this.btnClose.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnClose.IsMouseDown = false;
			this.btnClose.Location = new System.Drawing.Point(288, 232);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(88, 24);
			this.btnClose.TabIndex = 68;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyle = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// ShowLastResult
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.ClientSize = new System.Drawing.Size(386, 264);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnContactApplicationSupport);
			this.Controls.Add(this.btnCopyToClipboard);
			this.Controls.Add(this.txtBxLastResult);
			this.Controls.Add(this.lblHeader);
			this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ShowLastResult";
			this.Text = "Last Result";
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Dispose closes and releases the form.
		/// </summary>
		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Dispose();
		}

		private void btnCopyToClipboard_Click(object sender, System.EventArgs e)
		{
			// The true argument keeps the text on the clipboard after the application exits.
			Clipboard.SetDataObject( this.txtBxLastResult.Text, true );
		}

		private void btnContactApplicationSupport_Click(object sender, System.EventArgs e)
		{
			// A blank or whitespace-only URL shows a notice instead of launching a browser.
			if( AppSupportURL.Trim().Equals("") ){
				MessageBox.Show("No support url available at this time");
				return;
			}
			System.Diagnostics.Process helpProc = new System.Diagnostics.Process();
			// Starts Internet Explorer by executable name with the URL as its argument; the
			// Process object is released at once without waiting for the browser.
			helpProc.StartInfo.FileName="iexplore";
			helpProc.StartInfo.Arguments=AppSupportURL;
			helpProc.Start(); 
			helpProc.Dispose();
		}

		
	}
}
