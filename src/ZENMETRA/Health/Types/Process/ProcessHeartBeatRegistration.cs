namespace ZENMETRA.Health.Types.Process
{
    using System;

    using ZENMETRA.Common.Utils.Extensions;
    using ZENMETRA.Health.Interfaces;
    using ZENMETRA.Monitoring.Types;

    /// <summary>
    /// Heartbeat registration for a process. Its ID uses the same four fields and format as
    /// ProcessHealthRegistration, so both produce the same key for one process.
    /// </summary>
    [Serializable]
    public class ProcessHeartBeatRegistration : IEquatable<ProcessHeartBeatRegistration>, IProcessRegistration, INProcessDataValidator
    {
        /// <summary>
        /// Current (hosting) application ID.
        /// </summary>
        public Guid AppID { get; set; }

        /// <summary>
        /// Name of the currently running process.
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// Defines wheather the current process is run as a windows
        /// service, web hosted or console application or winform/WPF 
        /// application.
        /// </summary>
        public NProcessType ProcessType { get; set; }

        /// <summary>
        /// Domain name of the machine where the process is running.
        /// </summary>
        public string MachineDomain { get; set; }

        /// <summary>
        /// Name of the machine where the process is running.
        /// </summary>
        public string MachineName { get; set; }
	
        /// <summary>
        /// The system ID of the currently running process in the OS.
        /// </summary>
        public int ProcessID { get; set; }

        /// <summary>
        /// Currently running process logging date time.
        /// </summary>
        public DateTimeOffset LogDateTime { get; set; }

        /// <summary>
        /// Describes after how many seconds of inactivity the 
        /// monitoring instance should inmidiatly kill the current 
        /// process of the application.
        /// </summary>
        /// <remarks>Only used in special cases</remarks>
        public int AgentKillProcessTimeoutSecs { get; set; }

        /// <summary>
        /// Returns the registration unique ID.
        /// </summary>
        public string ID
        {
            get
            {
                // Same key as ProcessHealthRegistration.ID. AgentKillProcessTimeoutSecs and
                // LogDateTime do not take part in identity.
                return (AppID.ToString("N") + "_" + ProcessID + "_" + MachineName + "_" + MachineDomain).ToLowerInvariant();
            }
        }

        /// <summary>
        /// Default hash code function override.
        /// </summary>
        /// <returns>Returns hash code.</returns>
        public override int GetHashCode()
        {
            // Hash comes from ID so that it agrees with Equals.
            return ID.GetHashCode();
        }

        /// <summary>
        /// IEquitable pattern implmenetation.
        /// </summary>
        /// <param name="other">Target object to be compared with.</param>
        /// <returns>Return true if the objects are equal.</returns>
        public bool Equals(ProcessHeartBeatRegistration other)
        {
            // Equality depends only on ID, as with ProcessHealthRegistration.
            return other != null && this.ID.Equals(other.ID);
        }

        /// <summary>
        /// Validation function of the object instance.
        /// </summary>
        /// <returns>Returns true if the object instance's properties
        /// are valid.</returns>
        public bool IsValid()
        {
            // Validity rests on the parts of ID, which is never empty itself; the timeout and
            // process name are not checked.
            return AppID != Guid.Empty && MachineName.Assigned() && MachineDomain.Assigned();
        }

    }
}
