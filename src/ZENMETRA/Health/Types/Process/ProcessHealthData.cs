/*
 * Serializable health payload that pairs a registration ID with an info item; it is valid only
 * when both are assigned.
 */
namespace ZENMETRA.Health.Types.Process
{
    using ZENMETRA.Common.Utils.Extensions;
    using ZENMETRA.Health.Interfaces;
    using ZENMETRA.Monitoring.Types;
    using System;

    [Serializable]
    public class ProcessHealthData : INProcessDataValidator
    {
        public string RegID { get; set; }

        public NInfoItem Data { get; set; }

        public bool IsValid()
        {
            return RegID.Assigned() && Data.Assigned();
        }
    }
}
