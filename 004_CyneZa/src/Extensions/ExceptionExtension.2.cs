/*
 * Flattens an exception into newline-joined messages: an AggregateException gives its direct inner
 * exceptions' messages, an exception with inner exceptions gives its own message and then each
 * nested one outermost first, and any other exception gives its single message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneZa.Extensions
{
    public static class ExceptionExtension
    {
        public static string GetExceptionMessage(Exception ex) 
        {
            List<string> exceptionProblems = new List<string>();

            // The aggregate's own message and its children's inner chains are left out; with no
            // inner exceptions the result is an empty string.
            if (ex is AggregateException agEx)
            {
                exceptionProblems.AddRange(agEx.InnerExceptions.Select(e => e.Message));
            }
            else if (ex.InnerException != null)
            {
                Exception innerEx = ex;

                exceptionProblems.Add(ex.Message);
                // Follows InnerException links until the deepest exception, adding one line per
                // level.
                while (innerEx.InnerException != null)
                {
                    innerEx = innerEx.InnerException;
                    exceptionProblems.Add(innerEx.Message);
                }
            }
            else
            {
                exceptionProblems.Add(ex.Message);
            }

            return string.Join("\n", exceptionProblems);
        }
    }
}
