/*
 * Shows a fixed message in an information box when clicked, using the item's title as caption.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace WindowsProcessesManager
{
    public class MessageMenuItem : WpmMenuItem
    {
        private String strTitle;
        private String strMessage;

        public MessageMenuItem(String title, String message, Icon typeIcon) : base(title, null, typeIcon)
        {
            this.strTitle = title;
            this.strMessage = message;
        }

        /// <summary>
        /// Does not call the base OnClick, so only this box appears.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            MessageBox.Show(strMessage, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
