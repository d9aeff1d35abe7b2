namespace ZENMETRA.Health.Resource
{
    using ZENMETRA.Common.ErrorRepository.Attributes;
    using ZENMETRA.Common.Localization.Attributes;

    /// <summary>
    /// Resource information for namespace ZENMETRA.Health.Resource
    /// </summary>
    [NProjectInitialsAttribute("Health", typeof(HealthResources))]
    [NLanguageResourceAttribute("ZENMETRA.Health.Resource.Content", typeof(Content))]
    public enum HealthResources
    {
        ErrorOnHealthServiceConnection, 
        DisconnectedFromAppStatService, 
        DurabilityIsTurnedOff, 
        ErrorCreatingDirectory, 
        ProcessNotRegisteredQueueingData,
        StartingAutoRegTask, 
        AutoRegTaskStarted,
        AutoRegTaskStopped,
        ErrorStoppingAutoRegTask,

        LibNotContainsAppNameInfo, 
        LibNotContainsAppIDInfo,
        LibNotContainsAppDescInfo, 
        LibNotFoundExtractCoreUsage, 

        ValueCannotBeEmpty, 
        ParamCannotBeLessEq,
        ParamCannotBeEmptyIfDurable, 
        ParamCombMayNotExceed, 

        StoppingStatusCollector, 
        StatusCollectorStopped,
        StoppingStatusAnalyzer, 
        StatusAnalyzerStopped, 
        StoppingStatusSender,
        StatusSenderStopped,
        StatusMonitoringStopped, 
        SuccessfullyClosedTaskStatSender,
        UnknownErrWhileClosingTasksStatSender, 

        StartingStatusSender, 
        StatusSenderStarted, 
        StartingStatusAnalyzer, 
        StatusAnalyzerStarted,

        SuccessfullyClosedTaskStatAnalyzer, 
        UnknownErrWhileClosingTasksStatAnalyzer,

        /// <summary>
        /// Error reading log files from the defined path
        /// </summary>
        ErrorReadingLogFilesFromPath,
    }
}
