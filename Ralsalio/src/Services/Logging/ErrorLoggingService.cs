/*
 * Reports a caught exception to App Center Crashes. The report carries properties for the calling
 * file path and member name, which the compiler fills in by default, plus the exception's stack
 * trace and any extra context objects.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ralsalio.Interfaces;

namespace Ralsalio.Services.Logging
{
    public class ErrorLoggingService
    {
        public static void LogError(Exception exception, [CallerMemberName] System.String caller = "", [CallerFilePath]System.String file = "", List<object> contextDataList = default)
        {
            string contextData = string.Empty;
            if (contextDataList != null)
            {
                foreach (var context in contextDataList)
                {
                    var itemJSON = JsonConvert.SerializeObject(context);
                    // Each context item is serialized to JSON and followed by a run of spaces that
                    // acts as a separator. A null or empty list leaves ContextData as an empty
                    // string.
                    contextData += itemJSON + "                      ";
                }
            }
            var properties = new Dictionary<string, string> {
                { "Class", file },
                { "Method", caller },
                { "Stack",exception.StackTrace},
                {"ContextData",contextData }
            };
            Crashes.TrackError(exception, properties);
        }
    }
}
