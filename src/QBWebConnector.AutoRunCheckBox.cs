namespace QBWebConnector
{
	#region Imports needed

	using Encryption;
	using Microsoft.Win32;
	using Syncfusion.Windows.Forms;
	using Syncfusion.Windows.Forms.Grid;
	using System;
	using System.Data;
	using System.Drawing;
	using System.IO.Compression;
	using System.Windows.Forms;

	#endregion

	public partial class QBWebConnector : Form
	{
		/// <summary>
		/// Only clicks in column 3, the schedule checkbox, are handled. Column 2 holds the app name
		/// as RTF, column 4 the interval and column 5 the run info.
		/// </summary>
		private void gridControl1_CheckBoxClicked(object sender, GridCellClickEventArgs e)
		{
			if (e.ColIndex == 3)
			{
				int rowindex = e.RowIndex;
				String appName = getAppNameFromRTFText(gridControl1[rowindex, 2].Text);
				bool exist = false;
				bool enabledAlready = false;
				// The key path Software\Intuit\<productName>\Scheduler must already exist.
				// OpenSubKey returns null for a missing key, and the next call on it would throw.
				RegistryKey currentuser = Registry.CurrentUser.OpenSubKey("Software", true);
				RegistryKey intuit = currentuser.OpenSubKey("Intuit", true);
				RegistryKey qbwc = intuit.OpenSubKey(productName, true);
				RegistryKey scheduler = qbwc.OpenSubKey("Scheduler", true);
				String[] appsList = scheduler.GetSubKeyNames();
				RegistryKey appKeyValue = null;

				for (int i = 0; i < appsList.Length; i++)
				{
					// Names are compared trimmed and case-insensitively. The subkey is then opened
					// by appName, which relies on registry key names being case-insensitive.
					if (appsList[i].ToUpper().Trim().Equals(appName.ToUpper().Trim()))
					{
						exist = true;
						appKeyValue = scheduler.OpenSubKey(appName, true);
						// Enabled is stored as the string "true" or "false", not as a DWORD.
						// Convert.ToBoolean accepts only those words in any case, and a missing
						// value counts as "false".
						enabledAlready = System.Convert.ToBoolean(appKeyValue.GetValue("Enabled", "false").ToString());
						break;
					}
				}

				if (exist)
				{
					if (enabledAlready) // already has schedule. Turn it off and reset related text
					{
						appKeyValue.SetValue("Enabled", "false");
						appKeyValue.Close();

						// Turning the schedule off makes the interval cell a blank, flat, disabled
						// static cell, and resets the run info to an empty last run.
						gridControl1[rowindex, 4].CellValue = "";
						gridControl1[rowindex, 4].CellType = GridCellTypeName.Static;
						gridControl1[rowindex, 4].CellAppearance = GridCellAppearance.Flat;
						gridControl1[rowindex, 4].BorderMargins.Left = 0;
						gridControl1[rowindex, 4].BorderMargins.Right = 0;
						gridControl1[rowindex, 4].BorderMargins.Top = 0;
						gridControl1[rowindex, 4].BorderMargins.Bottom = 0;
						gridControl1[rowindex, 4].VerticalAlignment = GridVerticalAlignment.Middle;
						gridControl1[rowindex, 4].HorizontalAlignment = GridHorizontalAlignment.Center;
						gridControl1[rowindex, 4].Enabled = false;

						String time_lastRun = "";

						String result = "Ready";

						// In the RTF color table cf1 is blue and cf2 is green. The result text is
						// green and "Click for more information" is underlined blue.
						String runInfo = @"{\rtf1\ansi{\fonttbl\f0\fswiss Arial;}{\colortbl\red0\green0\blue0;\red0\green0\blue255;\red0\green150\blue0;\red255\green0\blue0;}"
							+ @"\f0\ql\fs15 Last run: " + time_lastRun
							+ @"\plain\par\f0\ql\fs15 Last result: \plain\f0\ql\fs15\cf2 " + result
							+ @"\plain\par\f0\ql\ul\fs15\cf1 " + "Click for more information"
							+ @"\plain\par}";

						gridControl1[rowindex, 5].Text = runInfo;

						lblstatus.Text = "Scheduling has been disabled for " + appName;
						lblstatus.Refresh();
					}
					else // otherwise, turn it on and retrieve its records from registry if there is any
					{
						appKeyValue.SetValue("Enabled", "true");
						appKeyValue.Close();

						int defaultInterval = 0;
						// The interval text is read before the cell is reformatted. Non-blank text
						// means the row already had an interval, which decides whether a new
						// schedule is written below.
						String interval = gridControl1[rowindex, 4].Text;
						gridControl1[rowindex, 4].CellType = GridCellTypeName.NumericUpDown;
						gridControl1[rowindex, 4].CellAppearance = GridCellAppearance.Sunken;
						gridControl1[rowindex, 4].BorderMargins.Left = 10;
						gridControl1[rowindex, 4].BorderMargins.Right = 10;
						gridControl1[rowindex, 4].BorderMargins.Top = 15;
						gridControl1[rowindex, 4].BorderMargins.Bottom = 15;
						gridControl1[rowindex, 4].VerticalAlignment = GridVerticalAlignment.Middle;
						gridControl1[rowindex, 4].HorizontalAlignment = GridHorizontalAlignment.Center;
						gridControl1[rowindex, 4].Font.Size = GlobalConstants.EVERYMIN_FONTSIZE;
						gridControl1[rowindex, 4].Font.Bold = false;
						// defaultInterval is still 0 here, so the cell shows intervalToShow("0")
						// until getActualInterval or the stored IntervalInSeconds replaces it.
						gridControl1[rowindex, 4].CellValue = intervalToShow(defaultInterval.ToString());
						gridControl1[rowindex, 4].Enabled = true;

						gridControl1[rowindex, 4].ShowButtons = GridShowButtons.Show;
						// otherwise, Unable to navigate to cell error will be thrown out.

						gridControl1.CurrentCell.MoveTo(rowindex, 3);
						// Moving through column 3 onto column 4 leaves the interval cell current.
						// ShowButtons must be set before this, as noted above.
						gridControl1.CurrentCell.MoveTo(rowindex, 4);

						// see if this app has created a scheduled task already in the registry
						if (!interval.Trim().Equals(""))
						{
							gridControl1[rowindex, 4].ShowButtons = GridShowButtons.Show;
							// otherwise, Unable to navigate to cell error will be thrown out.

							defaultInterval = getActualInterval(appName,
								((gridControl1[rowindex, 4].CellValue).ToString()));
						}

						// this is a brand new application of interest
						// create its schedule within a selected interval
						if (defaultInterval > 0)
						{
							int lastRun_secondsFromEpoc = this.secondSinceEpoc(System.DateTime.Now);
							int nextRun_secondsFromEpoc = lastRun_secondsFromEpoc + defaultInterval;
							// CreateSubKey also opens an existing key for writing, so this
							// rewrites the app's values in place.
							appKeyValue = scheduler.CreateSubKey(appName);
							appKeyValue.SetValue("LastRun", lastRun_secondsFromEpoc.ToString());
							appKeyValue.SetValue("NextRun", nextRun_secondsFromEpoc.ToString());
							appKeyValue.SetValue("IntervalInSeconds", defaultInterval.ToString());
							appKeyValue.SetValue("Enabled", "true");
							// Times are stored as int seconds after this base, 2000-01-01 12:00
							// local time. For example, LastRun 100000 plus an interval of 300
							// gives NextRun 100300, which displays as 2000-01-02 15:51:40. An int
							// of seconds covers about 68 years past the base.
							System.DateTime Base = new System.DateTime(2000, 1, 1, 12, 0, 0, 0);
							// pick a time for Epoc
							System.DateTime nextRun =
								Base.AddSeconds(
									nextRun_secondsFromEpoc); // epoc + second
							setNewScheduling(appName, defaultInterval.ToString(), nextRun);
						}
						else
						{
							// already has a schedule, simply turn it on
							// get last result only, no need to query time point here !!!
							String time_lastRun = null;
							String time_nextRun = null;
							String time_interval = null;
							String result = null;

							// Setting the interval cell above ran the CellsChanged handler, whose
							// setInterval closed its own handles on these keys, which under Mono's
							// registry ends these too: reopen it.
							appKeyValue = openProductKey(true).OpenSubKey(appName, true);
							time_lastRun = appKeyValue.GetValue("LastRun").ToString();
							time_nextRun = appKeyValue.GetValue("NextRun").ToString();
							time_interval = appKeyValue.GetValue("IntervalInSeconds").ToString();

							// A NextRun of zero or less counts as never scheduled. All three
							// fields are blanked, so the interval cell shows intervalToShow("")
							// and the run info leaves out the "Next run" line.
							if (System.Convert.ToDouble(time_nextRun) > 0)
							{
								System.DateTime Base = new System.DateTime(2000, 1, 1, 12, 0, 0, 0);

								System.DateTime ttime_lastRun =
									Base.AddSeconds(System.Convert.ToDouble(time_lastRun));
								System.DateTime ttime_nextRun =
									Base.AddSeconds(System.Convert.ToDouble(time_nextRun));
								time_lastRun = ttime_lastRun.ToString();
								time_nextRun = ttime_nextRun.ToString();
							}
							else
							{
								time_lastRun = "";
								time_nextRun = "";
								time_interval = "";
							}

							gridControl1[rowindex, 4].CellValue = intervalToShow(time_interval);
							result = "Ready";
							String runInfo = null;

							// A blank next run gives the shorter run info, without the "Next run"
							// line.
							if (
								time_nextRun.Trim().Equals(""))
							{
								// the very first time we run the automatic updataing
								runInfo = @"{\rtf1\ansi{\fonttbl\f0\fswiss Arial;}{\colortbl\red0\green0\blue0;\red0\green0\blue255;\red0\green150\blue0;\red255\green0\blue0;}"
									+ @"\f0\ql\fs15 Last run: " +
									time_lastRun
									+
									@"\plain\par\f0\ql\fs15 Last result: \plain\f0\ql\fs15\cf2 " +
									result
									+ @"\plain\par\f0\ql\ul\fs15\cf1 " +
									"Click for more information" + @"\plain\par}";
							}
							else
							{
								runInfo = @"{\rtf1\ansi{\fonttbl\f0\fswiss Arial;}{\colortbl\red0\green0\blue0;\red0\green0\blue255;\red0\green150\blue0;\red255\green0\blue0;}"
									+ @"\f0\ql\fs15 Last run: " +
									time_lastRun
									+
									@"\plain\par\f0\ql\fs15 Last result: \plain\f0\ql\fs15\cf2 " +
									result
									+ @"\plain\par\f0\ql\fs15 " +
									"Next run: " + time_nextRun
									+ @"\plain\par\f0\ql\ul\fs15\cf1 " +
									"Click for more information" + @"\plain\par}";
							}

							gridControl1[rowindex, 5].Text = runInfo;
						}
						appKeyValue.Close();

						lblstatus.Text =
							"Scheduling has been enabled for '" + appName +
							"'. Last and next run time will be updated after the next" + " automatic update.";
						lblstatus.Refresh();
					}
				}
				else
				{
					// a brand of new app with a scheduling task of interest
					// creat one with 60 seconds interval first and allow user to change interval
					int defaultInterval = GlobalConstants.DEFAULT_INTERVAL_FOR_SCHED_UPDATE;

					// A first-time app is written with a 60 second interval, and DefaultInterval
					// is stored only on this path. The user changes the interval afterwards with
					// the grid counter.
					int lastRun_secondsFromEpoc = this.secondSinceEpoc(System.DateTime.Now);
					int nextRun_secondsFromEpoc = lastRun_secondsFromEpoc + defaultInterval;
					appKeyValue = scheduler.CreateSubKey(appName);
					appKeyValue.SetValue("LastRun", lastRun_secondsFromEpoc.ToString());
					// still, LastRun and NextRun follow the same formats as in QBWebConnectorSvc
					appKeyValue.SetValue("NextRun", nextRun_secondsFromEpoc.ToString());
					appKeyValue.SetValue("IntervalInSeconds", defaultInterval.ToString());
					appKeyValue.SetValue("DefaultInterval", defaultInterval.ToString());
					appKeyValue.SetValue("Enabled", "true");

					gridControl1.CurrentCell.MoveTo(rowindex, 3);
					gridControl1.CurrentCell.MoveTo(rowindex, 4);

					String interval = gridControl1[rowindex, 4].Text;

					if (!interval.Trim().Equals("")) // start the scheduling right away
						// we only reset the actual interval value  in gridcontrol
					{
						// The interval shown in the grid takes priority over the 60 second
						// default, and setInterval stores it for the app.
						defaultInterval = getActualInterval(appName,
							((gridControl1[rowindex, 4].CellValue).ToString()));
						setInterval(appName, System.Convert.ToString(defaultInterval));
					}
					else // its the app 1st time, 
						// Intuit Sample provides a sample AppID with no xml file at launch time
					{
						gridControl1[rowindex, 4].CellType = GridCellTypeName.NumericUpDown;
						gridControl1[rowindex, 4].CellAppearance = GridCellAppearance.Sunken;
						gridControl1[rowindex, 4].BorderMargins.Left = 10;
						gridControl1[rowindex, 4].BorderMargins.Right = 10;
						gridControl1[rowindex, 4].BorderMargins.Top = 15;
						gridControl1[rowindex, 4].BorderMargins.Bottom = 15;
						gridControl1[rowindex, 4].VerticalAlignment = GridVerticalAlignment.Middle;
						gridControl1[rowindex, 4].HorizontalAlignment = GridHorizontalAlignment.Center;
						gridControl1[rowindex, 4].Font.Size = GlobalConstants.EVERYMIN_FONTSIZE;
						gridControl1[rowindex, 4].Font.Bold = false;
						gridControl1[rowindex, 4].CellValue = intervalToShow(defaultInterval.ToString());
						gridControl1[rowindex, 4].Enabled = true;

						gridControl1[rowindex, 4].ShowButtons = GridShowButtons.Show;
						// otherwise, Unable to navigate to cell error will be thrown out.

						setInterval(appName, System.Convert.ToString(defaultInterval));
					}

					// nothing to do with interval !!! just for new time follow the similar format
					String time_lastRun = null;
					String time_nextRun = null;
					String time_interval = null;
					String result = null;

					// These values are read back from the registry rather than reused from the
					// locals, so the display matches what was stored. setInterval closed its own
					// handles on these keys, which under Mono's registry ends these too: reopen it.
					appKeyValue = openProductKey(true).OpenSubKey(appName, true);
					time_lastRun = appKeyValue.GetValue("LastRun").ToString();
					time_nextRun = appKeyValue.GetValue("NextRun").ToString();
					time_interval = appKeyValue.GetValue("IntervalInSeconds").ToString();

					if (System.Convert.ToDouble(time_nextRun) > 0)
					{
						System.DateTime Base = new System.DateTime(2000, 1, 1, 12, 0, 0, 0);

						System.DateTime ttime_lastRun =
							Base.AddSeconds(System.Convert.ToDouble(time_lastRun));
						System.DateTime ttime_nextRun =
							Base.AddSeconds(System.Convert.ToDouble(time_nextRun));
						time_lastRun = ttime_lastRun.ToString();
						time_nextRun = ttime_nextRun.ToString();
					}
					else
					{
						time_lastRun = "";
						time_nextRun = "";
						time_interval = "";
					}

					// Spin buttons are shown only when there is an interval to adjust.
					if (time_interval.Trim().Equals(""))
					{
						gridControl1[rowindex, 4].ShowButtons = GridShowButtons.Hide;
					}
					else
					{
						gridControl1[rowindex, 4].ShowButtons = GridShowButtons.Show;
					}

					gridControl1[rowindex, 4].CellValue = intervalToShow(time_interval);
					result = "Ready";
					String runInfo = null;

					if (
						time_nextRun.Trim().Equals(""))
					{
						// the very first time we run the automatic updataing
						runInfo = @"{\rtf1\ansi{\fonttbl\f0\fswiss Arial;}{\colortbl\red0\green0\blue0;\red0\green0\blue255;\red0\green150\blue0;\red255\green0\blue0;}"
							+ @"\f0\ql\fs15 Last run: " +
							time_lastRun
							+
							@"\plain\par\f0\ql\fs15 Last result: \plain\f0\ql\fs15\cf2 " +
							result
							+ @"\plain\par\f0\ql\ul\fs15\cf1 " +
							"Click for more information" + @"\plain\par}";
					}
					else
					{
						runInfo = @"{\rtf1\ansi{\fonttbl\f0\fswiss Arial;}{\colortbl\red0\green0\blue0;\red0\green0\blue255;\red0\green150\blue0;\red255\green0\blue0;}"
							+ @"\f0\ql\fs15 Last run: " +
							time_lastRun
							+
							@"\plain\par\f0\ql\fs15 Last result: \plain\f0\ql\fs15\cf2 " +
							result
							+ @"\plain\par\f0\ql\fs15 " +
							"Next run: " + time_nextRun
							+ @"\plain\par\f0\ql\ul\fs15\cf1 " +
							"Click for more information" + @"\plain\par}";
					}

					gridControl1[rowindex, 5].Text = runInfo;

					appKeyValue.Close();

					lblstatus.Text = "Scheduling has been enabled for " + appName +
									 " with interval = " +
									 intervalToShow(defaultInterval.ToString()) +
									 ". Please use \"Every _ Min\" counter to reset interval value.";
					lblstatus.Refresh();
				}

				// Keys are closed from the innermost out, after all values are written.
				scheduler.Close();
				qbwc.Close();
				intuit.Close();
				currentuser.Close();
				gridControl1.Refresh();
			}
		}

		/// <summary>
		/// Releases the designer's components only on an explicit dispose, then lets the Form
		/// release its own resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
