// Stand-in for the maker's framework library ZENMETRA.Common: not the real one.
namespace ZENMETRA.Common.Utils.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using ZENMETRA.Common.Utils.Diagnostics.Tracing;

    public static class ObjectExtensions
    {
        public static bool Assigned(this object value)
        {
            return value != null;
        }

        public static bool NotAssigned(this object value)
        {
            return value == null;
        }

        /// <summary>
        /// A null or empty string is not assigned.
        /// </summary>
        public static bool Assigned(this string value)
        {
            return !String.IsNullOrEmpty(value);
        }

        public static bool NotAssigned(this string value)
        {
            return String.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// True when the exception, or one that it wraps, is a T.
        /// </summary>
        public static bool ActualExceptionIs<T>(this Exception exception) where T : Exception
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is T)
                    return true;
            }
            return false;
        }
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the action once a period until the token is cancelled. An error of one run is
        /// traced and the next period comes as usual.
        /// </summary>
        public static Task PeriodicTask(this Action action, TimeSpan period, CancellationToken token)
        {
            return Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(period, token);
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        NTrace.Instance().Error(ex);
                    }
                }
            }, token);
        }

        /// <summary>
        /// Cancels the tasks and waits for them; then calls onSuccess, or onError with the error
        /// (rethrown when no onError is given). Tasks ended by the cancellation count as success.
        /// </summary>
        public static void HandleTaskCancellation(this Task[] tasks, CancellationTokenSource cancel, Action onSuccess = null, Action<Exception> onError = null)
        {
            try
            {
                cancel.Cancel();
                Task.WaitAll(tasks);
            }
            catch (AggregateException ex) when (ex.InnerExceptions.All(e => e is OperationCanceledException))
            {
            }
            catch (Exception ex)
            {
                if (onError.NotAssigned())
                    throw;

                onError(ex);
                return;
            }

            onSuccess?.Invoke();
        }
    }

    public static class AssemblyExtensions
    {
        /// <summary>
        /// The assembly's public key token as lower-case hex; empty when it is not strong-named.
        /// </summary>
        public static string GetPublicKeyTokenStr(this Assembly assembly)
        {
            var token = assembly.GetName().GetPublicKeyToken() ?? new byte[0];
            return String.Concat(token.Select(b => b.ToString("x2")));
        }
    }

    public static class ProcessExtensions
    {
        public static bool ProcessIsRunning(this int processID)
        {
            try
            {
                using (var process = Process.GetProcessById(processID))
                    return !process.HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }

    public static class DefaultValueExtensions
    {
        /// <summary>
        /// The default tenant. There is no tenant store here, so it is Guid.Empty.
        /// </summary>
        public static Guid LOGO_TenantGuid()
        {
            return Guid.Empty;
        }
    }

    public static class FileSystemExtensions
    {
        /// <summary>
        /// True when a file can be made and deleted in the folder.
        /// </summary>
        public static bool CreateWriteAllowedOnDir(string directory)
        {
            try
            {
                var probe = Path.Combine(directory, Path.GetRandomFileName());
                File.WriteAllText(probe, String.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
