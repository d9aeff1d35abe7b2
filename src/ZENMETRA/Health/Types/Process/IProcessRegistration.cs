namespace ZENMETRA.Health.Types.Process
{
    using ZENMETRA.Monitoring.Types;
    using System;

    /// <summary>
    /// Client process registration interface
    /// </summary>
    interface IProcessRegistration
    {
        /// <summary>
        /// Identifier of the application the process registers under.
        /// </summary>
        Guid AppID { get; set; }

        string ProcessName { get; set; }

        NProcessType ProcessType { get; set; }

        /// <summary>
        /// Machine front-end domain
        /// </summary>
        string MachineDomain { get; set; }

        /// <summary>
        /// Machine DNS short name
        /// </summary>
        string MachineName { get; set; }

        /// <summary>
        /// Windows process unique identifier
        /// </summary>
        int ProcessID { get; set; }

        /// <summary>
        /// DateTimeOffset keeps the UTC offset of the logged time.
        /// </summary>
        DateTimeOffset LogDateTime { get; set; }
    }
}
