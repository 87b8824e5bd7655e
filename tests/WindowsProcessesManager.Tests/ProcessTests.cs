/*
 * Each test runs xclock, starts a core, adds the process from the Processes menu and works its
 * entry under Managed, then checks the balloon text or the process itself. Processes are started
 * before the core because the Processes menu lists only what ran when it was built. Every test
 * kills what it started in finally, through Tray.Kill, which ignores ids already gone.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WindowsProcessesManager.Tests {
	public class ProcessTests {
		/// <summary>
		/// Managed labels have no quotes: id 7 gives [0007] xclock, while the Processes entry reads
		/// Add [0007] "xclock" to managed.
		/// </summary>
		static string Entry(Process p) {
			return string.Format("[{0:D4}] xclock", p.Id);
		}

		static void Add(WpmCore wpm, Process p) {
			Tray.Item(wpm, "Processes", string.Format("Add [{0:D4}] \"xclock\" to managed", p.Id)).PerformClick();
		}

		/// <summary>Adds the process from the Processes menu and gives its entry under Managed.</summary>
		static MenuItem Manage(WpmCore wpm, Process p) {
			Add(wpm, p);
			return Tray.Item(wpm, "Managed", Entry(p));
		}

		/// <summary>
		/// Matches by prefix because figure entries carry their values after the name, as in
		/// Virtual Memory Size: 1234 bytes.
		/// </summary>
		static MenuItem Child(MenuItem entry, string text) {
			return entry.MenuItems.Cast<MenuItem>().First(m => m.Text.StartsWith(text));
		}

		[Fact]
		public void AddingAProcessListsItUnderManagedOnceByNameAndRemovingTakesItOut() {
			// Two xclocks are run, since a second add of the same name is refused as already
			// managed.
			Process first = Tray.Run("xclock"), second = Tray.Run("xclock");
			try {
				WpmCore wpm = Tray.Start();
				NotifyIcon ni = Tray.Icon(wpm);

				Add(wpm, first);
				Assert.EndsWith("has been added to managed.", ni.BalloonTipText);
				Assert.Equal("Windows Processes Manager: 1 processes managed", ni.Text);
				Add(wpm, second);
				Assert.EndsWith("is already managed.", ni.BalloonTipText);
				Assert.Equal(new string[] { Entry(first) }, Tray.Texts(wpm, "Managed"));

				Tray.Item(wpm, "Managed", Entry(first), "Remove From Managed").PerformClick();
				Assert.EndsWith("has been removed from managed.", ni.BalloonTipText);
				Assert.Empty(Tray.Texts(wpm, "Managed"));
			}
			finally {
				Tray.Kill(first.Id, second.Id);
			}
		}

		[Fact]
		public void KillProcessEndsIt() {
			Process p = Tray.Run("xclock");
			try {
				WpmCore wpm = Tray.Start();

				Child(Manage(wpm, p), "Kill Process").PerformClick();
				Assert.Equal("The process " + Entry(p) + " killed.", Tray.Icon(wpm).BalloonTipText);
				Assert.True(p.WaitForExit(5000));
			}
			finally {
				Tray.Kill(p.Id);
			}
		}

		[Fact]
		public void StartNewInstanceStartsOneMoreOfTheProgram() {
			Process p = Tray.Run("xclock");
			// Taken after p runs, so Started reports only the instance that the menu starts.
			int[] before = Tray.Ids("xclock");
			try {
				WpmCore wpm = Tray.Start();

				Child(Manage(wpm, p), "Start New Instance").PerformClick();
				Assert.Single(Tray.Started("xclock", before));
			}
			finally {
				// The xclocks that are new since the snapshot, plus p, are killed even if an
				// assert failed.
				Tray.Kill(Tray.Ids("xclock").Except(before).Concat(new int[] { p.Id }).ToArray());
			}
		}

		[Fact]
		public void TheCheckStartsAndAdoptsAnExitedProcessOnlyWhileRestartIfExitsIsTicked() {
			Process p = Tray.Run("xclock");
			int[] before = Tray.Ids("xclock");
			try {
				WpmCore wpm = Tray.Start();
				MenuItem entry = Manage(wpm, p), restart = Child(entry, "Restart If Exits");

				restart.PerformClick();
				Assert.True(restart.Checked);
				Assert.True(((ManagedProcessMenuItem)entry).TargetProcess.AutoRestartFlag);
				p.Kill();
				p.WaitForExit();
				// Runs the check at once instead of waiting for the timer's interval.
				Tray.Tick(wpm);
				int[] restarted = Tray.Started("xclock", before);
				Assert.Single(restarted);
				// The entry adopts the restarted process as its target.
				Assert.Equal(restarted[0], ((ManagedProcessMenuItem)entry).TargetProcess.Target.Id);
				Tray.Kill(restarted);

				restart.PerformClick();
				Assert.False(restart.Checked);
				Tray.Tick(wpm);
				// Both earlier sets are excluded. Started waits up to two seconds, so an unwanted
				// start would still show.
				Assert.Empty(Tray.Started("xclock", before.Concat(restarted).ToArray()));
			}
			finally {
				Tray.Kill(Tray.Ids("xclock").Except(before).Concat(new int[] { p.Id }).ToArray());
			}
		}

		[Fact]
		public void PriorityClassSetsTheClassAndMovesTheTickOrReportsAnEndedProcess() {
			Process p = Tray.Run("xclock");
			try {
				WpmCore wpm = Tray.Start();
				MenuItem priority = Child(Manage(wpm, p), "Priority Class");
				Assert.True(Child(priority, "Normal").Checked);

				Child(priority, "Below Normal").PerformClick();
				Assert.Equal(ProcessPriorityClass.BelowNormal, Process.GetProcessById(p.Id).PriorityClass);
				Assert.True(Child(priority, "Below Normal").Checked);
				Assert.False(Child(priority, "Normal").Checked);

				p.Kill();
				p.WaitForExit();
				// p has exited, so setting a class fails and the balloon reports it.
				Child(priority, "High").PerformClick();
				Assert.StartsWith("Setting process " + Entry(p) + " priority class causes the error...", Tray.Icon(wpm).BalloonTipText);
			}
			finally {
				Tray.Kill(p.Id);
			}
		}

		[Fact]
		public void SelectShowsTheFiguresAndModulesListTheirFiles() {
			Process p = Tray.Run("xclock");
			try {
				WpmCore wpm = Tray.Start();
				MenuItem entry = Manage(wpm, p);

				// Select fills each figure entry with its value, so its text differs from the bare
				// name.
				entry.PerformSelect();
				foreach (string figure in new string[] { "Paged Memory Size", "Virtual Memory Size", "Peak Virtual Memory Size", "Total Processor Time", "User Processor Time" }) {
					Assert.DoesNotContain("error", Child(entry, figure).Text);
					Assert.NotEqual(figure, Child(entry, figure).Text);
				}
				// The exact match holds only while xclock's virtual size doesn't change between
				// the two reads.
				Assert.Contains("Virtual Memory Size: " + Process.GetProcessById(p.Id).VirtualMemorySize64 + " bytes", Child(entry, "Virtual Memory Size").Text);
				MenuItem module = Child(entry, "Modules").MenuItems.Cast<MenuItem>().First(m => m.Text == "Name: \"xclock\"");
				// Expects xclock installed at /usr/bin.
				Assert.Contains("File Name: \"/usr/bin/xclock\"", module.MenuItems.Cast<MenuItem>().Select(m => m.Text));
			}
			finally {
				Tray.Kill(p.Id);
			}
		}
	}
}
