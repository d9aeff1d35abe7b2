using ZENMETRA.Common.Utils.Extensions;
using ZENMETRA.Health.Interfaces;
using ZENMETRA.Monitoring.Types;
using System;
using System.Collections.Generic;

namespace ZENMETRA.Health.Types.Process
{
    /// <summary>
    /// Describes process on the main registration.
    /// </summary>
    [Serializable]
    public class ProcessHealthRegistration : IEquatable<ProcessHealthRegistration>, IProcessRegistration, INProcessDataValidator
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
        /// Tenant is not part of ID, so it has no effect on equality or hashing.
        /// </summary>
        public Guid Tenant { get; set; }

        /// <summary>
        /// Contains a keyword and the process identity user.
        /// </summary>
        public string ProcessIdentityName { get; set; }

        /// <summary>
        /// Name of the current application.
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// Description of the current application.
        /// </summary>
        public string AppDescription { get; set; }

        /// <summary>
        /// Version list of the core assemblies.
        /// </summary>
        public List<HealthAsmVersion> CoreAsmFileVersions { get; set; }

        /// <summary>
        /// Version list of the applicatin using assemblies.
        /// </summary>
        public List<HealthAsmVersion> AppAsmVersions { get; set; }

        /// <summary>
        /// How frequently the monitoring server must invoke a remote
        /// RPC request to send the data.
        /// </summary>
        public int PullIntervalSecs { get; set; }

        /// <summary>
        /// Defines how many values will be collected to avg the
        /// following indicators: ProcessMemoryUsageIdx and ProcessorTimeIdx.
        /// </summary>
        public int AvgValueCollectionSize { get; set; }

        /// <summary>
        /// Defines how many information items can be stored on the current
        /// instance in case the service is temporaly unavailable.
        /// </summary>
        public int TempQueueSize { get; set; }

        /// <summary>
        /// If true it means the current process is monitored in no-core side.
        /// </summary>
        public bool ExternalProcessObservation { get; set; }

        /// <summary>
        /// Key-word tags that are used to refine the query.
        /// </summary>
        public string[] ExternalObservationUserKeys { get; set; }

        /// <summary>
        /// Returns the registration unique ID.
        /// </summary>
        public string ID
        {
            // Identity is built only from AppID, ProcessID, MachineName and MachineDomain. Names,
            // intervals, queue sizes and LogDateTime can change without creating a new
            // registration.
            get
            {
                // Format "N" gives 32 lowercase hex digits without hyphens. The whole key is
                // lowercased, so machine and domain names compare case-insensitively. Example:
                // AppID 0f8fad5b-d9cb-469f-a165-70867728950e, ProcessID 4321, MachineName "SRV01",
                // MachineDomain "CORP" gives "0f8fad5bd9cb469fa16570867728950e_4321_srv01_corp".
                return (AppID.ToString("N") + "_" + ProcessID + "_" + MachineName + "_" + MachineDomain).ToLowerInvariant();
            }
        }

        /// <summary>
        /// Default hash code function override.
        /// </summary>
        /// <returns>Returns hash code.</returns>
        public override int GetHashCode()
        {
            // Hashing the same ID that Equals compares keeps the two consistent in dictionaries
            // and sets.
            return ID.GetHashCode();
        }

        /// <summary>
        /// IEquitable pattern implmenetation.
        /// </summary>
        /// <param name="other">Target object to be compared with.</param>
        /// <returns>Return true if the objects are equal.</returns>
        public bool Equals(ProcessHealthRegistration other)
        {
            // Two registrations are equal whenever their IDs match, even if every other property
            // differs. No registration equals null.
            return other != null && this.ID.Equals(other.ID);
        }

        /// <summary>
        /// Validation function of the object instance.
        /// </summary>
        /// <returns>Returns true if the object instance's properties
        /// are valid.</returns>
        public bool IsValid()
        {
            // Validity rests on the parts of ID, which is never empty itself. Fields such as
            // AppName, PullIntervalSecs or TempQueueSize are not checked here.
            return AppID != Guid.Empty && MachineName.Assigned() && MachineDomain.Assigned();
        }
    }
}
