/*
 * Internal helpers over Task factories. True, False and Completed are static readonly, so they are
 * created once when the class initializes and then reused instead of allocating new finished
 * tasks.
 */
using System;
using System.Threading.Tasks;
namespace Dasync.Collections.Internals
{
    internal static class TaskEx
    {
        public static Task<T> FromException<T>(Exception ex)
        {
            return Task.FromException<T>(ex);
        }

        public static readonly Task<bool> True = Task.FromResult(true);
        public static readonly Task<bool> False = Task.FromResult(false);
        public static readonly Task Completed = Task.CompletedTask;
    }
}
