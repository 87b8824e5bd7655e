// Stand-in for JCMLib.NotifyIconEx, an outside tray icon library that no package registry serves.
// It holds only the members that WpmCore calls and hands them on to System.Windows.Forms.NotifyIcon.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JCMLib {
	public class NotifyIconEx {
		public enum NotifyInfoFlags {
			Info = 1,
			Warning = 2,
			Error = 3
		}

		private NotifyIcon niTarget;

		public NotifyIconEx(Icon icon) {
			niTarget = new NotifyIcon();
			niTarget.Icon = icon;
			// Under Mono the NotifyIcon's finalizer removes the icon through its window's thread,
			// which no longer runs when the process ends, so the end would hang; the icon's window
			// goes with the process.
			GC.SuppressFinalize(niTarget);
		}

		public Icon Icon {
			get { return niTarget.Icon; }
			set { niTarget.Icon = value; }
		}

		/// <summary>
		/// The tray's tooltip holds at most 63 characters, so a longer text is cut to that.
		/// </summary>
		public string Text {
			get { return niTarget.Text; }
			set { niTarget.Text = value.Length > 63 ? value.Substring(0, 63) : value; }
		}

		public bool Visible {
			get { return niTarget.Visible; }
			set { niTarget.Visible = value; }
		}

		public ContextMenu ContextMenu {
			get { return niTarget.ContextMenu; }
			set { niTarget.ContextMenu = value; }
		}

		public event EventHandler DoubleClick {
			add { niTarget.DoubleClick += value; }
			remove { niTarget.DoubleClick -= value; }
		}

		/// <summary>
		/// The flags have the values of ToolTipIcon's Info, Warning and Error.
		/// </summary>
		public void ShowBalloon(string title, string text, NotifyInfoFlags type, int timeout) {
			niTarget.BalloonTipTitle = title;
			niTarget.BalloonTipText = text;
			niTarget.BalloonTipIcon = (ToolTipIcon)type;
			niTarget.ShowBalloonTip(timeout);
		}
	}
}
