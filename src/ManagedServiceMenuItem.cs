/*
 * Builds a submenu for one managed Windows service. It holds management actions, a
 * start-if-stopped toggle, read-only identity and capability entries, and lists of the services it
 * depends on and that depend on it. Initialize creates every child item, then calls
 * OnServiceAction with a null sender so the icon, status caption and enabled actions match the
 * service before the items are added. Clicking Start, Stop, Pause, Resume or Restart goes back
 * into OnServiceAction. That method drives the service through ServiceController, waits up to 60
 * seconds for the target state, reports the outcome through WpmCore and refreshes the display. The
 * toggle writes ManagedService.AutoRestartFlag, and the remove entry raises RemoveFromManaged for
 * the owner to handle.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Drawing;

namespace WindowsProcessesManager
{
    /// <summary>
    /// A Menu item linked to a managed service context menu, adding the ability to
    /// executing several service control manager routines like starting, stopping
    /// or pausing services.
    /// </summary>
    public class ManagedServiceMenuItem : WpmMenuItem, IManagedServiceMenuItem
    {
        /// <summary>
        /// Delegate to forward the "Remove From Managed" action.
        /// </summary>
        private event EventHandler onRemoveFromManagedDelegate;

        /// <summary>
        /// Delegate to forward the "Remove From Managed" action.
        /// </summary>
        public event EventHandler RemoveFromManaged { add { onRemoveFromManagedDelegate += value; } remove { onRemoveFromManagedDelegate -= value; } }

        /// <summary>
        /// The managed service this node is associated with.
        /// </summary>
        private ManagedService msManagedService;

        /// <summary>
        /// The managed service this node is associated with.
        /// </summary>
        public ManagedService TargetService { get { return msManagedService; } }

        /// <summary>
        /// The service this node is associated with.
        /// </summary>
        private ServiceController scService { get { return msManagedService.Target; } }

        /// <summary>
        /// Used to interact with the user.
        /// </summary>
        private WpmCore wpm;

        /// <summary>
        /// Service actions.
        /// </summary>
        private WpmMenuItem
            miRemoveFromManaged,
            miStartIfStopped,
            miStart,
            miStop,
            miPause,
            miResume,
            miRestart,
            miCanPauseAndContinue,
            miCanShutdown,
            miCanStop,
            miDisplayName,
            miServiceType,
            miStatus,
            miDependentServices,
            miServicesDependedOn;

        /// <summary>
        /// Constructor method of the menu item.
        /// </summary>
        /// <param name="sc">The service that the menu item is associated with.</param>
        public ManagedServiceMenuItem(WpmCore wpmCore, ManagedService sc) : base(sc.Target.DisplayName, null)
        {
            // Both constructors caption the item with the service's display name through the base
            // call and leave the rest to Initialize; passing no handler leaves RemoveFromManaged
            // without subscribers until one is added through the event.
            this.Initialize(wpmCore, sc, null);
        }

        /// <summary>
        /// Constructor method of the menu item.
        /// </summary>
        /// <param name="sc">The service that the menu item is associated with.</param>
        /// <param name="onRemoveFromManaged">Handler for the "Remove From Managed" action.</param>
        public ManagedServiceMenuItem(WpmCore wpmCore, ManagedService sc, EventHandler onRemoveFromManaged) : base(sc.Target.DisplayName, null)
        {
            this.Initialize(wpmCore, sc, onRemoveFromManaged);
        }

        /// <summary>
        /// Order matters here: msManagedService must be set first, because every scService read
        /// below goes through msManagedService.Target.
        /// </summary>
        private void Initialize(WpmCore wpmCore, ManagedService sc, EventHandler onRemoveFromManaged)
        {
            this.msManagedService = sc;
            this.wpm = wpmCore;

            // A null handler is skipped, and the event stays empty until a subscriber is added
            // through RemoveFromManaged.
            if (onRemoveFromManaged != null)
                this.onRemoveFromManagedDelegate += onRemoveFromManaged;

            this.miRemoveFromManaged = new WpmMenuItem("Remove From Managed", OnRemoveFromManagedClick, Wpm.Icons.ServiceRemove);

            // The check mark shows the current auto-restart setting; OnStartIfStoppedClick flips
            // it and writes it back to the managed service.
            this.miStartIfStopped = new WpmMenuItem("Start if Stopped", this.OnStartIfStoppedClick, null,  Wpm.Icons.Check);
            this.miStartIfStopped.Checked = sc.AutoRestartFlag;

            // Services can be started...
            this.miStart = new WpmMenuItem("Start", this.OnServiceAction, Wpm.Icons.ServiceStart);

            // Services can be stopped...
            this.miStop = new WpmMenuItem("Stop", this.OnServiceAction, Wpm.Icons.ServiceStop);

            // Services can be paused...
            this.miPause = new WpmMenuItem("Pause", this.OnServiceAction, Wpm.Icons.ServicePause);

            // Services can be resumed...
            this.miResume = new WpmMenuItem("Resume", this.OnServiceAction, Wpm.Icons.ServiceResume);

            // Services can be restarted...
            this.miRestart = new WpmMenuItem("Restart", this.OnServiceAction, Wpm.Icons.ServiceRestart);

            // Some service informations...
            this.miCanPauseAndContinue = new WpmMenuItem(String.Format("Can Pause And Continue: {0}", this.scService.CanPauseAndContinue ? "Yes" : "No"), null, Wpm.Icons.ServiceCanPauseAndContinue);
            // These captions are read once here; of the info entries only miStatus is rewritten
            // later, by OnServiceAction, so capability, name and type texts keep their
            // construction-time values.
            this.miCanShutdown = new WpmMenuItem(String.Format("Can Shutdown: {0}", this.scService.CanShutdown ? "Yes" : "No"), null, Wpm.Icons.ServiceCanShutdown);
            this.miCanStop = new WpmMenuItem(String.Format("Can Stop: {0}", this.scService.CanStop ? "Yes" : "No"), null, Wpm.Icons.ServiceCanStop);
            this.miDisplayName = new WpmMenuItem(String.Format("Display Name: \"{0}\"", this.scService.DisplayName), null, Wpm.Icons.ServiceDisplayName);
            this.miServiceType = new WpmMenuItem(String.Format("Service Type: \"{0}\"", this.scService.ServiceType), null, Wpm.Icons.ServiceType);
            this.miStatus = new WpmMenuItem(String.Format("Status: \"{0}\"", this.scService.Status), null, Wpm.Icons.ServiceStatus);

            // Each dependency becomes a child item labeled by its service name with no click
            // handler; an empty collection leaves the parent item with no children.
            this.miServicesDependedOn = new WpmMenuItem("Services Depended On", null, Wpm.Icons.ServiceServicesDependedOn);
            foreach (ServiceController service in this.scService.ServicesDependedOn)
                this.miServicesDependedOn.MenuItems.Add(new WpmMenuItem(service.ServiceName, null, Wpm.Icons.ServiceDepend));

            this.miDependentServices = new WpmMenuItem("Dependent Services", null, Wpm.Icons.ServiceDependentServices);
            // Same pattern in the other direction: services that depend on this one, listed by
            // service name.
            foreach (ServiceController service in this.scService.DependentServices)
                this.miDependentServices.MenuItems.Add(new WpmMenuItem(service.ServiceName, null, Wpm.Icons.ServiceDepend));

            // With a null sender, OnServiceAction skips the action switch and only refreshes the
            // status caption, icon and enabled actions; it must run after miStatus and the action
            // items exist, since it writes to them.
            this.OnServiceAction(null, null);

            // WinForms draws items whose text is "-" as separators, splitting the menu into
            // management, identity and status, capabilities, actions and dependencies.
            this.MenuItems.AddRange(
                new MenuItem[] {
                    this.miRemoveFromManaged,
                    this.miStartIfStopped,
                    new WpmMenuItem("-", null),
                    this.miDisplayName,
                    this.miServiceType,
                    this.miStatus,
                    new WpmMenuItem("-", null),
                    this.miCanPauseAndContinue,
                    this.miCanShutdown,
                    this.miCanStop,
                    new WpmMenuItem("-", null),
                    this.miStart,
                    this.miStop,
                    this.miPause,
                    this.miResume,
                    this.miRestart,
                    new WpmMenuItem("-", null),
                    this.miServicesDependedOn,
                    this.miDependentServices
                }
            );
        }

        /// <summary>
        /// Handles the service management action services.
        /// </summary>
        /// <param name="sender">The action MenuItem</param>
        /// <param name="e">An empty EventArgs.</param>
        private void OnServiceAction(object sender, EventArgs e)
        {
            try
            {
                // A null sender marks the initial-state call from Initialize; action items pass
                // themselves as sender.
                if (sender != null)
                {
                    // The case labels must match the captions given in Initialize exactly; a
                    // caption that matches no case runs no action but still gets the refresh
                    // below.
                    switch ((sender as MenuItem).Text)
                    {
                        case "Start":
                            // SetIconMode shows progress while the action runs; the finally block
                            // restores normal mode whichever branch is taken.
                            this.wpm.SetIconMode(Wpm.Icons.ServiceStart, String.Format("Starting service {0}...", this.scService.ServiceName));
                            this.scService.Start();
                            // WaitForStatus polls and refreshes the controller, blocking the
                            // clicking thread for up to 60 seconds, so the Status read next is the
                            // state at the end of the wait.
                            this.scService.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                            if (this.scService.Status == ServiceControllerStatus.Running)
                                this.wpm.ShowMessage(Wpm.ApplicationName + ": Service Started", String.Format("The service \"{0}\" is started.", this.scService.ServiceName));
                            else
                                this.wpm.ShowError(Wpm.ApplicationName + " Error", "The desired timeout (60 seconds) for starting service has been reached, but service is still pending. Starting the service failed.");
                            break;

                        case "Stop":
                            this.wpm.SetIconMode(Wpm.Icons.ServiceStop, String.Format("Stopping service {0}...", this.scService.ServiceName));
                            this.scService.Stop();
                            this.scService.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
                            if (this.scService.Status == ServiceControllerStatus.Stopped)
                                this.wpm.ShowMessage(Wpm.ApplicationName + ": Service Stopped", String.Format("The service \"{0}\" is stopped.", this.scService.ServiceName));
                            else
                                this.wpm.ShowError(Wpm.ApplicationName + " Error", "The desired timeout (60 seconds) for stopping service has been reached, but service is still pending. Stopping the service failed.");
                            break;

                        case "Pause":
                            this.wpm.SetIconMode(Wpm.Icons.ServicePause, String.Format("Pausing service {0}...", this.scService.ServiceName));
                            this.scService.Pause();
                            this.scService.WaitForStatus(ServiceControllerStatus.Paused, TimeSpan.FromSeconds(60));
                            if (this.scService.Status == ServiceControllerStatus.Paused)
                                this.wpm.ShowMessage(Wpm.ApplicationName + ": Service Paused", String.Format("The service \"{0}\" is paused.", this.scService.ServiceName));
                            else
                                this.wpm.ShowError(Wpm.ApplicationName + " Error", "The desired timeout (60 seconds) for pausing service has been reached, but service is still pending. Pausing the service failed.");
                            break;

                        case "Resume":
                            this.wpm.SetIconMode(Wpm.Icons.ServiceResume, String.Format("Resuming service {0}...", this.scService.ServiceName));
                            this.scService.Continue();
                            this.scService.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                            if (this.scService.Status == ServiceControllerStatus.Running)
                                this.wpm.ShowMessage(Wpm.ApplicationName + ": Service Resumed", String.Format("The service \"{0}\" is resumed.", this.scService.ServiceName));
                            else
                                this.wpm.ShowError(Wpm.ApplicationName + " Error", "The desired timeout (60 seconds) for resuming the service has been reached, but service is still pending. Resuming the service failed.");
                            break;

                        case "Restart":
                            this.wpm.SetIconMode(Wpm.Icons.ServiceRestart, String.Format("Restarting service {0}...", this.scService.ServiceName));
                            // Restart is a stop followed by a start. The start step runs only if
                            // the stop reached Stopped within its 60 seconds, so a restart can
                            // block for up to 120 seconds in total.
                            this.scService.Stop();
                            this.wpm.SetIconMode(Wpm.Icons.ServiceStop, String.Format("Waiting for service {0} to stop...", this.scService.ServiceName));
                            this.scService.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
                            if (this.scService.Status != ServiceControllerStatus.Stopped)
                                this.wpm.ShowError(Wpm.ApplicationName + " Error", "The desired timeout (60 seconds) for stopping service has been reached, but service is still pending. Restarting the service failed.");
                            else
                            {
                                this.wpm.SetIconMode(Wpm.Icons.ServiceStart, String.Format("Starting the service {0}...", this.scService.ServiceName));
                                this.scService.Start();
                                this.scService.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                                if (this.scService.Status == ServiceControllerStatus.Running)
                                    this.wpm.ShowMessage(Wpm.ApplicationName + ": Service Restarted", String.Format("The service \"{0}\" is restarted.", this.scService.ServiceName));
                                else
                                    this.wpm.ShowError(Wpm.ApplicationName + " Error", "The desired timeout (60 seconds) for starting service has been reached, but service is still pending. Restarting the service failed.");
                            }
                            
                            break;
                    }

                }
                
                // Update all info...
                this.scService.Refresh();
                // Status here is the value fetched by the Refresh just above; the initial call
                // from Initialize relies on it as well.
                this.miStatus.Text = String.Format("Status: \"{0}\"", this.scService.Status);

                // The enabled actions follow the settled state. For example, Running enables
                // Pause, Stop and Restart and disables Start and Resume, while Paused enables
                // Resume, Stop and Restart.
                switch (this.scService.Status)
                {
                    case ServiceControllerStatus.Running:
                        this.Icon = Wpm.Icons.ServiceM0;
                        this.miPause.Enabled = true;
                        this.miResume.Enabled = false;
                        this.miStart.Enabled = false;
                        this.miStop.Enabled = true;
                        this.miRestart.Enabled = true;
                        break;

                    case ServiceControllerStatus.Stopped:
                        this.Icon = Wpm.Icons.ServiceM1;
                        this.miPause.Enabled = false;
                        this.miResume.Enabled = false;
                        this.miStart.Enabled = true;
                        this.miStop.Enabled = false;
                        this.miRestart.Enabled = false;
                        break;

                    case ServiceControllerStatus.Paused:
                        this.Icon = Wpm.Icons.ServiceM2;
                        this.miPause.Enabled = false;
                        this.miResume.Enabled = true;
                        this.miStart.Enabled = false;
                        this.miStop.Enabled = true;
                        this.miRestart.Enabled = true;
                        break;

                    // Any pending state (start, stop, pause or continue pending) lands here. Every
                    // action stays disabled until OnServiceAction runs again and sees a settled
                    // state.
                    default:
                        this.Icon = Wpm.Icons.ServiceM3;
                        this.miPause.Enabled = false;
                        this.miResume.Enabled = false;
                        this.miStart.Enabled = false;
                        this.miStop.Enabled = false;
                        this.miRestart.Enabled = false;
                        break;
                }
            }
            catch (Exception exp)
            {
                // Exceptions from any action or from reading the status end here; the message
                // names the service and passes the exception to WpmCore for display.
                this.wpm.ShowError(Wpm.ApplicationName + " Error", "Interacting with service " + this.scService.ServiceName + " causes the error...", exp);
            }
            finally
            {
                // Runs after exceptions and also on the initial null-sender call, so a progress
                // icon set above does not outlast the method.
                this.wpm.SetNormalIconMode();
            }
        }

        /// <summary>
        /// The sender is the miStartIfStopped item wired in Initialize, whose check mark holds the
        /// setting being toggled.
        /// </summary>
        private void OnStartIfStoppedClick(object sender, EventArgs e)
        {
            try
            {
                this.wpm.SetIconMode(Wpm.Icons.Add, "Changing autorestarting mode...");

                WpmMenuItem mi = (sender as WpmMenuItem);
                // The check mark is flipped first and the new value is then stored, so the menu
                // and AutoRestartFlag hold the same value after a successful click.
                mi.Checked = !mi.Checked;

                this.msManagedService.AutoRestartFlag = mi.Checked;

                this.wpm.ShowMessage(Wpm.ApplicationName + " Action Notification", "Restarting for service " + this.scService.ServiceName + " changed.");
            }
            catch (Exception exp)
            {
                this.wpm.ShowError(Wpm.ApplicationName + " Error", "Restarting for service " + this.scService.ServiceName + " causes the error...", exp);
            }
            finally
            {
                this.wpm.SetNormalIconMode();
            }
        }

        /// <summary>
        /// Subscribers receive this menu item as sender, and can reach the service through
        /// TargetService.
        /// </summary>
        private void OnRemoveFromManagedClick(object sender, EventArgs e)
        {
            if (this.onRemoveFromManagedDelegate != null)
                this.onRemoveFromManagedDelegate(this, new EventArgs());
        }
    }
}
