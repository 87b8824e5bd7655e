/*
 * Each test starts a fresh WpmCore, clicks its tray menu entries through the Tray helpers and
 * checks the icon's tooltip, balloon or dialog text. Reflection raises a double-click and an owner
 * drawing, which WinForms has no public call for.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace WindowsProcessesManager.Tests {
	public class CoreTests {
		[Fact]
		public void StartBuildsTheMenuFromProcessesAndServices() {
			// Started before the core so that its first menu build lists it. {0:D4} pads the id to
			// four digits, so id 42 gives [0042] and 12345 stays [12345].
			Process p = Tray.Run("xclock");
			try {
				WpmCore wpm = Tray.Start();
				NotifyIcon ni = Tray.Icon(wpm);

				Assert.Equal(new string[] { "About", "-", "Refresh", "-", "Intensivity", "Managed", "-", "Processes", "Services", "-", "Exit" },
					Tray.Texts(wpm));
				Assert.Contains(string.Format("Add [{0:D4}] \"xclock\" to managed", p.Id), Tray.Texts(wpm, "Processes"));
				// These follow the order of the lines in services.txt, since GetServices keeps the
				// table's order.
				Assert.Equal(new string[] {
					"Add \"Remote Procedure Call\" to managed", "Add \"Event Log\" to managed", "Add \"Print Spooler\" to managed",
					"Add \"Fax\" to managed", "Add \"Server\" to managed", "Add \"Management Instrumentation\" to managed" },
					Tray.Texts(wpm, "Services"));
				Assert.Equal("Windows Processes Manager: 0 processes managed", ni.Text);
				Assert.True(Tray.Item(wpm, "Intensivity", "High").Checked);
				Assert.Equal("Windows Processes Manager Started.", ni.BalloonTipText);
			}
			finally {
				// Killed in finally so that a failed assert leaves no xclock behind for the next
				// test.
				p.Kill();
			}
		}

		[Fact]
		public void AboutShowsTheManagedCountAndUptimeFromTheMenuAndADoubleClick() {
			WpmCore wpm = Tray.Start();
			NotifyIcon ni = Tray.Icon(wpm);

			Tray.Item(wpm, "About").PerformClick();
			Assert.Equal("About Windows Processes Manager", ni.BalloonTipTitle);
			Assert.Contains("Processes managed: 0" + Environment.NewLine + "Uptime: 0 days 0 hours 0 minutes", ni.BalloonTipText);

			ni.BalloonTipTitle = "";
			// NotifyIcon has no public way to raise DoubleClick, so its non-public OnDoubleClick
			// is invoked.
			typeof(NotifyIcon).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ni, new object[] { EventArgs.Empty });
			Assert.Equal("About Windows Processes Manager", ni.BalloonTipTitle);
		}

		[Fact]
		public void RefreshListsAProcessStartedAfterTheFirstBuild() {
			WpmCore wpm = Tray.Start();
			Process p = Tray.Run("xclock");
			try {
				string entry = string.Format("Add [{0:D4}] \"xclock\" to managed", p.Id);
				Assert.DoesNotContain(entry, Tray.Texts(wpm, "Processes"));

				Tray.Item(wpm, "Refresh").PerformClick();
				Assert.Contains(entry, Tray.Texts(wpm, "Processes"));
			}
			finally {
				p.Kill();
			}
		}

		[Fact]
		public void IntensivityTicksTheChosenEntryAlsoAfterARebuild() {
			WpmCore wpm = Tray.Start();

			Tray.Item(wpm, "Intensivity", "Very Low").PerformClick();
			Assert.EndsWith("\"Very Low\" - checks once per hour.", Tray.Icon(wpm).BalloonTipText);

			// Refresh rebuilds the menu, and the tick must follow the chosen level into the new
			// entries.
			Tray.Item(wpm, "Refresh").PerformClick();
			Assert.True(Tray.Item(wpm, "Intensivity", "Very Low").Checked);
			Assert.False(Tray.Item(wpm, "Intensivity", "High").Checked);
		}

		[Fact]
		public void ExitEndsTheMessageLoop() {
			WpmCore wpm = Tray.Start();
			bool timedOut = false;
			// exit clicks Exit 100 ms into the loop. guard ends the loop after 10 s and marks a
			// timeout, so a hanging Exit fails instead of blocking the run.
			Timer exit = new Timer { Interval = 100 }, guard = new Timer { Interval = 10000 };
			exit.Tick += (s, e) => {
				exit.Stop();
				Tray.Item(wpm, "Exit").PerformClick();
			};
			guard.Tick += (s, e) => {
				timedOut = true;
				Application.ExitThread();
			};
			exit.Start();
			guard.Start();
			Application.Run();
			// Disposed so that it can't tick during a later test's message loop and end it.
			guard.Dispose();
			Assert.False(timedOut);
		}

		[Fact]
		public void MessageMenuItemShowsItsMessageUnderItsTitle() {
			MessageMenuItem item = new MessageMenuItem("Note", "Something to say.", Wpm.Icons.Information);

			Assert.Equal(new string[] { "Note", "Something to say." }, Tray.CloseDialog(item.PerformClick));
		}

		[Fact]
		public void HandleExceptionShowsTheWholeInnerExceptionChainOutermostFirst() {
			Exception x = new Exception("outer", new Exception("middle", new Exception("inner")));

			string[] dialog = Tray.CloseDialog(() => Wpm.HandleException("Fatal.", x));
			Assert.Equal("Windows Processes Manager Error", dialog[0]);
			Assert.Equal(string.Join(Environment.NewLine, "Fatal.", "Error message:", "outer", "middle", "inner"), dialog[1]);
		}

		[Fact]
		public void MenuEntriesDrawTheirCheckMarkAndGreyTextWhenDisabled() {
			WpmMenuItem item = new WpmMenuItem("Restart If Exits", null, null, Wpm.Icons.Check);
			// This is the icon's centre pixel; in the drawn 20-pixel row the test expects it two
			// pixels lower, at (8, 10).
			Color icon = Wpm.Icons.Check.ToBitmap().GetPixel(8, 8);

			Assert.NotEqual(icon, Draw(item).GetPixel(8, 10));
			item.Checked = true;
			Assert.Equal(icon, Draw(item).GetPixel(8, 10));
			// Black text gives a red channel below 64, while disabled text is drawn grey, above
			// 100.
			Assert.True(Darkest(Draw(item)) < 64);
			item.Enabled = false;
			Assert.True(Darkest(Draw(item)) > 100);
		}

		/// <summary>
		/// Invokes the non-public OnDrawItem into a 150 by 20 bitmap, for index 0 in no special
		/// state.
		/// </summary>
		static Bitmap Draw(MenuItem item) {
			Bitmap b = new Bitmap(150, 20);
			using (Graphics g = Graphics.FromImage(b))
				typeof(MenuItem).GetMethod("OnDrawItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item,
					new object[] { new DrawItemEventArgs(g, SystemFonts.MenuFont, new Rectangle(0, 0, 150, 20), 0, DrawItemState.None) });
			return b;
		}

		/// <summary>The darkest brightness in the text, right of the icon band.</summary>
		static int Darkest(Bitmap b) {
			// Starts at 255, so a blank area gives 255. Only the red channel is read, which for
			// black or grey text is its brightness, and columns left of x = 22 hold the icon.
			int darkest = 255;
			for (int x = 22; x < b.Width; x++)
				for (int y = 0; y < b.Height; y++)
					darkest = Math.Min(darkest, b.GetPixel(x, y).R);
			return darkest;
		}
	}
}
