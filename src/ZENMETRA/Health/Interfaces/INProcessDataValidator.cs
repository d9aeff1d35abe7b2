namespace ZENMETRA.Health.Interfaces
{
    /// <summary>
    /// allow lib specific implementations to validate self data
    /// </summary>
    public interface INProcessDataValidator
    {
        /// <summary>
        /// Returns true when the implementation's own data passes its checks.
        /// </summary>
        bool IsValid();
    }
}
