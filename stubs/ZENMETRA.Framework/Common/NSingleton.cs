// Stand-in for the maker's framework library ZENMETRA.Common: not the real one.
namespace ZENMETRA.Common.Types.Patterns
{
    using System;
    using System.Threading;

    /// <summary>
    /// One lazily made, thread-safe instance of T per process.
    /// </summary>
    public abstract class NSingleton<T> where T : class, new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T(), LazyThreadSafetyMode.ExecutionAndPublication);

        public static T Instance()
        {
            return instance.Value;
        }
    }
}
