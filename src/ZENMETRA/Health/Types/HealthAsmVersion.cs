/*
 * Serializable pair of an assembly full name and its file version.
 */
namespace ZENMETRA.Health.Types
{
    using System;

    [Serializable]
    public class HealthAsmVersion : ICloneable
    {
        public string AsmFullName { get; set; }
        public string FileVersion { get; set; }

        public object Clone()
        {
            // Copies both strings into a new instance; since strings are immutable, the clone
            // stays independent.
            return new HealthAsmVersion()
            {
                AsmFullName = this.AsmFullName,
                FileVersion = this.FileVersion
            };
        }
    }
}
