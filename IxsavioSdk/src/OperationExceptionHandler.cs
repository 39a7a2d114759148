/*
 * Four overloads cover sync and async operations, each with or without a result, and they all send
 * failures to LogFailure, which writes one Serilog error entry.
 */
using System;
using System.Threading.Tasks;
using Serilog;

namespace Ixsavio.Sdk
{
    /// <summary>
    /// Runs an SDK operation and logs any exception it throws with the component and operation
    /// names. With rethrow the exception then goes on to the caller; without it, it ends here and
    /// the operation's result is the default value.
    /// </summary>
    internal static class OperationExceptionHandler
    {
        internal static void ExecuteOperation(string logComponent, Action operation, bool rethrow = true, string operationName = null)
        {
            try
            {
                operation();
            }
            catch (Exception ex)
            {
                LogFailure(logComponent, operationName, ex);
                if (rethrow)
                {
                    // throw; rather than throw ex keeps the original stack trace for the caller.
                    throw;
                }
            }
        }

        internal static T ExecuteOperation<T>(string logComponent, Func<T> operation, bool rethrow = true, string operationName = null)
        {
            try
            {
                return operation();
            }
            catch (Exception ex)
            {
                LogFailure(logComponent, operationName, ex);
                if (rethrow)
                {
                    throw;
                }

                // This is null for reference types and zero or false for value types, so a caller
                // cannot tell a swallowed failure from a real default result.
                return default(T);
            }
        }

        /// <summary>
        /// The catch takes every exception type, so an OperationCanceledException is also logged,
        /// and it is swallowed when rethrow is false.
        /// </summary>
        internal static async Task ExecuteOperationAsync(string logComponent, Func<Task> operation, bool rethrow = true, string operationName = null)
        {
            try
            {
                // The await sits inside the try, so this catch also sees exceptions from the
                // returned task, not just those thrown before the task is returned.
                await operation();
            }
            catch (Exception ex)
            {
                LogFailure(logComponent, operationName, ex);
                if (rethrow)
                {
                    throw;
                }
            }
        }

        internal static async Task<T> ExecuteOperationAsync<T>(string logComponent, Func<Task<T>> operation, bool rethrow = true, string operationName = null)
        {
            try
            {
                return await operation();
            }
            catch (Exception ex)
            {
                LogFailure(logComponent, operationName, ex);
                if (rethrow)
                {
                    throw;
                }

                return default(T);
            }
        }

        private static void LogFailure(string logComponent, string operationName, Exception ex)
        {
            // Component and Operation are Serilog structured properties; when no operation name is
            // given, it is logged as an empty string.
            Log.Error(ex, "[{Component}] {Operation} failed", logComponent, operationName ?? string.Empty);
        }
    }
}
