/*
 * Builds the owner-drawn context submenu for one managed process. It offers actions to remove the
 * process from management, kill it, start another instance, toggle auto-restart and change the
 * priority class, plus informational entries for the window title, loaded modules, memory and
 * processor times. Initialize creates every child item once and fills the static module list,
 * while OnSelect rewrites the live figures each time the item is highlighted. All process access
 * goes through pProcess, which reads the ManagedProcess's current Target, so the menu follows the
 * replacement process installed by an auto-restart. Removal is only announced through the
 * RemoveFromManaged event.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;

namespace WindowsProcessesManager
{
	/// <summary>
	/// Association of managed process entity and trigered Windows Forms menu item entity.
	/// </summary>
	public class ManagedProcessMenuItem : WpmMenuItem, IManagedProcessMenuItem, IManagedMenuItem {
		
		/// <summary>
		/// The managed entity this menu acts on; it is assigned in Initialize before any child item
		/// reads pProcess.
		/// </summary>
		private ManagedProcess		pmManagedProcess;
		/// <summary>
		/// The core used for the status icon, notifications and error messages.
		/// </summary>
		private WpmCore		wpm;
		private	WpmMenuItem	miRemoveFromManaged;
		private	WpmMenuItem	miKill;
		private	WpmMenuItem	miStartNew;
		private	WpmMenuItem	miRestartIfExits;
		private	WpmMenuItem	miPriorityClass;
		private	WpmMenuItem	miPriorityClassAboveNormal;
		private	WpmMenuItem	miPriorityClassBelowNormal;
		private	WpmMenuItem	miPriorityClassHigh;
		private	WpmMenuItem	miPriorityClassIdle;
		private	WpmMenuItem	miPriorityClassNormal;
		private	WpmMenuItem	miPriorityClassRealTime;
		private	WpmMenuItem	miMainWindowTitle;
		private	WpmMenuItem	miModules;
		private	WpmMenuItem	miNonpagedSystemMemorySize;
		private	WpmMenuItem	miPagedMemorySize;
		private	WpmMenuItem	miPagedSystemMemorySize;
		private	WpmMenuItem	miPeakPagedMemorySize;
		private	WpmMenuItem	miPeakVirtualMemorySize;
		private	WpmMenuItem	miTotalProcessorTime;
		private	WpmMenuItem	miUserProcessorTime;
		private	WpmMenuItem	miVirtualMemorySize;

		public ManagedProcessMenuItem(WpmCore wpmCore, ManagedProcess p) : base(p.ProcessName, null) {
			Initialize(wpmCore, p, null);
		}
		
		public ManagedProcessMenuItem(WpmCore wpmCore, ManagedProcess p, EventHandler onRemoveFromManaged) : base(p.ProcessName, null) {
			Initialize(wpmCore, p, onRemoveFromManaged);
		}
		
		private void Initialize(WpmCore wpmCore, ManagedProcess p, EventHandler onRemoveFromManaged) {
			// Refreshing first ensures the processor time below reflects the live process rather
			// than values cached earlier.
			p.Target.Refresh(); // to be shure that we select actual information
			// The icon steps with accumulated CPU time in three-second bands; for example, 7.5 s
			// fails the 3 and 6 checks and gets ProcessM2, and 12 s or more gets ProcessM4.
			if (p.Target.TotalProcessorTime.TotalSeconds < 3) {
				Icon = Wpm.Icons.ProcessM0;
			}
			else if (p.Target.TotalProcessorTime.TotalSeconds < 6) {
				Icon = Wpm.Icons.ProcessM1;
			}
			else if (p.Target.TotalProcessorTime.TotalSeconds < 9) {
				Icon = Wpm.Icons.ProcessM2;
			}
			else if (p.Target.TotalProcessorTime.TotalSeconds < 12) {
				Icon = Wpm.Icons.ProcessM3;
			}
			else {
				Icon = Wpm.Icons.ProcessM4;
			}
			// This must be set before the module loop and OnSetPriority below, since both reach
			// the process through pProcess.
			pmManagedProcess = p;
			wpm = wpmCore;
			// The two-argument constructor passes null here, so no handler is attached and removal
			// clicks raise nothing until a handler is added.
			if (onRemoveFromManaged != null)
				RemoveFromManaged += onRemoveFromManaged;
			miRemoveFromManaged = new WpmMenuItem("Remove From Managed", new EventHandler(OnRemoveFromManagedClick), Wpm.Icons.ProcessRemove);
			miKill = new WpmMenuItem("Kill Process", new EventHandler(OnKillClick), Wpm.Icons.ProcessKill);
			miStartNew = new WpmMenuItem("Start New Instance", new EventHandler(OnStartNewClick));
			// The check icon is drawn only while Checked, so this item shows the current
			// auto-restart state.
			miRestartIfExits = new WpmMenuItem("Restart If Exits", new EventHandler(OnRestartIfExitsClick), null, Wpm.Icons.Check);
			miRestartIfExits.Checked = p.AutoRestartFlag;
			miMainWindowTitle = new WpmMenuItem("Main Window Title", null, Wpm.Icons.ProcessWindow);
			miModules = new WpmMenuItem("Modules", null);
			try {
				// Module enumeration can fail as a whole, for example when access to the process
				// is denied; the outer catch then leaves a single error entry instead of a module
				// list.
				foreach (ProcessModule pm in pProcess.Modules) {
					// A failure on one module adds its message as that module's entry, and the
					// loop continues with the next module.
					try {
						WpmMenuItem	mim = new WpmMenuItem(String.Format("Name: \"{0}\"", pm.ModuleName), null);
						mim.MenuItems.Add(new WpmMenuItem(String.Format("Base Address: \"{0}\"", pm.BaseAddress), null));
						mim.MenuItems.Add(new WpmMenuItem(String.Format("Entry Point Address: \"{0}\"", pm.EntryPointAddress), null));
						mim.MenuItems.Add(new WpmMenuItem(String.Format("File Name: \"{0}\"", pm.FileName), null));
						// Version fields are optional in file metadata, so null or empty ones are
						// omitted rather than shown blank.
						if (pm.FileVersionInfo.FileVersion != null && pm.FileVersionInfo.FileVersion != String.Empty)
							mim.MenuItems.Add(new WpmMenuItem(String.Format("File Version: {0}", pm.FileVersionInfo.FileVersion), null));
						if (pm.FileVersionInfo.LegalCopyright != null && pm.FileVersionInfo.LegalCopyright != String.Empty)
							mim.MenuItems.Add(new WpmMenuItem(String.Format("Legal Copyright ©: {0}", pm.FileVersionInfo.LegalCopyright), null));
						if (pm.FileVersionInfo.LegalTrademarks != null && pm.FileVersionInfo.LegalTrademarks != String.Empty)
							mim.MenuItems.Add(new WpmMenuItem(String.Format("Legal Trademarks ®: {0}", pm.FileVersionInfo.LegalTrademarks), null));
						if (pm.FileVersionInfo.Language != null && pm.FileVersionInfo.Language != String.Empty)
							mim.MenuItems.Add(new WpmMenuItem(String.Format("Language: {0}", pm.FileVersionInfo.Language), null));
						// Integer division plus one gives a rounded-up megabyte bound; for
						// example, 3,500,000 / 1,048,576 = 3, shown as "less than 4 Mb".
						mim.MenuItems.Add(new WpmMenuItem(String.Format("Module Memory Size: {0} bytes (less than {1} Mb)", 
							pm.ModuleMemorySize, pm.ModuleMemorySize / (1024 * 1024) + 1), null));
						miModules.MenuItems.Add(mim);
					}
					catch (Exception x) {
						miModules.MenuItems.Add(new WpmMenuItem(x.Message, null));
					}
				}
			}
			catch (Exception x) {
				miModules.MenuItems.Add(new WpmMenuItem(String.Format("Error: {0}", x.Message), null));
			}
			miNonpagedSystemMemorySize = new WpmMenuItem("Nonpaged System Memory Size", null, Wpm.Icons.ProcessNonpagedSystemMemory);
			miPagedMemorySize = new WpmMenuItem("Paged Memory Size", null, Wpm.Icons.ProcessPagedMemory);
			miPagedSystemMemorySize = new WpmMenuItem("Paged System Memory Size", null, Wpm.Icons.ProcessPagedSystemMemory);
			miPeakPagedMemorySize = new WpmMenuItem("Peak Paged Memory Size", null, Wpm.Icons.ProcessPagedMemoryPeak);
			miPeakVirtualMemorySize = new WpmMenuItem("Peak Virtual Memory Size", null, Wpm.Icons.ProcessVirtualMemoryPeak);
			miPriorityClass = new WpmMenuItem("Priority Class", null, Wpm.Icons.ProcessPriority);		
			// All six priority items share one handler, which derives the class from the item
			// text, so these captions must match ProcessPriorityClass names once spaces are
			// removed.
			miPriorityClassRealTime = new WpmMenuItem("RealTime", new EventHandler(OnSetPriority), Wpm.Icons.ProcessPriority1, Wpm.Icons.Check);
			miPriorityClassHigh = new WpmMenuItem("High", new EventHandler(OnSetPriority), Wpm.Icons.ProcessPriority2, Wpm.Icons.Check);
			miPriorityClassAboveNormal = new WpmMenuItem("Above Normal", new EventHandler(OnSetPriority), Wpm.Icons.ProcessPriority3, Wpm.Icons.Check);
			miPriorityClassNormal = new WpmMenuItem("Normal", new EventHandler(OnSetPriority), Wpm.Icons.ProcessPriority4, Wpm.Icons.Check);
			miPriorityClassBelowNormal = new WpmMenuItem("Below Normal", new EventHandler(OnSetPriority), Wpm.Icons.ProcessPriority5, Wpm.Icons.Check);
			miPriorityClassIdle = new WpmMenuItem("Idle", new EventHandler(OnSetPriority), Wpm.Icons.ProcessPriority6, Wpm.Icons.Check);
			// A null sender makes OnSetPriority only read the current priority and tick the
			// matching item, without changing anything or showing notifications.
			OnSetPriority(null, null);
			miPriorityClass.MenuItems.AddRange(new MenuItem[]{
				miPriorityClassRealTime,
				miPriorityClassHigh,
				miPriorityClassAboveNormal,
				miPriorityClassNormal,
				miPriorityClassBelowNormal,
				miPriorityClassIdle});
			miTotalProcessorTime = new WpmMenuItem("Total Processor Time", null, Wpm.Icons.ProcessTotalTime);
			miUserProcessorTime = new WpmMenuItem("User Processor Time", null, Wpm.Icons.ProcessUserTime);
			miVirtualMemorySize = new WpmMenuItem("Virtual Memory Size", null, Wpm.Icons.ProcessVirtualMemory);
			// Items titled "-" are drawn by WpmMenuItem as separator bands.
			MenuItems.AddRange(new MenuItem[]{
				miRemoveFromManaged,
				new WpmMenuItem("-", null),
				miKill,
				miStartNew,
				new WpmMenuItem("-", null),
				miRestartIfExits,
				new WpmMenuItem("-", null),
				miPriorityClass,
				miMainWindowTitle,
				miModules,
				new WpmMenuItem("-", null),
				miNonpagedSystemMemorySize,
				miPagedMemorySize,
				new WpmMenuItem("-", null),
				miPagedSystemMemorySize,
				miPeakPagedMemorySize,
				new WpmMenuItem("-", null),
				miVirtualMemorySize,
				miPeakVirtualMemorySize,
				new WpmMenuItem("-", null),
				miUserProcessorTime,
				miTotalProcessorTime});
		}

		// --- Manipulation with child management --------------------------------------------------
		
		public event EventHandler RemoveFromManaged;
		/// <summary>
		/// Exposes the managed entity, for example to a RemoveFromManaged handler that receives
		/// this item as sender.
		/// </summary>
		public ManagedProcess TargetProcess {
			get {
				return pmManagedProcess;
			}
		}
		
		// --- Internal operations -----------------------------------------------------------------

		// Select
		protected override void OnSelect(EventArgs e) {
			// Statistics are refreshed on highlight rather than built once, so the submenu
			// reflects the process at the moment the user opens it.
			OnSetPriority(null, null);
			// Each value is read in its own try block, so one inaccessible property, such as on an
			// exited or protected process, shows error text in its own entry without blanking the
			// others.
			try {
				miMainWindowTitle.Text = String.Format("Main Window Title: {0}", pProcess.MainWindowTitle);
			}
			catch (Exception x) {
				miMainWindowTitle.Text = String.Format("Main Window Title: error ({0})", x.Message);
			}
			try {
				// Uses the same rounded-up megabyte bound as the module entries; for example,
				// exactly 2,097,152 bytes yields 2 + 1, shown as "less than 3 Mb".
				miNonpagedSystemMemorySize.Text = String.Format("Nonpaged System Memory Size: {0} bytes (less than {1} Mb)", 
					pProcess.NonpagedSystemMemorySize, (pProcess.NonpagedSystemMemorySize / (1024 * 1024)) + 1);
			}
			catch (Exception x) {
				miNonpagedSystemMemorySize.Text = String.Format("Nonpaged System Memory Size: error({0})", x.Message);
			}
			try {
				miPagedMemorySize.Text = String.Format("Paged Memory Size: {0} bytes (less than {1} Mb)", 
					pProcess.PagedMemorySize, (pProcess.PagedMemorySize / (1024 * 1024)) + 1);
			}
			catch (Exception x) {
				miPagedMemorySize.Text = String.Format("Paged Memory Size: error ({0})", x.Message);
			}
			try {
				miPagedSystemMemorySize.Text = String.Format("Paged System Memory Size: {0} bytes (less than {1} Mb)", 
					pProcess.PagedSystemMemorySize, (pProcess.PagedSystemMemorySize / (1024 * 1024)) + 1);
			}
			catch (Exception x) {
				miPagedSystemMemorySize.Text = String.Format("Paged System Memory Size: error ({0})", x.Message);
			}
			try {
				miPeakPagedMemorySize.Text = String.Format("Peak Paged Memory Size: {0} bytes (less than {1} Mb)", 
					pProcess.PeakPagedMemorySize, (pProcess.PeakPagedMemorySize / (1024 * 1024)) + 1);
			}
			catch (Exception x) {
				miPeakPagedMemorySize.Text = String.Format("Peak Paged Memory Size: error ({0})", x.Message);
			}
			try {
				miPeakVirtualMemorySize.Text = String.Format("Peak Virtual Memory Size: {0} bytes (less than {1} Mb)", 
					pProcess.PeakVirtualMemorySize, (pProcess.PeakVirtualMemorySize / (1024 * 1024)) + 1);
			}
			catch (Exception x) {
				miPeakVirtualMemorySize.Text = String.Format("Peak Virtual Memory Size: error ({0})", x.Message);
			}
			try {
				miTotalProcessorTime.Text = String.Format("Total Processor Time: {0}", pProcess.TotalProcessorTime);
			}
			catch (Exception x) {
				miTotalProcessorTime.Text = String.Format("Total Processor Time: error ({0})", x.Message);
			}
			try {
				miUserProcessorTime.Text = String.Format("User Processor Time: {0}", pProcess.UserProcessorTime);
			}
			catch (Exception x) {
				miUserProcessorTime.Text = String.Format("User Processor Time: error ({0})", x.Message);
			}
			try {
				miVirtualMemorySize.Text = String.Format("Virtual Memory Size: {0} bytes (less than {1} Mb)", 
					pProcess.VirtualMemorySize, (pProcess.VirtualMemorySize / (1024 * 1024)) + 1);
			}
			catch (Exception x) {
				miVirtualMemorySize.Text = String.Format("Virtual Memory Size: error ({0})", x.Message);
			}
			// The base call comes last so that Select subscribers see the updated texts.
			base.OnSelect (e);
		}
		
		// Remove From Managed
		private void OnRemoveFromManagedClick(object sender, EventArgs e) {
			// Raised with this item as sender so the handler can reach TargetProcess.
			if (RemoveFromManaged != null) {
				RemoveFromManaged(this, new EventArgs());
			}
		}
		
		// Kill
		private void OnKillClick(object sender, EventArgs e) {
			try {
				wpm.SetIconMode(Wpm.Icons.ProcessKill, String.Format("Killing process {0}...", pmManagedProcess.ProcessName));
				// Kill only requests termination; the wait below, up to sixty seconds, decides
				// whether success or a timeout error is reported.
				pProcess.Kill();
				pProcess.WaitForExit(60000);
				if (pProcess.HasExited) {
					wpm.ShowMessage(Wpm.ApplicationName + ": Process Killed", String.Format("The process {0} killed.", pmManagedProcess.ProcessName));
				}
				else {
					wpm.ShowError(Wpm.ApplicationName + " Error", "Killing process " + pmManagedProcess.ProcessName + " failed - timeout reached.");
				}
			}
			catch (Exception x) {
				wpm.ShowError(Wpm.ApplicationName + " Error", "Killing process " + pmManagedProcess.ProcessName + " causes the error...", x);
			}
			finally {
				wpm.SetNormalIconMode();
			}
		}
		
		// Start New
		private void OnStartNewClick(object sender, EventArgs e) {
			// The new instance is not tracked by this menu. The using block disposes the returned
			// handle immediately, and it also accepts the null returned by a failed start.
			using (pmManagedProcess.TryToStartTheProcess(wpm)) {
			}
		}
		
		// Restart If Exits
		private void OnRestartIfExitsClick(object sender, EventArgs e) {
			try {
				wpm.SetIconMode(Wpm.Icons.Add, "Changing autorestarting mode...");
				// The sender is the clicked item itself; its toggled check state becomes the
				// auto-restart flag that ManagedProcess.Check reads.
				WpmMenuItem s = (WpmMenuItem)sender;
				s.Checked = !s.Checked;
				pmManagedProcess.AutoRestartFlag = s.Checked;
				wpm.ShowMessage(Wpm.ApplicationName + " Action Notification", "Restarting for process " + pmManagedProcess.ProcessName + " changed.");
			}
			catch (Exception x) {
				wpm.ShowError(Wpm.ApplicationName + " Error", "Restarting for process " + pmManagedProcess.ProcessName + " causes the error...", x);
			}
			finally {
				wpm.SetNormalIconMode();
			}
		}

		// Priority
		private void OnSetPriority(object sender, EventArgs e) {
			try {
				// A real click applies the chosen class; with a null sender, only the display sync
				// below runs.
				if (sender != null) {
					wpm.SetIconMode(Wpm.Icons.ProcessPriority, "Setting process priority class...");
					// The caption "Above Normal" becomes "AboveNormal" and parses to
					// ProcessPriorityClass.AboveNormal; a text that matches no name throws and is
					// reported below.
					pProcess.PriorityClass = (ProcessPriorityClass)Enum.Parse(typeof(ProcessPriorityClass), ((MenuItem)sender).Text.Replace(" ", ""));
					wpm.ShowMessage(Wpm.ApplicationName + " Action Notification", "Process " + pmManagedProcess.ProcessName + 
						" priority class now is \"" + pProcess.PriorityClass.ToString() + "\".");
					// All checks are cleared after a successful change so that only the item
					// matching the re-read class ends up ticked.
					miPriorityClassAboveNormal.Checked = false;
					miPriorityClassBelowNormal.Checked = false;
					miPriorityClassHigh.Checked = false;
					miPriorityClassIdle.Checked = false;
					miPriorityClassNormal.Checked = false;
					miPriorityClassRealTime.Checked = false;
				}
				// Re-reading after the change shows the class the system actually applied.
				pProcess.Refresh();
				switch (pProcess.PriorityClass) {
					case ProcessPriorityClass.AboveNormal:
						miPriorityClassAboveNormal.Checked = true;
						break;
					case ProcessPriorityClass.BelowNormal:
						miPriorityClassBelowNormal.Checked = true;
						break;
					case ProcessPriorityClass.High:
						miPriorityClassHigh.Checked = true;
						break;
					case ProcessPriorityClass.Idle:
						miPriorityClassIdle.Checked = true;
						break;
					case ProcessPriorityClass.Normal:
						miPriorityClassNormal.Checked = true;
						break;
					case ProcessPriorityClass.RealTime:
						miPriorityClassRealTime.Checked = true;
						break;
				}
			}
			catch (Exception x) {
				// Errors are shown only for user clicks; silent refreshes from Initialize and
				// OnSelect ignore them.
				if (sender != null) {
					wpm.ShowError(Wpm.ApplicationName + " Error", "Setting process " + pmManagedProcess.ProcessName + " priority class causes the error...", x);
				}
			}
			finally {
				if (sender != null) {
					wpm.SetNormalIconMode();
				}				
			}
		}

		// --- Local variables ---------------------------------------------------------------------
	
		private Process pProcess {
			// Reads Target on every access, so after ManagedProcess.Check swaps in a restarted
			// process, every handler here uses the new one.
			get {
				return pmManagedProcess.Target;
			}
		}
	}
}
