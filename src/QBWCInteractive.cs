using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace QBWebConnector
{
	/// <summary>
	/// The interactive-mode window opened by goInteractive. Mono's WinForms has no working
	/// WebBrowser, so the page is shown by its address only.
	/// </summary>
	public class QBWCInteractive : System.Windows.Forms.Form
	{
		#region Componets 
		private System.Windows.Forms.Label lblPage;
		private System.Windows.Forms.TextBox txtURL;
		#endregion

		private System.ComponentModel.Container components = null;

		#region Constructor
		public QBWCInteractive()
		{
			InitializeComponent(); // Do not remove needed for designer
			this.Text = QBWebConnector.productLongName + " - " + this.Text;
		}
		#endregion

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
			this.lblPage = new System.Windows.Forms.Label();
			this.txtURL = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblPage
			// 
			this.lblPage.Location = new System.Drawing.Point(8, 8);
			this.lblPage.Name = "lblPage";
			this.lblPage.Size = new System.Drawing.Size(464, 16);
			this.lblPage.TabIndex = 0;
			this.lblPage.Text = "Page:";
			// 
			// txtURL
			// 
			this.txtURL.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtURL.Location = new System.Drawing.Point(8, 28);
			this.txtURL.Multiline = true;
			this.txtURL.Name = "txtURL";
			this.txtURL.ReadOnly = true;
			this.txtURL.Size = new System.Drawing.Size(464, 52);
			this.txtURL.TabIndex = 1;
			this.txtURL.Text = "";
			// 
			// QBWCInteractive
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 88);
			this.Controls.Add(this.lblPage);
			this.Controls.Add(this.txtURL);
			this.Name = "QBWCInteractive";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Interactive";
			this.ResumeLayout(false);

		}
		#endregion

		#region Public Functions
		/// <summary>
		/// Shows the page address. Calling it again replaces the previous one.
		/// </summary>
		public void loadURL(string url)
		{
			txtURL.Text = url;
			Logger.getLogger().log("QBWCInteractive.loadURL()", "Interactive page: " + url);
		}
		#endregion

	} // end of public class QBWCInteractive : System.Windows.Forms.Form
}
