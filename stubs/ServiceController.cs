// Stand-in for the Windows service control manager, compiled in place of the framework's
// System.ServiceProcess where the build is not on Windows. One table of services, read from
// services.txt beside the program, is shared by every ServiceController; the controls change the
// table and refuse, as Windows does, what the service's state or capabilities don't allow.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace System.ServiceProcess {
	public enum ServiceControllerStatus {
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4,
		ContinuePending = 5,
		PausePending = 6,
		Paused = 7
	}

	/// <summary>
	/// The framework's ServiceType also has driver, adapter and interactive kinds, but this stub
	/// has only these two.
	/// </summary>
	[Flags]
	public enum ServiceType {
		Win32OwnProcess = 16,
		Win32ShareProcess = 32
	}

	public class ServiceController {
		/// <summary>
		/// One line of services.txt: name|display name|type|status|can pause and continue|can shutdown|can stop|depended on names.
		/// </summary>
		private class Service {
			public string[] Fields;
			public ServiceControllerStatus Status;
		}

		private static List<Service> table;

		private Service sService;
		private ServiceControllerStatus scsStatus;

		private ServiceController(Service service) {
			sService = service;
			Refresh();
		}

		private static List<Service> Table {
			get {
				if (table == null) {
					table = new List<Service>();
					foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "services.txt"))) {
						if (line.Trim().Length == 0 || line.StartsWith("#"))
							continue;
						Service s = new Service();
						s.Fields = line.Split('|');
						s.Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), s.Fields[3]);
						table.Add(s);
					}
				}
				return table;
			}
		}

		private static ServiceController[] Controllers(Predicate<Service> match) {
			return Table.FindAll(match).ConvertAll(s => new ServiceController(s)).ToArray();
		}

		public static ServiceController[] GetServices() {
			return Controllers(s => true);
		}

		public string ServiceName { get { return sService.Fields[0]; } }
		public string DisplayName { get { return sService.Fields[1]; } }
		public ServiceType ServiceType { get { return (ServiceType)Enum.Parse(typeof(ServiceType), sService.Fields[2]); } }
		public ServiceControllerStatus Status { get { return scsStatus; } }
		public bool CanPauseAndContinue { get { return bool.Parse(sService.Fields[4]); } }
		public bool CanShutdown { get { return bool.Parse(sService.Fields[5]); } }
		public bool CanStop { get { return bool.Parse(sService.Fields[6]); } }

		public ServiceController[] ServicesDependedOn {
			get { return Controllers(s => Array.IndexOf(sService.Fields[7].Split(','), s.Fields[0]) >= 0); }
		}

		public ServiceController[] DependentServices {
			get { return Controllers(s => Array.IndexOf(s.Fields[7].Split(','), ServiceName) >= 0); }
		}

		public void Start() {
			Control(sService.Status == ServiceControllerStatus.Stopped, "start", ServiceControllerStatus.Running);
		}

		/// <summary>
		/// The framework's Stop first stops the running dependent services, but this one leaves
		/// them as they are.
		/// </summary>
		public void Stop() {
			Control(CanStop && sService.Status != ServiceControllerStatus.Stopped, "stop", ServiceControllerStatus.Stopped);
		}

		public void Pause() {
			Control(CanPauseAndContinue && sService.Status == ServiceControllerStatus.Running, "pause", ServiceControllerStatus.Paused);
		}

		public void Continue() {
			Control(sService.Status == ServiceControllerStatus.Paused, "continue", ServiceControllerStatus.Running);
		}

		/// <summary>
		/// Each control sets the end state at once, without the pending states the framework
		/// reports.
		/// </summary>
		private void Control(bool allowed, string action, ServiceControllerStatus result) {
			if (!allowed)
				throw new InvalidOperationException(String.Format("Cannot {0} {1} service on computer '.'.", action, ServiceName));
			sService.Status = result;
		}

		public void Refresh() {
			scsStatus = sService.Status;
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout) {
			DateTime end = DateTime.Now + timeout;
			for (Refresh(); scsStatus != desiredStatus; Refresh()) {
				if (DateTime.Now >= end)
					throw new TimeoutException("Time out has expired and the operation has not been completed.");
				Thread.Sleep(250);
			}
		}
	}
}
