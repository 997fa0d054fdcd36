/*
 * Joins exception messages into one newline-separated string, taking an AggregateException's
 * direct inner messages, or else walking the InnerException chain from the outermost exception
 * inward.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneZa.SharedCore.Extensions
{
    public static class ExceptionExtension
    {
        public static string GetExceptionMessage(Exception ex)
        {
            List<string> exceptions = new List<string>();

            if (ex is AggregateException aex)
            {
                // Only the direct inner exceptions are read, so the aggregate's own message and
                // their nested inner chains are left out.
                exceptions.AddRange(aex.InnerExceptions.Select(e => e.Message));
            }
            else
            {
                // A null argument reaches this line and throws NullReferenceException.
                exceptions.Add(ex.Message);
                while (ex.InnerException != null)
                {
                    exceptions.Add(ex.InnerException.Message);
                    ex = ex.InnerException;
                }
            }

            return string.Join("\n", exceptions);
        }
    }
}
