/*
 * Runs a system-tray controller that lists running processes and Windows services in the icon's
 * context menu, lets the user add them to a table of managed items, and calls Check on every
 * managed item each time a timer ticks. The constructor only shows the icon; Start must follow,
 * because it creates the table and timer and builds the first menu. Every add or remove ends by
 * calling OnRefresh, which rebuilds the whole menu from the table and from fresh process and
 * service lists. While work runs, the icon and tooltip switch to a busy state, and
 * SetNormalIconMode restores them; results and errors are shown as balloons. The timer interval
 * serves both as the check rate and as the source of which intensity item shows a check mark.
 */
using System;
using System.Drawing;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;
using System.ServiceProcess;

namespace WindowsProcessesManager {

	public class WpmCore {

		private JCMLib.NotifyIconEx ni;
		/// <summary>
		/// Keyed by each item's Identifier, with ManagedProcess or ManagedService values; it stays
		/// null until Start runs.
		/// </summary>
		private Hashtable htManaged;
		private WpmMenuItem miProcesses;
		private WpmMenuItem miServices;
		private WpmMenuItem miManaged;
		private WpmMenuItem miIntensivityVeryHigh;
		private WpmMenuItem miIntensivityHigh;
		private WpmMenuItem miIntensivityNormal;
		private WpmMenuItem miIntensivityLow;
		private WpmMenuItem miIntensivityVeryLow;
		private WpmMenuItem miRefresh;
		/// <summary>
		/// A Windows Forms timer, so its ticks arrive on the UI thread alongside the menu handlers.
		/// </summary>
		private System.Windows.Forms.Timer tChecker;
		/// <summary>
		/// Captured once at construction; OnAboutClick subtracts it from the current ticks to
		/// report uptime.
		/// </summary>
		private long lStartTimeTicks;

		public WpmCore() {

			this.ni = new JCMLib.NotifyIconEx(Wpm.Icons.Time);

			this.ni.Visible = true;
			this.ni.Text = "Initializing...";

			this.lStartTimeTicks = DateTime.Now.Ticks;
		}

		public void Start() {

			// The Synchronized wrapper serializes single calls such as Add and Remove.
			this.htManaged = Hashtable.Synchronized(new Hashtable());

			this.tChecker = new Timer();
			this.tChecker.Tick += new EventHandler(this.OnManagedProcessesCheck);
			// The 60-second default equals the "High" case in OnRefresh's interval switch, so that
			// item starts checked.
			this.tChecker.Interval = 60 * 1000;

			this.ni.DoubleClick += new EventHandler(this.OnAboutClick);

			// Builds and attaches the first context menu before any check runs, so
			// SetNormalIconMode sees a non-null miManaged.
			this.OnRefresh(null, null);

			this.ni.ShowBalloon(
				Wpm.ApplicationName,
				Wpm.ApplicationName + " Started.",
				JCMLib.NotifyIconEx.NotifyInfoFlags.Info,
				30 * 1000);

			this.tChecker.Enabled = true;
			this.tChecker.Start();
		}

		/// <summary>
		/// Clears all five check marks and then sets the one whose text matches the clicked item,
		/// so exactly one stays checked. For example, "Low" sets 30 * 60 * 1000 = 1,800,000 ms. Any
		/// text outside the four named cases falls to Normal at 10 minutes.
		/// </summary>
		private void OnIntensivityChange(object sender, EventArgs e) {
			try {
				this.miIntensivityHigh.Checked = false;
				this.miIntensivityLow.Checked = false;
				this.miIntensivityNormal.Checked = false;
				this.miIntensivityVeryHigh.Checked = false;
				this.miIntensivityVeryLow.Checked = false;

				// The timer is paused while the interval changes; the finally block re-enables it
				// even when the change fails.
				this.tChecker.Enabled = false;
				string s = Wpm.ApplicationName + " managed processes checks intensivity changed to ";

				// The fields compared here are the items from the latest OnRefresh, because each
				// refresh replaces them.
				switch((sender as MenuItem).Text) {
				case "Very High":
					this.tChecker.Interval = 20 * 1000;
					this.miIntensivityVeryHigh.Checked = true;
					s += "\"Very High\" - checks 3 times per minute.";
					break;
				case "High":
					this.tChecker.Interval = 60 * 1000;
					this.miIntensivityHigh.Checked = true;
					s += "\"High\" - checks once per minute.";
					break;
				case "Low":
					this.tChecker.Interval = 30 * 60 * 1000;
					this.miIntensivityLow.Checked = true;
					s += "\"Low\" - checks once per 30 minutes.";
					break;
				case "Very Low":
					this.tChecker.Interval = 60 * 60 * 1000;
					this.miIntensivityVeryLow.Checked = true;
					s += "\"Very Low\" - checks once per hour.";
					break;
				default:
					this.tChecker.Interval = 10 * 60 * 1000;
					this.miIntensivityNormal.Checked = true;
					s += "\"Normal\" - checks once per 10 minutes.";
					break;
				}

				this.ShowMessage(Wpm.ApplicationName + " Settings", s);
			}
			catch(Exception x) {
				this.ShowError(Wpm.ApplicationName + " Settings", "Can't change checks intensivity...", x);
			}
			finally {
				this.tChecker.Enabled = true;
				this.SetNormalIconMode();
			}
		}
		/// <summary>
		/// Uptime comes from the tick difference, split into components; 90,061 seconds shows as 1
		/// day 1 hour 1 minute 1 second. Placeholder {0} is the line break.
		/// </summary>
		private void OnAboutClick(object sender, EventArgs e) {

			DateTime dtNow = DateTime.Now;
			TimeSpan tsTime = TimeSpan.FromTicks(dtNow.Ticks - this.lStartTimeTicks);

			this.ni.ShowBalloon(
				"About " + Wpm.ApplicationName,
				string.Format(
				"{1}{0}{2}{0}{0}Processes managed: {3}{0}Uptime: {4} days {5} hours {6} minutes {7} seconds",
				Environment.NewLine,
				Wpm.ApplicationName,
				Wpm.Copyright,
				this.htManaged.Count,
				tsTime.Days,
				tsTime.Hours,
				tsTime.Minutes,
				tsTime.Seconds),
				JCMLib.NotifyIconEx.NotifyInfoFlags.Info,
				30 * 1000);
		}
		private void OnExitClick(object sender, EventArgs e) {
			Application.Exit();
		}
		/// <summary>
		/// Discards and rebuilds every menu item, so the Processes and Services lists are snapshots
		/// taken at refresh time. It also clears stale entries from the Managed submenu.
		/// </summary>
		private void OnRefresh(object sender, EventArgs e) {
			try {
				this.SetIconMode(Wpm.Icons.Refresh, "Refreshing...");

				this.miManaged = new WpmMenuItem(
					"Managed",
					null,
					Wpm.Icons.Time);

				// The value's type chooses the menu item class. Entries of any other type get no
				// item.
				foreach(DictionaryEntry de in this.htManaged)
					if(de.Value is ManagedProcess)
						this.miManaged.MenuItems.Add(
							new ManagedProcessMenuItem(this, ((ManagedProcess)de.Value), new EventHandler(this.OnRemoveFromManaged)));
					else if(de.Value is ManagedService)
						this.miManaged.MenuItems.Add(
							new ManagedServiceMenuItem(this, ((ManagedService)de.Value), new EventHandler(this.OnRemoveFromManaged)));

				this.miServices = new WpmMenuItem(
					"Services",
					null,
					Wpm.Icons.New);

				foreach(ServiceController sc in ServiceController.GetServices())
					this.miServices.MenuItems.Add(new ServiceMenuItem(this, sc, new EventHandler(this.OnAddToManaged)));

				this.miRefresh = new WpmMenuItem(
					"Refresh",
					new EventHandler(this.OnRefresh),
					Wpm.Icons.Reload);

				this.miProcesses = new WpmMenuItem(
					"Processes",
					null,
					Wpm.Icons.Connection);

				foreach(Process p in Process.GetProcesses())
					this.miProcesses.MenuItems.Add(
						new ProcessMenuItem(this, p, new EventHandler(this.OnAddToManaged)));

				this.miIntensivityVeryHigh = new WpmMenuItem(
					"Very High",
					new EventHandler(this.OnIntensivityChange),
					Wpm.Icons.Intensivity1,
					Wpm.Icons.Check);

				this.miIntensivityHigh = new WpmMenuItem(
					"High",
					new EventHandler(this.OnIntensivityChange),
					Wpm.Icons.Intensivity2,
					Wpm.Icons.Check);

				this.miIntensivityNormal = new WpmMenuItem(
					"Normal",
					new EventHandler(this.OnIntensivityChange),
					Wpm.Icons.Intensivity3,
					Wpm.Icons.Check);

				this.miIntensivityLow = new WpmMenuItem(
					"Low",
					new EventHandler(this.OnIntensivityChange),
					Wpm.Icons.Intensivity4,
					Wpm.Icons.Check);

				this.miIntensivityVeryLow = new WpmMenuItem(
					"Very Low",
					new EventHandler(this.OnIntensivityChange),
					Wpm.Icons.Intensivity5,
					Wpm.Icons.Check);

				// Maps the current interval back to a check mark. An interval matching none of the
				// five cases checks Normal, the same fallback OnIntensivityChange uses.
				switch(this.tChecker.Interval) {
				case (20 * 1000):
					this.miIntensivityVeryHigh.Checked = true;
					break;
				case (1 * 60 * 1000):
					this.miIntensivityHigh.Checked = true;
					break;
				case (10 * 60 * 1000):
					this.miIntensivityNormal.Checked = true;
					break;
				case (30 * 60 * 1000):
					this.miIntensivityLow.Checked = true;
					break;
				case (60 * 60 * 1000):
					this.miIntensivityVeryLow.Checked = true;
					break;
				default:
					this.miIntensivityNormal.Checked = true;
					break;
				}

				ContextMenu cm = new ContextMenu(
					new MenuItem[] {
									   new WpmMenuItem(
										   "About",
										   new EventHandler(this.OnAboutClick),
										   Wpm.Icons.About),
									   new WpmMenuItem("-", null),
									   this.miRefresh,
									   new WpmMenuItem("-", null),
									   new WpmMenuItem(
										   MenuMerge.Add,
										   0,
										   Shortcut.None,
										   "Intensivity",
										   Wpm.Icons.Intensivity,
										   null,
										   null,
										   null,
										   new MenuItem[] {
															  this.miIntensivityVeryHigh,
															  this.miIntensivityHigh,
															  this.miIntensivityNormal,
															  this.miIntensivityLow,
															  this.miIntensivityVeryLow}),
									   this.miManaged,
									   new WpmMenuItem("-", null),
									   this.miProcesses,
									   this.miServices,
									   new WpmMenuItem("-", null),
									   new WpmMenuItem(
										   "Exit",
										   new EventHandler(this.OnExitClick),
										   Wpm.Icons.Exit)});

				// The previous menu is disposed before the new one is attached, so the replaced
				// items are released.
				if(this.ni.ContextMenu != null) {
					this.ni.ContextMenu.Dispose();
					this.ni.ContextMenu = null;
				}
				this.ni.ContextMenu = cm;
			}
			catch(Exception x) {
				this.ShowError(Wpm.ApplicationName + " Error", "Refreshing causes the error...", x);
			}
			finally {
				this.SetNormalIconMode();
			}
		}

		/// <summary>
		/// Only a Process or a ServiceController sender is acted on; any other sender just leads to
		/// a refresh. A duplicate Identifier leaves the table unchanged and shows an error balloon.
		/// </summary>
		private void OnAddToManaged(object obj, EventArgs e) {
			try {
				this.SetIconMode(Wpm.Icons.Add, "Adding to managed...");

				if(obj is Process) {
					ManagedProcess mp = new ManagedProcess(((Process)obj));
					if(!this.htManaged.ContainsKey(mp.Identifier)) {
						this.htManaged.Add(mp.Identifier, mp);
						this.ShowMessage(
							Wpm.ApplicationName + " Action Notification",
							"The process with data:" + Environment.NewLine +
							"process name: " + mp.Target.ProcessName + Environment.NewLine +
							"process ID: " + mp.Target.Id.ToString() + Environment.NewLine +
							"has been added to managed.");
					}
					else
						this.ShowError(
							Wpm.ApplicationName + " Action Failed",
							"The process with data:" + Environment.NewLine +
							"process name: " + mp.Target.ProcessName + Environment.NewLine +
							"process ID: " + mp.Target.Id.ToString() + Environment.NewLine +
							"is already managed.");
				}
				else if(obj is ServiceController) {
					ManagedService ms = new ManagedService(((ServiceController)obj));
					if(!this.htManaged.ContainsKey(ms.Identifier)) {
						this.htManaged.Add(ms.Identifier, ms);
						this.ShowMessage(
							Wpm.ApplicationName + " Action Notification",
							"The service with data:" + Environment.NewLine +
							"service name: " + ms.Target.ServiceName + Environment.NewLine +
							"service display name: " + ms.Target.DisplayName + Environment.NewLine +
							"service type: " + ms.Target.ServiceType + Environment.NewLine +
							"has been added to managed.");
					}
					else
						this.ShowError(
							Wpm.ApplicationName + " Action Failed",
							"The service with data:" + Environment.NewLine +
							"service name: " + ms.Target.ServiceName + Environment.NewLine +
							"service display name: " + ms.Target.DisplayName + Environment.NewLine +
							"service type: " + ms.Target.ServiceType + Environment.NewLine +
							"is already managed.");
				}
			}
			catch(Exception x) {
				this.ShowError(Wpm.ApplicationName + " Error", "Adding to managed causes the error...", x);
			}
			finally {
				// The refresh runs on every path so the Managed submenu matches the table, and its
				// own finally restores the normal icon.
				this.OnRefresh(null, null);
			}
		}
		/// <summary>
		/// The sender is the managed item's menu entry, which holds the ManagedProcess or
		/// ManagedService to drop. Hashtable.Remove does nothing when the key is absent.
		/// </summary>
		private void OnRemoveFromManaged(object obj, EventArgs e) {
			try {
				this.SetIconMode(Wpm.Icons.Replace, "Removing from managed...");

				if(obj is ManagedProcessMenuItem) {
					ManagedProcess mp = ((ManagedProcessMenuItem)obj).TargetProcess;
					this.htManaged.Remove(mp.Identifier);
					this.ShowMessage(
						Wpm.ApplicationName + " Action Notification",
						"The process with data:" + Environment.NewLine +
						"process name: " + mp.Target.ProcessName + Environment.NewLine +
						"process ID: " + mp.Target.Id.ToString() + Environment.NewLine +
						"has been removed from managed.");
				}
				else if(obj is ManagedServiceMenuItem) {
					ManagedService ms = ((ManagedServiceMenuItem)obj).TargetService;
					this.htManaged.Remove(ms.Identifier);
					this.ShowMessage(
						Wpm.ApplicationName + " Action Notification",
						"The service with data:" + Environment.NewLine +
						"service name: " + ms.Target.ServiceName + Environment.NewLine +
						"service display name: " + ms.Target.DisplayName + Environment.NewLine +
						"has been removed from managed.");
				}
			}
			catch(Exception x) {
				this.ShowError(Wpm.ApplicationName + " Error", "Removing from managed causes the error...", x);
			}
			finally {
				this.OnRefresh(null, null);
			}
		}
		/// <summary>
		/// Disabling the timer for the pass and re-enabling it afterwards restarts the interval
		/// count, so the next tick is measured from the end of this pass.
		/// </summary>
		private void OnManagedProcessesCheck(object sender, EventArgs e) {

			try {
				this.tChecker.Enabled = false;
				// Each value is cast to IManaged, so every table value must implement it.
				foreach(DictionaryEntry de in this.htManaged)
					try {
						((IManaged)de.Value).Check(this);
					}
					catch(Exception x) {
						// Each item is checked inside its own try, so a failing check is written
						// to the event log under the application name and the remaining items are
						// still checked.
						EventLog.WriteEntry(
							Wpm.ApplicationName,
							"Managed process check failed." + Environment.NewLine +
								"Error description:" + Environment.NewLine +
								x.ToString(), EventLogEntryType.Error);
					}
			}
			finally {
				this.tChecker.Enabled = true;
			}
		}

		/// <summary>
		/// The count shown is the number of items in the Managed submenu, which mirrors the table
		/// as of the last refresh. Before the first refresh, miManaged is null and the initializing
		/// text appears instead.
		/// </summary>
		public void SetNormalIconMode() {

			this.ni.Icon = Wpm.Icons.Ok;

			if(this.miManaged != null)
				this.ni.Text = string.Format(
					"{0}: {1} processes managed",
					Wpm.ApplicationName,
					this.miManaged.MenuItems.Count);
			else
				this.ni.Text = string.Format(
					"{0}: initializing..",
					Wpm.ApplicationName);
		}

		public void SetIconMode(Icon ico, string text) {
			this.ni.Icon = ico;
			this.ni.Text = text;
		}

		// show
		public void ShowMessage(string title, string text) {
			// Every balloon in this class asks for a 30-second timeout; only the info, warning or
			// error flag differs.
			this.ni.ShowBalloon(
				title,
				text,
				JCMLib.NotifyIconEx.NotifyInfoFlags.Info,
				30 * 1000);
		}
		public void ShowWarning(string title, string text) {
			this.ni.ShowBalloon(
				title,
				text,
				JCMLib.NotifyIconEx.NotifyInfoFlags.Warning,
				30 * 1000);
		}
		public void ShowError(string title, string text) {
			this.ni.ShowBalloon(
				title,
				text,
				JCMLib.NotifyIconEx.NotifyInfoFlags.Error,
				30 * 1000);
		}
		/// <summary>
		/// Walks the InnerException chain from outermost to innermost, one message per line. For
		/// example, an outer "A" wrapping an inner "B" gives the text, then "Error message:", then
		/// "A", then "B".
		/// </summary>
		public void ShowError(string title, string text, Exception x) {

			StringBuilder sb = new StringBuilder(text);
			sb.AppendFormat("{0}Error message:", Environment.NewLine);
			while(x != null) {
				sb.AppendFormat("{0}{1}", Environment.NewLine, x.Message);
				x = x.InnerException;
			}
			this.ni.ShowBalloon(
				title,
				sb.ToString(),
				JCMLib.NotifyIconEx.NotifyInfoFlags.Error,
				30 * 1000);
		}
	}
}
