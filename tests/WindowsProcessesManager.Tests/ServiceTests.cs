/*
 * Each test starts a core, adds a service from the Services menu by its display name and clicks
 * the entries under Managed. It then checks the balloon text, the listed details and the services
 * table. The table is static and read once, so a status changed here carries into later tests, and
 * tests that stop a service leave it running again.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;
using Xunit;

namespace WindowsProcessesManager.Tests {
	public class ServiceTests {
		/// <summary>
		/// These are the action entries, and Enabled keeps only these, in menu order.
		/// </summary>
		static readonly string[] Actions = { "Start", "Stop", "Pause", "Resume", "Restart" };

		/// <summary>Adds the service from the Services menu and gives its entry under Managed.</summary>
		static MenuItem Manage(WpmCore wpm, string displayName) {
			Tray.Item(wpm, "Services", "Add \"" + displayName + "\" to managed").PerformClick();
			return Tray.Item(wpm, "Managed", displayName);
		}

		/// <summary>
		/// A new controller from GetServices reads the table's current status, not one cached by an
		/// older controller.
		/// </summary>
		static ServiceControllerStatus Status(string name) {
			return ServiceController.GetServices().First(s => s.ServiceName == name).Status;
		}

		static string[] Enabled(MenuItem entry) {
			return entry.MenuItems.Cast<MenuItem>().Where(m => m.Enabled && Actions.Contains(m.Text)).Select(m => m.Text).ToArray();
		}

		static void Click(MenuItem entry, string text) {
			entry.MenuItems.Cast<MenuItem>().First(m => m.Text == text).PerformClick();
		}

		[Fact]
		public void AddingAServiceListsItUnderManagedOnceAndRemovingTakesItOut() {
			WpmCore wpm = Tray.Start();
			NotifyIcon ni = Tray.Icon(wpm);

			Manage(wpm, "Fax");
			Assert.EndsWith("has been added to managed.", ni.BalloonTipText);
			Manage(wpm, "Fax");
			Assert.EndsWith("is already managed.", ni.BalloonTipText);
			Assert.Equal(new string[] { "Fax" }, Tray.Texts(wpm, "Managed"));

			Tray.Item(wpm, "Managed", "Fax", "Remove From Managed").PerformClick();
			Assert.EndsWith("has been removed from managed.", ni.BalloonTipText);
			Assert.Empty(Tray.Texts(wpm, "Managed"));
		}

		[Fact]
		public void EachActionReachesItsStateAndEnablesTheWaysOut() {
			WpmCore wpm = Tray.Start();
			NotifyIcon ni = Tray.Icon(wpm);
			MenuItem server = Manage(wpm, "Server");
			// Server runs at first and may pause, so Start and Resume are greyed.
			Assert.Equal(new string[] { "Stop", "Pause", "Restart" }, Enabled(server));

			Click(server, "Stop");
			Assert.Equal("The service \"Server\" is stopped.", ni.BalloonTipText);
			Assert.Contains("Status: \"Stopped\"", Tray.Texts(wpm, "Managed", "Server"));
			// Once the service is stopped, Start is the only way out.
			Assert.Equal(new string[] { "Start" }, Enabled(server));

			Click(server, "Start");
			Assert.Equal("The service \"Server\" is started.", ni.BalloonTipText);
			Assert.Equal(ServiceControllerStatus.Running, Status("Server"));

			Click(server, "Pause");
			Assert.Equal("The service \"Server\" is paused.", ni.BalloonTipText);
			Assert.Contains("Status: \"Paused\"", Tray.Texts(wpm, "Managed", "Server"));
			// When paused, Resume replaces Pause, while Stop and Restart stay.
			Assert.Equal(new string[] { "Stop", "Resume", "Restart" }, Enabled(server));

			Click(server, "Resume");
			Assert.Equal("The service \"Server\" is resumed.", ni.BalloonTipText);
			Assert.Equal(ServiceControllerStatus.Running, Status("Server"));

			Click(server, "Restart");
			Assert.Equal("The service \"Server\" is restarted.", ni.BalloonTipText);
			Assert.Contains("Status: \"Running\"", Tray.Texts(wpm, "Managed", "Server"));
		}

		[Fact]
		public void AnActionTheServiceRefusesIsReportedAndChangesNothing() {
			WpmCore wpm = Tray.Start();
			MenuItem rpc = Manage(wpm, "Remote Procedure Call");

			// RpcSs can't be stopped, so the Stop throws, and the balloon names the service as
			// RpcSs, not by its display name.
			Click(rpc, "Stop");
			Assert.StartsWith("Interacting with service RpcSs causes the error...", Tray.Icon(wpm).BalloonTipText);
			// The refused Stop leaves the table's status as it was.
			Assert.Equal(ServiceControllerStatus.Running, Status("RpcSs"));
			Assert.Contains("Status: \"Running\"", Tray.Texts(wpm, "Managed", "Remote Procedure Call"));
		}

		[Fact]
		public void DetailsAreThoseOfTheDataFile() {
			WpmCore wpm = Tray.Start();
			Manage(wpm, "Event Log");

			string[] details = Tray.Texts(wpm, "Managed", "Event Log");
			Assert.Contains("Display Name: \"Event Log\"", details);
			Assert.Contains("Service Type: \"Win32ShareProcess\"", details);
			// Capability flags show as Yes or No.
			Assert.Contains("Can Pause And Continue: No", details);
			Assert.Contains("Can Shutdown: Yes", details);
			Assert.Contains("Can Stop: Yes", details);
			// Dependencies are listed by service name, in the order of services.txt.
			Assert.Equal(new string[] { "RpcSs" }, Tray.Texts(wpm, "Managed", "Event Log", "Services Depended On"));
			Assert.Equal(new string[] { "Server", "Wmi" }, Tray.Texts(wpm, "Managed", "Event Log", "Dependent Services"));
		}

		[Fact]
		public void TheCheckStartsAStoppedServiceOnlyWhileStartIfStoppedIsTicked() {
			WpmCore wpm = Tray.Start();
			MenuItem spooler = Manage(wpm, "Print Spooler");
			// Note the small i in "Start if Stopped", since Item matches texts exactly.
			MenuItem startIfStopped = Tray.Item(wpm, "Managed", "Print Spooler", "Start if Stopped");

			startIfStopped.PerformClick();
			Assert.True(startIfStopped.Checked);
			Assert.True(((ManagedServiceMenuItem)spooler).TargetService.AutoRestartFlag);
			Click(spooler, "Stop");
			// The tick finds Spooler stopped and, with the flag set, starts it.
			Tray.Tick(wpm);
			Assert.Equal(ServiceControllerStatus.Running, Status("Spooler"));

			startIfStopped.PerformClick();
			Assert.False(startIfStopped.Checked);
			Click(spooler, "Stop");
			Tray.Tick(wpm);
			Assert.Equal(ServiceControllerStatus.Stopped, Status("Spooler"));
			// Restarts Spooler so that later tests find it running.
			Click(spooler, "Start");
		}
	}
}
