/*
 * Asks for a master key of at most 8 characters, matching the text box MaxLength, in a masked box.
 * The form has no control box, so it closes only through OK or Cancel, or Enter and Escape.
 * getMasterKey returns the typed text whatever button closed the dialog, so callers must check the
 * DialogResult first.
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
	/// Summary description for QWCMasterKey.
	/// </summary>
	public class QWCMasterKey : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtBxMasterKey;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public QWCMasterKey() 
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(QWCMasterKey));
			this.label1 = new System.Windows.Forms.Label();
			this.txtBxMasterKey = new System.Windows.Forms.TextBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.Control;
			this.label1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(16, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(208, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Enter master key";
			// 
			// txtBxMasterKey
			// 
			this.txtBxMasterKey.AutoSize = false;
			this.txtBxMasterKey.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.txtBxMasterKey.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtBxMasterKey.ForeColor = System.Drawing.SystemColors.WindowText;
			this.txtBxMasterKey.Location = new System.Drawing.Point(16, 24);
			this.txtBxMasterKey.MaxLength = 8;
			this.txtBxMasterKey.Name = "txtBxMasterKey";
			this.txtBxMasterKey.PasswordChar = '*';
			this.txtBxMasterKey.Size = new System.Drawing.Size(208, 16);
			this.txtBxMasterKey.TabIndex = 1;
			this.txtBxMasterKey.Text = "";
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(152, 64);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "&Cancel";
			// 
			// btnOK
			// 
			this.btnOK.BackColor = System.Drawing.SystemColors.Control;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(72, 64);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "&OK";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.SystemColors.Control;
			this.label2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(16, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(208, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "(8 characters max)";
			this.label2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// QWCMasterKey
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(242, 96);
			this.ControlBox = false;
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.txtBxMasterKey);
			this.Controls.Add(this.label1);
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "QWCMasterKey";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Master Key";
			this.Load += new System.EventHandler(this.QWCMasterKey_Load);
			this.ResumeLayout(false);

		}
		#endregion

		public string getMasterKey() 
		{
			return txtBxMasterKey.Text;
		}

		private void QWCMasterKey_Load(object sender, System.EventArgs e)
		{
			// Prefixes the title with the product name, giving "QBWebConnector - Master Key".
			this.Text = QBWebConnector.productName + " - " + this.Text;
		}

		/// <summary>
		/// Replaces the default prompt; the controls exist once the constructor returns, so this
		/// can be called before showing.
		/// </summary>
		public void setLabel1(string txt) 
		{
			label1.Text = txt;
		}

	}
}
