/*
 * Joins an exception's message with those of its nested inner exceptions into one
 * newline-separated string, outermost first.
 */
using System;
using System.Collections.Generic;

namespace CyneZa.Extensions;

public static class ExceptionExtension
{
    public static string GetExceptionMessage(this Exception ex)
    {
        var messageList = new List<string> { ex.Message };

        // An AggregateException contributes only its own message; its inner exceptions are not
        // walked.
        if (ex is not AggregateException && ex.InnerException is not null)
        {
            while (ex.InnerException is not null)
            {
                messageList.Add(ex.InnerException.Message);
                ex = ex.InnerException;
            }
        }

        return string.Join("\n", messageList);
    }
}
