/*
 * Watches one Windows service and, when auto-restart is on, starts it again whenever a Check poll
 * finds it stopped. Identifier prefixes the service name with "srv:", which keeps service
 * identifiers apart from the "prc:" ones used for processes.
 */
using System;
using System.ServiceProcess;

namespace WindowsProcessesManager {
	/// <summary>
	/// Managed service entity.
	/// </summary>
	public class ManagedService : IManaged {
		private ServiceController		scTarget;
		private bool					bAutoRestart;
		
		public ManagedService(ServiceController targetService) {
			scTarget = targetService;
		}

		public ServiceController Target {
			get {
				return scTarget;
			}
			set {
				scTarget = value;
			}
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
				return String.Format("srv:{0}", scTarget.ServiceName);
			}
		}

		private void TryToStartTheService(WpmCore wpm) {
			try {
				wpm.SetIconMode(Wpm.Icons.Add, "Autorestarting the service " + scTarget.ServiceName + " - it is stopped...");
				scTarget.Start();
				// Blocks for up to sixty seconds; ServiceController signals a timeout by throwing,
				// and the catch below reports it as an error.
				scTarget.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
				if (scTarget.Status == ServiceControllerStatus.Running) {
					wpm.ShowMessage(Wpm.ApplicationName + " Action Notification", "Starting the service " + scTarget.ServiceName + " comlete.");
				}
				else {
					wpm.ShowError(Wpm.ApplicationName + " Action Failed", "Starting the service " + scTarget.ServiceName + " failed (timeout elapsed).");
				}
			}
			catch (Exception x) {
				wpm.ShowError(Wpm.ApplicationName + " Error", "Starting the service " + scTarget.ServiceName + " causes the error...", x);
			}
			finally {
				wpm.SetNormalIconMode();
			}
		}
		
		public void Check(WpmCore wpm) {
			if (bAutoRestart) {
				try {
					// Refresh clears the cached status so that Status reflects the service as it
					// is now.
					scTarget.Refresh();
					// Only Stopped triggers a start; services in pending or paused states are left
					// alone.
					if (scTarget.Status == ServiceControllerStatus.Stopped){
						TryToStartTheService(wpm);
					}
				}
				catch {
				}
			}
		}
	}
}
