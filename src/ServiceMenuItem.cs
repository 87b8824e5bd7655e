using System;
using System.Windows.Forms;
using System.ServiceProcess;

namespace WindowsProcessesManager
{
    /// <summary>
    /// A Menu item linked to a service context menu,
    /// adding the ability to add the linked service to the managed ones.
    /// </summary>
    public class ServiceMenuItem : WpmMenuItem, IServiceMenuItem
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
        /// The service this node is associated with.
        /// </summary>
        ServiceController scService;

        /// <summary>
        /// The service this node is associated with.
        /// </summary>
        public ServiceController ServiceController { get { return this.scService; } }

        /// <summary>
        /// Used to interact with the user.
        /// </summary>
        private WpmCore wpm;

        /// <summary>
        /// Constructor method of the menu item.
        /// </summary>
        /// <param name="sc">The service that the menu item is associated with.</param>
        public ServiceMenuItem(WpmCore wpmCore, ServiceController sc) : base(String.Format("Add \"{0}\" to managed", sc.DisplayName), null)
        {
            this.Initialize(wpmCore, sc, null);
        }

        /// <summary>
        /// Constructor method of the menu item.
        /// </summary>
        /// <param name="sc">The service that the menu item is associated with.</param>
        /// <param name="onAddToManaged">Handler for the "Add To Managed" action.</param>
        public ServiceMenuItem(WpmCore wpmCore, ServiceController sc, EventHandler onAddToManaged) : base(String.Format("Add \"{0}\" to managed", sc.DisplayName), null)
        {
            this.Initialize(wpmCore, sc, onAddToManaged);
        }

        private void Initialize(WpmCore wpmCore, ServiceController sc, EventHandler onAddToManaged)
        {
            // The icon shows the status at construction only and is not updated later. Running,
            // Stopped and Paused each get their own icon, and every pending state shares Service3.
            switch (sc.Status)
            {
                case ServiceControllerStatus.Running:
                    this.Icon = Wpm.Icons.Service0;
                    break;

                case ServiceControllerStatus.Stopped:
                    this.Icon = Wpm.Icons.Service1;
                    break;

                case ServiceControllerStatus.Paused:
                    this.Icon = Wpm.Icons.Service2;
                    break;

                default:
                    this.Icon = Wpm.Icons.Service3;
                    break;
            }

            this.scService = sc;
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
            // The handler receives the ServiceController as sender rather than this menu item;
            // with no subscriber, the click does nothing.
            if (this.onAddToManagedDelegate != null)
                this.onAddToManagedDelegate(this.scService, new EventArgs());
        }
    }
}
