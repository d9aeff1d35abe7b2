namespace ZENMETRA.Health.Resource {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Content {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Content() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZENMETRA.Health.Resource.Content", typeof(Content).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AutoRegTaskStarted {
            get {
                return ResourceManager.GetString("AutoRegTaskStarted", resourceCulture);
            }
        }
        
        internal static string AutoRegTaskStopped {
            get {
                return ResourceManager.GetString("AutoRegTaskStopped", resourceCulture);
            }
        }
        
        internal static string DisconnectedFromAppStatService {
            get {
                return ResourceManager.GetString("DisconnectedFromAppStatService", resourceCulture);
            }
        }
        
        internal static string DurabilityIsTurnedOff {
            get {
                return ResourceManager.GetString("DurabilityIsTurnedOff", resourceCulture);
            }
        }
        
        internal static string ErrorCreatingDirectory {
            get {
                return ResourceManager.GetString("ErrorCreatingDirectory", resourceCulture);
            }
        }
        
        internal static string ErrorOnHealthServiceConnection {
            get {
                return ResourceManager.GetString("ErrorOnHealthServiceConnection", resourceCulture);
            }
        }
        
        internal static string ErrorReadingLogFilesFromPath {
            get {
                return ResourceManager.GetString("ErrorReadingLogFilesFromPath", resourceCulture);
            }
        }
        
        internal static string ErrorStoppingAutoRegTask {
            get {
                return ResourceManager.GetString("ErrorStoppingAutoRegTask", resourceCulture);
            }
        }
        
        internal static string LibNotContainsAppDescInfo {
            get {
                return ResourceManager.GetString("LibNotContainsAppDescInfo", resourceCulture);
            }
        }
        
        internal static string LibNotContainsAppIDInfo {
            get {
                return ResourceManager.GetString("LibNotContainsAppIDInfo", resourceCulture);
            }
        }
        
        internal static string LibNotContainsAppNameInfo {
            get {
                return ResourceManager.GetString("LibNotContainsAppNameInfo", resourceCulture);
            }
        }
        
        internal static string LibNotFoundExtractCoreUsage {
            get {
                return ResourceManager.GetString("LibNotFoundExtractCoreUsage", resourceCulture);
            }
        }
        
        internal static string ParamCannotBeEmptyIfDurable {
            get {
                return ResourceManager.GetString("ParamCannotBeEmptyIfDurable", resourceCulture);
            }
        }
        
        internal static string ParamCannotBeLessEq {
            get {
                return ResourceManager.GetString("ParamCannotBeLessEq", resourceCulture);
            }
        }
        
        internal static string ParamCombMayNotExceed {
            get {
                return ResourceManager.GetString("ParamCombMayNotExceed", resourceCulture);
            }
        }
        
        internal static string ProcessNotRegisteredQueueingData {
            get {
                return ResourceManager.GetString("ProcessNotRegisteredQueueingData", resourceCulture);
            }
        }
        
        internal static string StartingAutoRegTask {
            get {
                return ResourceManager.GetString("StartingAutoRegTask", resourceCulture);
            }
        }
        
        internal static string StartingStatusAnalyzer {
            get {
                return ResourceManager.GetString("StartingStatusAnalyzer", resourceCulture);
            }
        }
        
        internal static string StartingStatusSender {
            get {
                return ResourceManager.GetString("StartingStatusSender", resourceCulture);
            }
        }
        
        internal static string StatusAnalyzerStarted {
            get {
                return ResourceManager.GetString("StatusAnalyzerStarted", resourceCulture);
            }
        }
        
        internal static string StatusAnalyzerStopped {
            get {
                return ResourceManager.GetString("StatusAnalyzerStopped", resourceCulture);
            }
        }
        
        internal static string StatusCollectorStopped {
            get {
                return ResourceManager.GetString("StatusCollectorStopped", resourceCulture);
            }
        }
        
        internal static string StatusMonitoringStopped {
            get {
                return ResourceManager.GetString("StatusMonitoringStopped", resourceCulture);
            }
        }
        
        internal static string StatusSenderStarted {
            get {
                return ResourceManager.GetString("StatusSenderStarted", resourceCulture);
            }
        }
        
        internal static string StatusSenderStopped {
            get {
                return ResourceManager.GetString("StatusSenderStopped", resourceCulture);
            }
        }
        
        internal static string StoppingStatusAnalyzer {
            get {
                return ResourceManager.GetString("StoppingStatusAnalyzer", resourceCulture);
            }
        }
        
        internal static string StoppingStatusCollector {
            get {
                return ResourceManager.GetString("StoppingStatusCollector", resourceCulture);
            }
        }
        
        internal static string StoppingStatusSender {
            get {
                return ResourceManager.GetString("StoppingStatusSender", resourceCulture);
            }
        }
        
        internal static string SuccessfullyClosedTaskStatAnalyzer {
            get {
                return ResourceManager.GetString("SuccessfullyClosedTaskStatAnalyzer", resourceCulture);
            }
        }
        
        internal static string SuccessfullyClosedTaskStatSender {
            get {
                return ResourceManager.GetString("SuccessfullyClosedTaskStatSender", resourceCulture);
            }
        }
        
        internal static string UnknownErrWhileClosingTasksStatAnalyzer {
            get {
                return ResourceManager.GetString("UnknownErrWhileClosingTasksStatAnalyzer", resourceCulture);
            }
        }
        
        internal static string UnknownErrWhileClosingTasksStatSender {
            get {
                return ResourceManager.GetString("UnknownErrWhileClosingTasksStatSender", resourceCulture);
            }
        }
        
        internal static string ValueCannotBeEmpty {
            get {
                return ResourceManager.GetString("ValueCannotBeEmpty", resourceCulture);
            }
        }
    }
}
