/*
 * Wraps one watched process and, when its auto-restart flag is set, relaunches it using the
 * executable path and arguments captured at construction. Check is meant to be polled. It
 * refreshes the target, and once the target has exited, TryToStartTheProcess launches a fresh
 * copy. The old handle is then disposed, and Initialize re-captures the name, path and arguments
 * from the new process, while the flag carries over.
 */
using System;
using System.Diagnostics;

namespace WindowsProcessesManager {
	/// <summary>
	/// Managed process entity.
	/// </summary>
	public class ManagedProcess : IManaged {
		private Process			pTarget;
		private bool			bAutoRestart;
		private string			strProcessName;
		private	string			strProcessFileName;
		private	string			strProcessArgs;
		
		public ManagedProcess(Process targetProcess) {
			Initialize(targetProcess);
		}
		
		private void Initialize(Process targetProcess) {
			pTarget				= targetProcess;
			// The display name pads the id to four digits; for example, id 812 of "notepad" gives
			// "[0812] notepad".
			strProcessName		= String.Format("[{0:D4}] {1}", targetProcess.Id, targetProcess.ProcessName);
			strProcessFileName	= targetProcess.MainModule.FileName;
			strProcessArgs		= targetProcess.StartInfo.Arguments;
		}

		public Process Target {
			get {
				return pTarget;
			}
			set {
				pTarget = value;
			}
		}
		
		public string ProcessName {
			get { return strProcessName; }
		}

		public bool AutoRestartFlag {
			get {
				return bAutoRestart;
			}
			set {
				bAutoRestart = value;
			}
		}

		public string Identifier {
			get {
				return String.Format("prc:{0}", pTarget.ProcessName);
			}
		}
		
		public Process TryToStartTheProcess(WpmCore wpm) {
			try {
				wpm.SetIconMode(Wpm.Icons.Add, "Starting new process " + strProcessName + " instance...");
				Process p = Process.Start(strProcessFileName, strProcessArgs);
				try {
					// Waits up to one minute for a windowed process to become ready for input.
					p.WaitForInputIdle(1000 * 60);
				}
				catch (InvalidOperationException) {
					// a process without a graphical interface has no input idle state to wait for
					if (p.HasExited)
						throw;
				}
				// Having no main window counts as success for console or background programs; a
				// window that is still not responding after the wait is treated as a failed start.
				if (p.MainWindowHandle == IntPtr.Zero || p.Responding) {
					wpm.ShowMessage(Wpm.ApplicationName + ": New Instance Started", "Starting new process " + strProcessName + " instance comlete.");
					// The caller owns the returned process and must dispose it.
					return p;
				}
				else {
					wpm.ShowError(Wpm.ApplicationName + " Error", "Starting new process " + strProcessName + " instance failed - timeout reached.");
					return null;
				}
			}
			catch (Exception e) {
				wpm.ShowError(Wpm.ApplicationName + " Error", "Starting new process " + strProcessName + " instance causes the error...", e);
				return null;
			}
			finally {
				wpm.SetNormalIconMode();
			}
		}
		
		public void Check(WpmCore wpm) {
			if (!bAutoRestart)
				return;
			// Any failure, including one during the restart, is swallowed so that polling
			// continues.
			try {
				pTarget.Refresh();
				if (pTarget.HasExited) {
					Process np = TryToStartTheProcess(wpm);
					if (np != null) {
						// The exited process is released only after a replacement exists, so a
						// failed restart keeps the old target and is retried on the next Check.
						pTarget.Dispose();
						Initialize(np);
					}
				}
			}
			catch {
			}
		}
	}
}
