/*
 * Owner-drawn menu item used for the menus here. It paints a white row with a grey icon column, an
 * optional 16x16 icon with a check icon laid over it when Checked, the text in Tahoma, and a
 * translucent highlight with a border when selected. Every constructor runs Initialize first,
 * which creates the font and brushes that drawing needs, and applies icons only afterwards. A
 * caption of "-" is rendered as a thin separator band instead of text.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Diagnostics;

namespace WindowsProcessesManager
{
	public class WpmMenuItem : System.Windows.Forms.MenuItem
	{
		private Font		fnt;
		private Icon		iImage;
		private Icon		iChecked;
		private SolidBrush	sbSelected;
		private SolidBrush	sbIconBackground;
		private SolidBrush	sbBackground;
		private SolidBrush	sbTextColor;
		private Pen			pBorder;
	
		public WpmMenuItem(String text, EventHandler onClick) : 
			base(text, onClick) {
			Initialize();
		}
		
		public WpmMenuItem(String text, EventHandler onClick, Icon icon) : 
			base(text, onClick) {
			Initialize();
			Icon = icon;
		}
		
		public WpmMenuItem(String text, EventHandler onClick, Icon icon, Icon checkMark) :
			base(text, onClick) {
			Initialize();
			Icon = icon;
			CheckedIcon = checkMark;
		}
		
		public WpmMenuItem(MenuMerge mergeType, int mergeOrder, Shortcut shortcut, String text, EventHandler onClick, EventHandler onPopup, EventHandler onSelect, MenuItem[] items) :
			base(mergeType, mergeOrder, shortcut, text, onClick, onPopup, onSelect, items) {
			Initialize();
		}

		public WpmMenuItem(MenuMerge mergeType, int mergeOrder, Shortcut shortcut, String text, Icon icon, EventHandler onClick, EventHandler onPopup, EventHandler onSelect, MenuItem[] items) :
			base(mergeType, mergeOrder, shortcut, text, onClick, onPopup, onSelect, items) {
			Initialize();
			Icon = icon;
		}
		
		/// <summary>
		/// The setter stores a 16x16 copy; null leaves the current image unchanged, and a value
		/// that cannot be converted clears it.
		/// </summary>
		public Icon Icon {
			get {
				return iImage;
			}
			set {
				try {
					if (value != null) {
						iImage = new Icon(value, 16, 16);
					}
				}
				catch {
					iImage = null;
				}
			}
		}
		
		public Icon CheckedIcon {
			get {
				return iChecked;
			}
			set {
				try {
					if (value != null) {
						iChecked = new Icon(value, 16, 16);
					}
				}
				catch {
					iChecked = null;
				}
			}
		}
		
		/// <summary>
		/// Hides MenuItem.DefaultItem so that the font is rebuilt, bold for the default item and
		/// regular otherwise, after the previous font is disposed.
		/// </summary>
		public new bool DefaultItem {
			get {
				return base.DefaultItem;
			}
			set {
				base.DefaultItem = value;
				if (fnt != null)
					fnt.Dispose();
				fnt = new Font("Tahoma", 8, value ?
					FontStyle.Bold : FontStyle.Regular);
			}
		}
		
		/// <summary>
		/// Hides Enabled to swap the text brush to black or grey; the old brush is disposed first,
		/// so it must already exist from Initialize.
		/// </summary>
		public new bool Enabled {
			get {
				return base.Enabled;
			}
			set {
				base.Enabled = value;
				sbTextColor.Dispose();
				if (value) {
					sbTextColor = new SolidBrush(Color.Black);
				}
				else {
					sbTextColor = new SolidBrush(Color.Gray);
				}
			}
		}
		
		// --- Weird overridables ----------------------------------------------

		private void Initialize() {
			// Setting DefaultItem here creates the initial font, which both measuring and drawing
			// require.
			DefaultItem = false;
			// Without owner drawing, the OnMeasureItem and OnDrawItem overrides would not be
			// called.
			OwnerDraw = true;
			// An alpha of 40 out of 255 keeps the selection overlay mostly transparent so the text
			// beneath stays readable.
			sbSelected = new SolidBrush(Color.FromArgb(40, 10, 10, 255));
			sbIconBackground = new SolidBrush(Color.FromArgb(40, 127, 127, 127));
			sbBackground = new SolidBrush(Color.White);
			sbTextColor = new SolidBrush(Color.Black);
			// A shared system pen, not owned by this item.
			pBorder = Pens.BlueViolet;
		}
		
		// Rendering
		protected override void OnDrawItem(DrawItemEventArgs e) {
			try {
				e.Graphics.FillRectangle(sbBackground, e.Bounds.X, e.Bounds.Y, e.Bounds.Width + 1, e.Bounds.Height + 1);
				// The left 20 pixels form the icon column, wide enough for the 16-pixel icon drawn
				// at offset 1.
				e.Graphics.FillRectangle(sbIconBackground, e.Bounds.X, e.Bounds.Y, 20, e.Bounds.Height + 1);
				if (Text == "-") {
					e.Graphics.FillRectangle(sbIconBackground, e.Bounds.X + 20, e.Bounds.Y + 2, e.Bounds.Width - 20, e.Bounds.Height - 2);
				}
				else {
					Rectangle	r = new Rectangle(e.Bounds.X + 1, e.Bounds.Y + 2, 16, 16);
					if (iImage != null) {
						e.Graphics.DrawIconUnstretched(iImage, r);
					}
					// The check icon is drawn in the same rectangle as the item icon, so it covers
					// that icon while the item is checked.
					if (Checked && iChecked != null) {
						e.Graphics.DrawIconUnstretched(iChecked, r);
					}
					// Text starts at 22 pixels, just right of the icon column.
					e.Graphics.DrawString(Text, fnt, sbTextColor, e.Bounds.X + 22, e.Bounds.Y + 2);
					if ((e.State & DrawItemState.Selected) != 0)
					{
						// The overlay is drawn after the text and icons so the highlight tints the
						// whole row.
						e.Graphics.FillRectangle(sbSelected, e.Bounds);
						e.Graphics.DrawRectangle(pBorder, e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
					}
				}
			}
			catch (Exception x) {
				// Drawing errors are traced rather than thrown, which can leave a partly drawn
				// row.
				Trace.WriteLine(x.ToString(), "WpmMenuItem (" + Text + "): Drawing ");
			}
		}
		
		protected override void OnMeasureItem(MeasureItemEventArgs e) {
			try {
				if (Text == "-") {
					// Separators are 4 pixels tall; their width is left to the menu.
					e.ItemHeight = 4;
				}
				else {
					e.ItemHeight = 18;
					// Adds 30 pixels to the measured text to cover the 22-pixel text offset plus a
					// right margin; for example, text 100 pixels wide gives a width of 130.
					e.ItemWidth = Convert.ToInt32(e.Graphics.MeasureString(Text, fnt).Width) + 30;
				}
			}
			catch (Exception x) {
				Trace.WriteLine(x.ToString(), "WpmMenuItem (" + Text + "): Measuring ");
			}
		}
	}
}
