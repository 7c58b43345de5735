/*
 * Asks for an application's password in a masked text box. The caller sets AppName before the form
 * loads, Load builds the prompt from it, and OK copies the typed text into Password. OK and Cancel
 * set DialogResult, so ShowDialog returns that result. Enter (AcceptButton) also clicks OK, while
 * Cancel or Escape leaves Password null on a fresh instance.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Syncfusion.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace QBWebConnector
{
	/// <summary>
	/// Summary description for QWCAppPassword.
	/// </summary>
	public class QWCAppPassword : System.Windows.Forms.Form
	{
		#region Componets 
		private System.Windows.Forms.Label Prompt;
		#endregion


		private string myPassword;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button CancelBtn;
		private string myAppName = "";

		#region Properties
		public string AppName 
		{
			get {
				return myAppName;
			}
			set {
				myAppName = value;
			}
		}
		#endregion

		#region Constructor
		public QWCAppPassword()
		{
			InitializeComponent(); // Do not remove needed for designer
		}
		#endregion

		#region Public Functions
		public string Password
		{
			get
			{
				return myPassword;
			} // end of get 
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(QWCAppPassword));
			this.Prompt = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.OKBtn = new System.Windows.Forms.Button();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Prompt
			// 
			this.Prompt.BackColor = System.Drawing.SystemColors.Control;
			this.Prompt.Location = new System.Drawing.Point(8, 8);
			this.Prompt.Name = "Prompt";
			this.Prompt.Size = new System.Drawing.Size(328, 24);
			this.Prompt.TabIndex = 0;
			this.Prompt.Text = "Enter password for <appName>";
			this.Prompt.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// txtPassword
			// 
			this.txtPassword.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.txtPassword.Location = new System.Drawing.Point(8, 40);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(328, 20);
			this.txtPassword.TabIndex = 1;
			this.txtPassword.Text = "";
			// 
			// OKBtn
			// 
			this.OKBtn.BackColor = System.Drawing.SystemColors.Control;
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Location = new System.Drawing.Point(88, 72);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.TabIndex = 2;
			this.OKBtn.Text = "OK";
			this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
			// 
			// CancelBtn
			// 
			this.CancelBtn.BackColor = System.Drawing.SystemColors.Control;
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Location = new System.Drawing.Point(176, 72);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.TabIndex = 2;
			this.CancelBtn.Text = "Cancel";
			// 
			// QWCAppPassword
			// 
			this.AcceptButton = this.OKBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.CancelBtn;
			this.ClientSize = new System.Drawing.Size(344, 101);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.Prompt);
			this.Controls.Add(this.CancelBtn);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "QWCAppPassword";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Password Required";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.QWCAppPassword_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void QWCAppPassword_Load(object sender, System.EventArgs e)
		{
			// AppName must be set before Load runs to take effect; an empty name gives the generic
			// prompt.
			if (myAppName != "") 
			{
				string tmpAppName = myAppName;
				// Long names are cut to their first 38 characters plus "...", so a 50-character
				// name shows as 41 characters.
				if (tmpAppName.Length > 40) 
				{
					tmpAppName = tmpAppName.Substring(0, 38) + "...";
				}
				Prompt.Text = "Enter password for \"" + tmpAppName + "\"";
			} // end of if (myAppName != "")
			else 
			{
				Prompt.Text = "Enter password";
			} // end of else of if (myAppName != "")
		}

		private void OKBtn_Click(object sender, System.EventArgs e)
		{
			// Password is set only here, so the caller should read it only after an OK result.
			myPassword = txtPassword.Text;
		}

	} // end of public class QWCAppPassword : System.Windows.Forms.Form
}
