using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace WindowsProcessesManager {
    /// <summary>
    /// Shared static state for the whole program. All fields are filled once, by the static
    /// constructor, which the runtime runs before Main because Main is a member of this class.
    /// Nothing here is per instance. The only methods are the error dialog helper, the icon loader
    /// and the entry point.
    /// </summary>
    public class Wpm {
        /// <summary>
        /// Holds the AssemblyTitleAttribute value. It stays null if the assembly has no such
        /// attribute. It is read through ApplicationName, both for the error dialog caption and as
        /// the trace category when icon loading fails.
        /// </summary>
        private static string strAssemblyTitle;
        private static string strAssemblyCopyRight;
        // Icons
        // Wpm Forms icons

        private static Icon iWpmAbout;
        /// <summary>
        /// The icon fields are filled only by InitializeIcons. If loading fails partway, every
        /// field from the failing resource onward in that method's order keeps its default null.
        /// The order there is not quite the order declared here.
        /// </summary>
        private static Icon iWpmAdd;
        private static Icon iWpmCheck;
        private static Icon iWpmConnection;

        private static Icon iWpmExit;
        private static Icon iWpmInformation;
        private static Icon iWpmIntensivity;
        private static Icon iWpmIntensivity1;
        private static Icon iWpmIntensivity2;
        private static Icon iWpmIntensivity3;
        private static Icon iWpmIntensivity4;
        private static Icon iWpmIntensivity5;
        private static Icon iWpmNew;
        private static Icon iWpmOk;
        private static Icon iWpmRefresh;
        private static Icon iWpmReload;
        private static Icon iWpmReplace;
        private static Icon iWpmTime;
        private static Icon iWpmView;

        // Process icons

        private static Icon iProcess0;
        private static Icon iProcess1;
        private static Icon iProcess2;
        private static Icon iProcess3;
        private static Icon iProcess4;

        /// <summary>
        /// The numbered sets in each group are loaded and exposed one to one, from resources of
        /// matching names. Nothing in this class picks one of them from a number, so any mapping
        /// from a value to an icon lies with the caller.
        /// </summary>
        private static Icon iProcessM0;
        private static Icon iProcessM1;
        private static Icon iProcessM2;
        private static Icon iProcessM3;
        private static Icon iProcessM4;

        private static Icon iProcessAdd;
        private static Icon iProcessKill;
        /// <summary>
        /// These fields follow the same naming as their resources. For example,
        /// iProcessNonpagedSystemMemory is loaded from the resource that ends in
        /// "ProcessNonpagedSystemMemory.ico".
        /// </summary>
        private static Icon iProcessNonpagedSystemMemory;

        private static Icon iProcessPagedMemory;
        private static Icon iProcessPagedMemoryPeak;
        private static Icon iProcessPagedSystemMemory;
        private static Icon iProcessPriority;
        private static Icon iProcessPriority1;
        private static Icon iProcessPriority2;
        private static Icon iProcessPriority3;
        private static Icon iProcessPriority4;
        private static Icon iProcessPriority5;
        private static Icon iProcessPriority6;
        private static Icon iProcessRemove;
        private static Icon iProcessTotalTime;
        private static Icon iProcessUserTime;
        private static Icon iProcessVirtualMemory;
        private static Icon iProcessVirtualMemoryPeak;
        private static Icon iProcessWindow;

        // Service icons

        private static Icon iService0;
        /// <summary>
        /// The service icons follow the same pattern as the process icons: a numbered set, an
        /// M-suffixed numbered set, then per-feature icons. Here each numbered set has four
        /// entries, against five on the process side.
        /// </summary>
        private static Icon iService1;
        private static Icon iService2;
        private static Icon iService3;

        private static Icon iServiceM0;
        private static Icon iServiceM1;
        private static Icon iServiceM2;
        private static Icon iServiceM3;

        private static Icon iServiceAdd;
        private static Icon iServiceCanPauseAndContinue;
        private static Icon iServiceCanShutdown;
        private static Icon iServiceCanStop;
        private static Icon iServiceDepend;
        private static Icon iServiceDependentServices;
        private static Icon iServiceDisplayName;
        private static Icon iServicePause;
        private static Icon iServiceRemove;
        private static Icon iServiceResume;
        private static Icon iServiceRestart;
        private static Icon iServiceServicesDependedOn;
        private static Icon iServiceStart;
        private static Icon iServiceStatus;
        private static Icon iServiceStop;
        private static Icon iServiceType;

        /// <summary>
        /// Returns the cached assembly title without reading the attributes again. It can be null,
        /// and HandleException concatenates it into a caption. In that case the null concatenates
        /// as empty, so the caption reads " Error" with a leading space.
        /// </summary>
        public static string ApplicationName {
            get
            {
                return strAssemblyTitle;
            }
        }

        public static string Copyright {
            get
            {
                return strAssemblyCopyRight;
            }
        }

        /// <summary>
        /// Read-only access to the icons loaded by Wpm's static constructor. Each property returns
        /// the shared field itself, so every caller gets the same Icon object. Disposing one
        /// through any caller affects every other user of that property. A property returns null if
        /// InitializeIcons stopped before reaching its field. The class declares no instance state,
        /// so it serves only as a namespace for these getters.
        /// </summary>
        public class Icons {
            /// <summary>
            /// Reading any of these properties touches a private static field of Wpm. That
            /// guarantees the outer static constructor, and so the icon loading, has already run.
            /// </summary>
            public static Icon About {
                get
                {
                    return Wpm.iWpmAbout;
                }
            }

            public static Icon Add {
                get
                {
                    return Wpm.iWpmAdd;
                }
            }

            public static Icon Check {
                get
                {
                    return Wpm.iWpmCheck;
                }
            }

            public static Icon Connection {
                get
                {
                    return Wpm.iWpmConnection;
                }
            }

            public static Icon Exit {
                get
                {
                    return Wpm.iWpmExit;
                }
            }

            public static Icon Information {
                get
                {
                    return Wpm.iWpmInformation;
                }
            }

            /// <summary>
            /// The unsuffixed Intensivity icon and its five numbered variants are six separate
            /// resources. Nothing here relates the number to any setting; callers choose among
            /// them.
            /// </summary>
            public static Icon Intensivity {
                get
                {
                    return Wpm.iWpmIntensivity;
                }
            }

            public static Icon Intensivity1 {
                get
                {
                    return Wpm.iWpmIntensivity1;
                }
            }

            public static Icon Intensivity2 {
                get
                {
                    return Wpm.iWpmIntensivity2;
                }
            }

            public static Icon Intensivity3 {
                get
                {
                    return Wpm.iWpmIntensivity3;
                }
            }

            public static Icon Intensivity4 {
                get
                {
                    return Wpm.iWpmIntensivity4;
                }
            }

            public static Icon Intensivity5 {
                get
                {
                    return Wpm.iWpmIntensivity5;
                }
            }

            public static Icon New {
                get
                {
                    return Wpm.iWpmNew;
                }
            }

            public static Icon Ok {
                get
                {
                    return Wpm.iWpmOk;
                }
            }

            public static Icon Refresh {
                get
                {
                    return Wpm.iWpmRefresh;
                }
            }

            public static Icon Reload {
                get
                {
                    return Wpm.iWpmReload;
                }
            }

            public static Icon Replace {
                get
                {
                    return Wpm.iWpmReplace;
                }
            }

            public static Icon Time {
                get
                {
                    return Wpm.iWpmTime;
                }
            }

            public static Icon View {
                get
                {
                    return Wpm.iWpmView;
                }
            }

            /// <summary>
            /// The numbered process icons run from 0 to 4, five in all. Each one returns whatever
            /// InitializeIcons stored for the resource of the same name.
            /// </summary>
            public static Icon Process0 {
                get
                {
                    return Wpm.iProcess0;
                }
            }

            public static Icon Process1 {
                get
                {
                    return Wpm.iProcess1;
                }
            }

            public static Icon Process2 {
                get
                {
                    return Wpm.iProcess2;
                }
            }

            public static Icon Process3 {
                get
                {
                    return Wpm.iProcess3;
                }
            }

            public static Icon Process4 {
                get
                {
                    return Wpm.iProcess4;
                }
            }

            /// <summary>
            /// The M-suffixed process icons mirror the unsuffixed 0 to 4 set, but come from their
            /// own resources.
            /// </summary>
            public static Icon ProcessM0 {
                get
                {
                    return Wpm.iProcessM0;
                }
            }

            public static Icon ProcessM1 {
                get
                {
                    return Wpm.iProcessM1;
                }
            }

            public static Icon ProcessM2 {
                get
                {
                    return Wpm.iProcessM2;
                }
            }

            public static Icon ProcessM3 {
                get
                {
                    return Wpm.iProcessM3;
                }
            }

            public static Icon ProcessM4 {
                get
                {
                    return Wpm.iProcessM4;
                }
            }

            public static Icon ProcessAdd {
                get
                {
                    return Wpm.iProcessAdd;
                }
            }

            public static Icon ProcessKill {
                get
                {
                    return Wpm.iProcessKill;
                }
            }

            public static Icon ProcessNonpagedSystemMemory {
                get
                {
                    return Wpm.iProcessNonpagedSystemMemory;
                }
            }

            public static Icon ProcessPagedMemory {
                get
                {
                    return Wpm.iProcessPagedMemory;
                }
            }

            public static Icon ProcessPagedMemoryPeak {
                get
                {
                    return Wpm.iProcessPagedMemoryPeak;
                }
            }

            public static Icon ProcessPagedSystemMemory {
                get
                {
                    return Wpm.iProcessPagedSystemMemory;
                }
            }

            /// <summary>
            /// ProcessPriority has an unsuffixed icon plus six numbered ones, 1 to 6. That makes
            /// seven properties, each backed by its own resource.
            /// </summary>
            public static Icon ProcessPriority {
                get
                {
                    return Wpm.iProcessPriority;
                }
            }

            public static Icon ProcessPriority1 {
                get
                {
                    return Wpm.iProcessPriority1;
                }
            }

            public static Icon ProcessPriority2 {
                get
                {
                    return Wpm.iProcessPriority2;
                }
            }

            public static Icon ProcessPriority3 {
                get
                {
                    return Wpm.iProcessPriority3;
                }
            }

            public static Icon ProcessPriority4 {
                get
                {
                    return Wpm.iProcessPriority4;
                }
            }

            public static Icon ProcessPriority5 {
                get
                {
                    return Wpm.iProcessPriority5;
                }
            }

            public static Icon ProcessPriority6 {
                get
                {
                    return Wpm.iProcessPriority6;
                }
            }

            public static Icon ProcessRemove {
                get
                {
                    return Wpm.iProcessRemove;
                }
            }

            public static Icon ProcessTotalTime {
                get
                {
                    return Wpm.iProcessTotalTime;
                }
            }

            public static Icon ProcessUserTime {
                get
                {
                    return Wpm.iProcessUserTime;
                }
            }

            public static Icon ProcessVirtualMemory {
                get
                {
                    return Wpm.iProcessVirtualMemory;
                }
            }

            public static Icon ProcessVirtualMemoryPeak {
                get
                {
                    return Wpm.iProcessVirtualMemoryPeak;
                }
            }

            public static Icon ProcessWindow {
                get
                {
                    return Wpm.iProcessWindow;
                }
            }

            /// <summary>
            /// The numbered service icons run from 0 to 3, four in all, unlike the five on the
            /// process side.
            /// </summary>
            public static Icon Service0 {
                get
                {
                    return Wpm.iService0;
                }
            }

            public static Icon Service1 {
                get
                {
                    return Wpm.iService1;
                }
            }

            public static Icon Service2 {
                get
                {
                    return Wpm.iService2;
                }
            }

            public static Icon Service3 {
                get
                {
                    return Wpm.iService3;
                }
            }

            public static Icon ServiceM0 {
                get
                {
                    return Wpm.iServiceM0;
                }
            }

            public static Icon ServiceM1 {
                get
                {
                    return Wpm.iServiceM1;
                }
            }

            public static Icon ServiceM2 {
                get
                {
                    return Wpm.iServiceM2;
                }
            }

            public static Icon ServiceM3 {
                get
                {
                    return Wpm.iServiceM3;
                }
            }

            public static Icon ServiceAdd {
                get
                {
                    return Wpm.iServiceAdd;
                }
            }

            public static Icon ServiceCanPauseAndContinue {
                get
                {
                    return Wpm.iServiceCanPauseAndContinue;
                }
            }

            public static Icon ServiceCanShutdown {
                get
                {
                    return Wpm.iServiceCanShutdown;
                }
            }

            public static Icon ServiceCanStop {
                get
                {
                    return Wpm.iServiceCanStop;
                }
            }

            public static Icon ServiceDepend {
                get
                {
                    return Wpm.iServiceDepend;
                }
            }

            public static Icon ServiceDependentServices {
                get
                {
                    return Wpm.iServiceDependentServices;
                }
            }

            public static Icon ServiceDisplayName {
                get
                {
                    return Wpm.iServiceDisplayName;
                }
            }

            public static Icon ServicePause {
                get
                {
                    return Wpm.iServicePause;
                }
            }

            public static Icon ServiceRemove {
                get
                {
                    return Wpm.iServiceRemove;
                }
            }

            public static Icon ServiceResume {
                get
                {
                    return Wpm.iServiceResume;
                }
            }

            public static Icon ServiceRestart {
                get
                {
                    return Wpm.iServiceRestart;
                }
            }

            public static Icon ServiceServicesDependedOn {
                get
                {
                    return Wpm.iServiceServicesDependedOn;
                }
            }

            public static Icon ServiceStart {
                get
                {
                    return Wpm.iServiceStart;
                }
            }

            public static Icon ServiceStatus {
                get
                {
                    return Wpm.iServiceStatus;
                }
            }

            public static Icon ServiceStop {
                get
                {
                    return Wpm.iServiceStop;
                }
            }

            /// <summary>
            /// This is the last getter. As with all the others, it yields null if its resource was
            /// never loaded.
            /// </summary>
            public static Icon ServiceType {
                get
                {
                    return Wpm.iServiceType;
                }
            }
        }

        /// <summary>
        /// Shows a modal error dialog with the Stop icon and only an OK button, and returns once
        /// the user closes it. The dialog text is the caller's message, followed by the messages of
        /// x and each exception in its InnerException chain, one per line, outermost first. It can
        /// be called with a null exception.
        /// </summary>
        public static void HandleException(string message, Exception x) {
            // The label line is always present. A null x therefore still produces a two-line body:
            // the caller's message and "Error message:".
            string exceptionMessage = "Error message:";
            // The loop walks the chain by reassigning the parameter until InnerException is null.
            // For example, an exception "A" wrapping "B" appends "A" and then "B", each on its own
            // new line. A chain of one appends a single line.
            for (; x != null; x = x.InnerException)
                exceptionMessage += Environment.NewLine + x.Message;
            // The result reads: the message, a newline, "Error message:", then the collected
            // lines. For example, HandleException("Load failed", x), where x is "A" with inner
            // "B", shows "Load failed", "Error message:", "A", "B" on four lines. The caption is
            // ApplicationName followed by " Error".
            MessageBox.Show(message + Environment.NewLine + exceptionMessage, ApplicationName + " Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        static Wpm() {
            // Get executing Assembly

            Assembly exe = Assembly.GetExecutingAssembly();
            foreach(object attribute in exe.GetCustomAttributes(true)) {
                // Get assembly title and copyright

                if(attribute is AssemblyCopyrightAttribute)
                    strAssemblyCopyRight = ((AssemblyCopyrightAttribute) attribute).Copyright;
                if(attribute is AssemblyTitleAttribute)
                    strAssemblyTitle = ((AssemblyTitleAttribute) attribute).Title;
            }

            // Passing in the same assembly whose attributes were just read means the icons come
            // from this program's own embedded resources. The call comes last, so any trace output
            // from it already has the title available as its category.
            InitializeIcons(exe);
        }

        /// <summary>
        /// Loads every icon field from manifest resources of the given assembly. Resource names
        /// take the form "WindowsProcessesManager.Icons.&lt;Name&gt;.ico" and must match exactly,
        /// including case. The method is protected, so a derived class can call it again with
        /// another assembly. Each successful assignment then replaces the shared icon that every
        /// Icons property returns.
        /// </summary>
        protected static void InitializeIcons(Assembly resoursesAssembly) {
            // All loads share one try block. The first failure skips every assignment after it,
            // and those fields stay as they were: null on the first call. Examples of a failure
            // are a name with no matching embedded resource, which gives a null stream that the
            // Icon constructor rejects, or a stream that is not a valid icon. Fields assigned
            // before the failure keep their icons.
            try {
                // Each stream is handed straight to the Icon constructor, and no reference to it
                // is kept here. Renaming an .ico file or moving it to another folder in the
                // project changes its manifest name, so the matching string here must change with
                // it.
                iWpmAbout = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmAbout.ico"));
                iWpmAdd = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmAdd.ico"));
                iWpmConnection = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmConnection.ico"));
                iWpmCheck = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmCheck.ico"));
                iWpmExit = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmExit.ico"));
                iWpmInformation = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmInformation.ico"));
                iWpmIntensivity = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmIntensivity.ico"));
                iWpmIntensivity1 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmIntensivity1.ico"));
                iWpmIntensivity2 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmIntensivity2.ico"));
                iWpmIntensivity3 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmIntensivity3.ico"));
                iWpmIntensivity4 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmIntensivity4.ico"));
                iWpmIntensivity5 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmIntensivity5.ico"));
                iWpmNew = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmNew.ico"));
                iWpmOk = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmOk.ico"));
                iWpmRefresh = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmRefresh.ico"));
                iWpmReload = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmReload.ico"));
                iWpmReplace = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmReplace.ico"));
                iWpmTime = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmTime.ico"));
                iWpmView = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.WpmView.ico"));

                // The process icon block comes after the Wpm icon block. A failure in the Wpm
                // block therefore leaves every process and service icon null as well.
                iProcess0 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.Process0.ico"));
                iProcess1 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.Process1.ico"));
                iProcess2 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.Process2.ico"));
                iProcess3 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.Process3.ico"));
                iProcess4 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.Process4.ico"));

                iProcessM0 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessM0.ico"));
                iProcessM1 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessM1.ico"));
                iProcessM2 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessM2.ico"));
                iProcessM3 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessM3.ico"));
                iProcessM4 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessM4.ico"));

                iProcessAdd = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessAdd.ico"));
                iProcessKill = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessKill.ico"));
                iProcessNonpagedSystemMemory = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessNonpagedSystemMemory.ico"));
                iProcessPagedMemory = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessPagedMemory.ico"));
                iProcessPagedMemoryPeak = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessPagedMemoryPeak.ico"));
                iProcessPagedSystemMemory = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessPagedSystemMemory.ico"));
                iProcessPriority = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessPriority.ico"));
                iProcessPriority1 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessPriority1.ico"));
                iProcessPriority2 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessPriority2.ico"));
                iProcessPriority3 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessPriority3.ico"));
                iProcessPriority4 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessPriority4.ico"));
                iProcessPriority5 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessPriority5.ico"));
                iProcessPriority6 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessPriority6.ico"));
                iProcessRemove = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessRemove.ico"));
                iProcessTotalTime = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessTotalTime.ico"));
                iProcessUserTime = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessUserTime.ico"));
                iProcessVirtualMemory = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessVirtualMemory.ico"));
                iProcessVirtualMemoryPeak = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessVirtualMemoryPeak.ico"));
                iProcessWindow = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ProcessWindow.ico"));

                // The service icons load last, so they are the first to be lost when any earlier
                // resource fails.
                iService0 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.Service0.ico"));
                iService1 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.Service1.ico"));
                iService2 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.Service2.ico"));
                iService3 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.Service3.ico"));
                iServiceM0 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceM0.ico"));
                iServiceM1 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceM1.ico"));
                iServiceM2 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceM2.ico"));
                iServiceM3 = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceM3.ico"));

                iServiceAdd = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceAdd.ico"));
                iServiceCanPauseAndContinue = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceCanPauseAndContinue.ico"));
                iServiceCanShutdown = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceCanShutdown.ico"));
                iServiceCanStop = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceCanStop.ico"));
                iServiceDepend = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceDepend.ico"));
                iServiceDependentServices = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceDependentServices.ico"));
                iServiceDisplayName = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceDisplayName.ico"));
                iServicePause = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServicePause.ico"));
                iServiceRemove = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceRemove.ico"));
                // ServiceRestart loads before ServiceResume, and ServiceStop before ServiceStatus,
                // the reverse of their declaration order. That only matters for which of the pair
                // is left null when the first one fails.
                iServiceRestart = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceRestart.ico"));
                iServiceResume = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceResume.ico"));
                iServiceServicesDependedOn = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceServicesDependedOn.ico"));
                iServiceStart = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceStart.ico"));
                iServiceStop = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceStop.ico"));
                iServiceStatus = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceStatus.ico"));
                iServiceType = new Icon(resoursesAssembly.GetManifestResourceStream("WindowsProcessesManager.Icons.ServiceType.ico"));

            } catch(Exception x) {
                // The failure is written to the trace listeners and not shown to the user. The
                // program then continues, with the unloaded icons returning null from Icons. The
                // full exception text, including the stack, goes out under the assembly title as
                // the trace category.
                Trace.WriteLine(string.Format("Error initializing icons: {0}", x.ToString()), ApplicationName);
            }
        }

        /// <summary>
        /// Windows Forms requires the main thread to be a single-threaded apartment. Without this
        /// attribute, COM-based parts of the UI, such as clipboard or common dialogs, can fail.
        /// </summary>
        [STAThread]
        static void Main() {
            try {
                // The core is created and started before the message loop begins. Whatever Start
                // sets up must therefore not need a running loop until it returns. An exception
                // thrown by the constructor or by Start skips the loop entirely.
                WpmCore core = new WpmCore();
                core.Start();
                // The loop is run without a main form. It therefore does not end when a window
                // closes, but only when Application.Exit or ExitThread is called. Main returns,
                // and the process ends, after that.
                Application.Run();
            } catch(Exception x) {
                // The dialog is shown with the thread's message loop no longer running. Once the
                // user closes it, Main returns and the program ends.
                HandleException("The application has been reach the fatal error and should be closed.", x);
            }
        }
    }
}
