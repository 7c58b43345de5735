using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace QBWebConnector
{
	/// <summary>
	/// The small popup shown by notify() after a scheduled update. Notify shows it without taking
	/// focus, above other windows at the bottom right of the primary screen's working area, and it
	/// closes itself WaitTime milliseconds later. Font and BackColor are the form's own.
	/// </summary>
	public class Notification : System.Windows.Forms.Form
	{
		#region Enums
		public enum BackgroundStyles
		{
			VerticalGradient
		}

		/// <summary>
		/// No countdown clock is drawn, so None is the only state.
		/// </summary>
		public enum ClockStates
		{
			None
		}
		#endregion

		private System.Windows.Forms.Timer closeTimer;
		private System.ComponentModel.Container components = null;

		private string myTitle;
		private string myText;
		private Font myTitleFont;
		private int myWaitTime = 5000;
		private BackgroundStyles myBackgroundStyle = BackgroundStyles.VerticalGradient;
		private ClockStates myClockState = ClockStates.None;
		private Color myGradientColor = SystemColors.Highlight;
		private Color myTitleColor = Color.Black;
		private Color myTextColor = Color.Black;

		#region Properties
		public Font TitleFont
		{
			get { return (myTitleFont != null) ? myTitleFont : this.Font; }
			set { myTitleFont = value; }
		}

		/// <summary>
		/// Milliseconds between Notify and the popup closing itself.
		/// </summary>
		public int WaitTime
		{
			get { return myWaitTime; }
			set { myWaitTime = value; }
		}

		public BackgroundStyles BackgroundStyle
		{
			get { return myBackgroundStyle; }
			set { myBackgroundStyle = value; }
		}

		public ClockStates ClockState
		{
			get { return myClockState; }
			set { myClockState = value; }
		}

		/// <summary>
		/// The colour at the bottom of a VerticalGradient; BackColor is the colour at the top.
		/// </summary>
		public Color GradientColor
		{
			get { return myGradientColor; }
			set { myGradientColor = value; }
		}

		public Color TitleColor
		{
			get { return myTitleColor; }
			set { myTitleColor = value; }
		}

		public Color TextColor
		{
			get { return myTextColor; }
			set { myTextColor = value; }
		}
		#endregion

		#region Constructor
		public Notification(string title, string text)
		{
			InitializeComponent();
			myTitle = title;
			myText = text;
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
			this.components = new System.ComponentModel.Container();
			this.closeTimer = new System.Windows.Forms.Timer(this.components);
			// 
			// closeTimer
			// 
			this.closeTimer.Tick += new System.EventHandler(this.closeTimer_Tick);
			// 
			// Notification
			// 
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(210, 130);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Notification";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Notification";
			this.TopMost = true;
		}
		#endregion

		#region Public Functions
		public void SetDimensions(int width, int height)
		{
			this.Size = new System.Drawing.Size(width, height);
		}

		/// <summary>
		/// Places the popup in the bottom right corner, shows it and starts the close timer.
		/// </summary>
		public void Notify()
		{
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			this.Location = new Point(area.Right - this.Width, area.Bottom - this.Height);
			closeTimer.Interval = (myWaitTime > 0) ? myWaitTime : 1;
			this.Show();
			closeTimer.Start();
			Logger.getLogger().log("Notification.Notify()", "Popup shown for " + myWaitTime + " ms: " + myText);
		}
		#endregion

		/// <summary>
		/// Show leaves the active window as it is.
		/// </summary>
		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Rectangle rect = this.ClientRectangle;
			if (rect.Width <= 0 || rect.Height <= 0)
				return;
			using (LinearGradientBrush brush = new LinearGradientBrush(rect, this.BackColor, myGradientColor, LinearGradientMode.Vertical))
			{
				e.Graphics.FillRectangle(brush, rect);
			}
		}

		/// <summary>
		/// The title on one line at the top, the text wrapped below it, inside a thin border.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle rect = this.ClientRectangle;
			int titleHeight = (int)Math.Ceiling(TitleFont.GetHeight(g)) + 4;
			RectangleF titleRect = new RectangleF(6, 6, rect.Width - 12, titleHeight);
			RectangleF textRect = new RectangleF(8, 6 + titleHeight + 6, rect.Width - 16, rect.Height - titleHeight - 24);
			using (StringFormat titleFormat = new StringFormat(StringFormatFlags.NoWrap))
			using (StringFormat textFormat = new StringFormat())
			using (SolidBrush titleBrush = new SolidBrush(myTitleColor))
			using (SolidBrush textBrush = new SolidBrush(myTextColor))
			{
				titleFormat.Trimming = StringTrimming.EllipsisCharacter;
				textFormat.Trimming = StringTrimming.EllipsisWord;
				g.DrawString(myTitle, TitleFont, titleBrush, titleRect, titleFormat);
				g.DrawString(myText, this.Font, textBrush, textRect, textFormat);
			}
			using (Pen border = new Pen(SystemColors.ControlDark))
			{
				g.DrawLine(border, 6, 6 + titleHeight, rect.Width - 7, 6 + titleHeight);
				g.DrawRectangle(border, 0, 0, rect.Width - 1, rect.Height - 1);
			}
			base.OnPaint(e);
		}

		private void closeTimer_Tick(object sender, System.EventArgs e)
		{
			closeTimer.Stop();
			this.Close();
		}

	} // end of public class Notification : System.Windows.Forms.Form
}
