using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the tray's display, the services table and the xclock processes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsProcessesManager.Tests {
	/// <summary>
	/// Joins WpmCore as Wpm.Main does and reaches, as the user would, its tray icon and menu.
	/// </summary>
	static class Tray {
		public static WpmCore Start() {
			WpmCore wpm = new WpmCore();
			wpm.Start();
			return wpm;
		}

		static object Field(object o, string name) {
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>The NotifyIcon behind the core's private tray icon.</summary>
		public static NotifyIcon Icon(WpmCore wpm) {
			return (NotifyIcon)Field(Field(wpm, "ni"), "niTarget");
		}

		/// <summary>The entry at the path of texts from the context menu; "*" takes the first entry.</summary>
		public static MenuItem Item(WpmCore wpm, params string[] path) {
			return (MenuItem)Walk(wpm, path);
		}

		static Menu Walk(WpmCore wpm, string[] path) {
			Menu menu = Icon(wpm).ContextMenu;
			foreach (string text in path)
				menu = menu.MenuItems.Cast<MenuItem>().First(m => text == "*" || m.Text == text);
			return menu;
		}

		/// <summary>The texts of the entries under the path.</summary>
		public static string[] Texts(WpmCore wpm, params string[] path) {
			return Walk(wpm, path).MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray();
		}

		/// <summary>The check timer's Tick, as the timer raises it.</summary>
		public static void Tick(WpmCore wpm) {
			typeof(System.Windows.Forms.Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(Field(wpm, "tChecker"), new object[] { EventArgs.Empty });
		}

		/// <summary>Runs show, closes the dialog it opens from a WinForms timer and gives its caption and text.</summary>
		public static string[] CloseDialog(Action show) {
			string[] dialog = null;
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 200 };
			t.Tick += (s, e) => {
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal)) {
					dialog = new string[] { f.Text, (string)Field(f, "msgbox_text") };
					t.Stop();
					f.Close();
					return;
				}
			};
			t.Start();
			show();
			t.Dispose();
			return dialog;
		}

		/// <summary>Starts a program and waits until it runs under its own name.</summary>
		public static Process Run(string file) {
			Process p = Process.Start(file);
			for (int i = 0; i < 100 && Process.GetProcessById(p.Id).ProcessName != file; i++)
				Thread.Sleep(50);
			return p;
		}

		public static int[] Ids(string name) {
			return Process.GetProcessesByName(name).Select(p => p.Id).ToArray();
		}

		/// <summary>The processes of that name that were not there before, waiting two seconds at most for one to run under its name.</summary>
		public static int[] Started(string name, int[] before) {
			int[] started = Ids(name).Except(before).ToArray();
			for (int i = 0; i < 20 && started.Length == 0; i++) {
				Thread.Sleep(100);
				started = Ids(name).Except(before).ToArray();
			}
			return started;
		}

		public static void Kill(params int[] ids) {
			foreach (int id in ids)
				try {
					Process.GetProcessById(id).Kill();
				}
				catch (Exception) {
				}
		}
	}
}
