using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;

namespace WindowsProcessesManager
{
    /// <summary>
    /// A Menu item linked to a process context menu,
    /// adding the ability to add the linked process to the managed ones.
    /// </summary>
    public class ProcessMenuItem : WpmMenuItem, IProcessMenuItem
    {
        /// <summary>
        /// Delegate to forward the "Add To Managed" action.
        /// </summary>
        private event EventHandler onAddToManagedDelegate;

        /// <summary>
        /// Delegate to forward the "Add To Managed" action.
        /// </summary>
        public event EventHandler AddToManaged { add { onAddToManagedDelegate += value; } remove { onAddToManagedDelegate -= value; } }

        /// <summary>
        /// The process this node is associated with.
        /// </summary>
        Process pProcess;

        /// <summary>
        /// The process this node is associated with.
        /// </summary>
        public Process Process { get { return this.pProcess; } }

        /// <summary>
        /// Used to interact with the user.
        /// </summary>
        private WpmCore wpm;

        /// <summary>
        /// Constructor method of the menu item.
        /// </summary>
        /// <param name="p">The process that the menu item is associated with.</param>
        public ProcessMenuItem(WpmCore wpmCore, Process p) : base(String.Format("Add [{0:D4}] \"{1}\" to managed", p.Id, p.ProcessName), null, Wpm.Icons.Connection)
        {
            this.Initialize(wpmCore, p, null);
        }

        /// <summary>
        /// Constructor method of the menu item.
        /// </summary>
        /// <param name="p">The process that the menu item is associated with.</param>
        /// <param name="onAddToManaged">Handler for the "Add To Managed" action.</param>
        public ProcessMenuItem(WpmCore wpmCore, Process p, EventHandler onAddToManaged) : base(String.Format("Add [{0:D4}] \"{1}\" to managed", p.Id, p.ProcessName), null, Wpm.Icons.Connection)
        {
            this.Initialize(wpmCore, p, onAddToManaged);
        }

        /// <summary>
        /// The icon is chosen by total processor time, in bands 3 seconds wide: for example 4.5 s
        /// gives Process1, and 12 s or more gives Process4. Reading this time can throw for
        /// processes the caller may not open.
        /// </summary>
        private void Initialize(WpmCore wpmCore, Process p, EventHandler onAddToManaged)
        {
            if (p.TotalProcessorTime.TotalSeconds < 3)
                this.Icon = Wpm.Icons.Process0;
            else
                if (p.TotalProcessorTime.TotalSeconds < 6)
                    this.Icon = Wpm.Icons.Process1;
                else
                    if (p.TotalProcessorTime.TotalSeconds < 9)
                        this.Icon = Wpm.Icons.Process2;
                    else
                        if (p.TotalProcessorTime.TotalSeconds < 12)
                            this.Icon = Wpm.Icons.Process3;
                        else
                            this.Icon = Wpm.Icons.Process4;


            this.pProcess = p;
            this.wpm = wpmCore;

            if (onAddToManaged != null)
                this.onAddToManagedDelegate += onAddToManaged;
        }

        /// <summary>
        /// Forwards "Add To Managed" action.
        /// </summary>
        /// <param name="e">An empty EventArgs.</param>
        protected override void OnClick(EventArgs e)
        {
            // The handler receives the Process as sender rather than this menu item, so
            // subscribers cast the sender to Process.
            if (this.onAddToManagedDelegate != null)
                this.onAddToManagedDelegate(this.pProcess, new EventArgs());
        }
    }
}
