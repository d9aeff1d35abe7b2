using System;

namespace ZENMETRA.Health
{
    /// <summary>
    /// Collects all web service and data contract namespaces in DLL
    /// </summary>
    public class Namespaces
    {
        /// <summary>
        /// XML namespace shared by the service and data contracts. Changing it changes the contract
        /// names other parties see.
        /// </summary>
        public const String
            Health = "http://www.framework.example/ZENMETRA/Health/";
    }
}
