/*
 * Shows what a QWCReader holds about an application in read-only labels and returns the user's
 * answer as the form's DialogResult, because OK and Cancel carry DialogResult values and are also
 * the accept and cancel buttons. The constructor only stores the reader, and the labels are filled
 * when the form loads, so the reader's fields must be set before the dialog is shown.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace QBWebConnector
{
	/// <summary>
	/// Asks the user to authorise the web service described by a validated QWCReader. OK adds it
	/// (ValidateAndLoadQWC then calls AddToRegistry); Cancel, Esc or closing the window leaves it
	/// out.
	/// </summary>
	public class QWCOpenDialog : System.Windows.Forms.Form
	{
		#region Componets 
		/// <summary>
		/// Caption labels are bold and fixed. The value labels beside them have UseMnemonic off, so
		/// an ampersand in an application's name or URL is shown as typed rather than as an access
		/// key.
		/// </summary>
		private System.Windows.Forms.Label Prompt;
		private System.Windows.Forms.Label lblNameCaption;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Label lblDescCaption;
		private System.Windows.Forms.Label lblDesc;
		private System.Windows.Forms.Label lblURLCaption;
		private System.Windows.Forms.Label lblURL;
		private System.Windows.Forms.Label lblSupportCaption;
		private System.Windows.Forms.Label lblSupport;
		private System.Windows.Forms.Label lblCertCaption;
		private System.Windows.Forms.Label lblCert;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button CancelBtn;
		#endregion

		/// <summary>
		/// Kept from the constructor until Load reads it; a null reader makes Load throw.
		/// </summary>
		private QWCReader myQWC;

		#region Constructor
		public QWCOpenDialog(QWCReader qwc)
		{
			InitializeComponent(); // Do not remove needed for designer
			myQWC = qwc;
		}
		#endregion

		private System.ComponentModel.Container components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.Prompt = new System.Windows.Forms.Label();
			this.lblNameCaption = new System.Windows.Forms.Label();
			this.lblName = new System.Windows.Forms.Label();
			this.lblDescCaption = new System.Windows.Forms.Label();
			this.lblDesc = new System.Windows.Forms.Label();
			this.lblURLCaption = new System.Windows.Forms.Label();
			this.lblURL = new System.Windows.Forms.Label();
			this.lblSupportCaption = new System.Windows.Forms.Label();
			this.lblSupport = new System.Windows.Forms.Label();
			this.lblCertCaption = new System.Windows.Forms.Label();
			this.lblCert = new System.Windows.Forms.Label();
			this.OKBtn = new System.Windows.Forms.Button();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Prompt
			// 
			this.Prompt.Location = new System.Drawing.Point(8, 8);
			this.Prompt.Name = "Prompt";
			this.Prompt.Size = new System.Drawing.Size(424, 32);
			this.Prompt.TabIndex = 0;
			this.Prompt.Text = "An application wants to exchange data with the host's company file through this program. " +
				"Authorize it only if you trust it.";
			// 
			// lblNameCaption
			// 
			this.lblNameCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblNameCaption.Location = new System.Drawing.Point(8, 48);
			this.lblNameCaption.Name = "lblNameCaption";
			this.lblNameCaption.Size = new System.Drawing.Size(96, 16);
			this.lblNameCaption.Text = "Application:";
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(104, 48);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(328, 16);
			this.lblName.UseMnemonic = false;
			// 
			// lblDescCaption
			// 
			this.lblDescCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblDescCaption.Location = new System.Drawing.Point(8, 68);
			this.lblDescCaption.Name = "lblDescCaption";
			this.lblDescCaption.Size = new System.Drawing.Size(96, 16);
			this.lblDescCaption.Text = "Description:";
			// 
			// lblDesc
			// 
			this.lblDesc.AutoEllipsis = true;
			this.lblDesc.Location = new System.Drawing.Point(104, 68);
			this.lblDesc.Name = "lblDesc";
			this.lblDesc.Size = new System.Drawing.Size(328, 44);
			this.lblDesc.UseMnemonic = false;
			// 
			// lblURLCaption
			// 
			this.lblURLCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblURLCaption.Location = new System.Drawing.Point(8, 116);
			this.lblURLCaption.Name = "lblURLCaption";
			this.lblURLCaption.Size = new System.Drawing.Size(96, 16);
			this.lblURLCaption.Text = "Service URL:";
			// 
			// lblURL
			// 
			this.lblURL.AutoEllipsis = true;
			this.lblURL.Location = new System.Drawing.Point(104, 116);
			this.lblURL.Name = "lblURL";
			this.lblURL.Size = new System.Drawing.Size(328, 30);
			this.lblURL.UseMnemonic = false;
			// 
			// lblSupportCaption
			// 
			this.lblSupportCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblSupportCaption.Location = new System.Drawing.Point(8, 150);
			this.lblSupportCaption.Name = "lblSupportCaption";
			this.lblSupportCaption.Size = new System.Drawing.Size(96, 16);
			this.lblSupportCaption.Text = "Support URL:";
			// 
			// lblSupport
			// 
			this.lblSupport.AutoEllipsis = true;
			this.lblSupport.Location = new System.Drawing.Point(104, 150);
			this.lblSupport.Name = "lblSupport";
			this.lblSupport.Size = new System.Drawing.Size(328, 30);
			this.lblSupport.UseMnemonic = false;
			// 
			// lblCertCaption
			// 
			this.lblCertCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblCertCaption.Location = new System.Drawing.Point(8, 184);
			this.lblCertCaption.Name = "lblCertCaption";
			this.lblCertCaption.Size = new System.Drawing.Size(96, 16);
			this.lblCertCaption.Text = "Certificate:";
			// 
			// lblCert
			// 
			this.lblCert.AutoEllipsis = true;
			this.lblCert.Location = new System.Drawing.Point(104, 184);
			this.lblCert.Name = "lblCert";
			this.lblCert.Size = new System.Drawing.Size(328, 48);
			this.lblCert.UseMnemonic = false;
			// 
			// OKBtn
			// 
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Location = new System.Drawing.Point(140, 244);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.TabIndex = 1;
			this.OKBtn.Text = "OK";
			// 
			// CancelBtn
			// 
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Location = new System.Drawing.Point(228, 244);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.TabIndex = 2;
			this.CancelBtn.Text = "Cancel";
			// 
			// QWCOpenDialog
			// 
			this.AcceptButton = this.OKBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.CancelBtn;
			this.ClientSize = new System.Drawing.Size(440, 278);
			this.Controls.Add(this.Prompt);
			this.Controls.Add(this.lblNameCaption);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblDescCaption);
			this.Controls.Add(this.lblDesc);
			this.Controls.Add(this.lblURLCaption);
			this.Controls.Add(this.lblURL);
			this.Controls.Add(this.lblSupportCaption);
			this.Controls.Add(this.lblSupport);
			this.Controls.Add(this.lblCertCaption);
			this.Controls.Add(this.lblCert);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.CancelBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "QWCOpenDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Authorize New Web Service";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.QWCOpenDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The certificate fields are filled by QWCReader.Validate only for a remote https service,
		/// so a local or private-network service shows that no certificate was checked.
		/// </summary>
		private void QWCOpenDialog_Load(object sender, System.EventArgs e)
		{
			lblName.Text = myQWC.AppName;
			lblDesc.Text = myQWC.AppDesc;
			lblURL.Text = myQWC.AppURL;
			lblSupport.Text = myQWC.AppSupport;
			// A null or empty CertName both count as no certificate, so the issuer and expiry are
			// shown only together with a name.
			if (myQWC.CertName != null && myQWC.CertName != "") 
			{
				lblCert.Text = myQWC.CertName + "\r\nIssued by: " + myQWC.CertIssuer +
					"\r\nExpires: " + myQWC.CertExpires;
			} // end of if (myQWC.CertName != "")
			else 
			{
				lblCert.Text = "None (local or private network service, no certificate checked)";
			} // end of else of if (myQWC.CertName != "")
			Logger.getLogger().log("QWCOpenDialog_Load()", "Asking user to authorize application '" + myQWC.AppName + "' at " + myQWC.AppURL);
		}

	} // end of public class QWCOpenDialog : System.Windows.Forms.Form
}
