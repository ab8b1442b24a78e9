/*
 * Logging helpers built on an ILog. Debug text goes to the log's Info level with a "(DEBUG)"
 * prefix, and only while the shared DebugMode flag is set. The object overload turns data into
 * JSON and adds the caller's member name, file name and line before passing it on. A string
 * extension pulls out the text inside angle brackets.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Resto.Front.Api.DallaTra.Helpers
{
    internal static class PluginHelpers
    {
        /// <summary>
        /// Ignoring reference loops lets object graphs with cycles serialize instead of throwing.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// This is a mutable static shared by every caller, and it starts out switched on.
        /// </summary>
        public static bool DebugMode = true;

        /// <summary>
        /// The compiler fills in the caller arguments at each call site. The data is serialized
        /// even when DebugMode is off, because the flag is only checked in the string overload.
        /// </summary>
        internal static void Debug(this ILog log, Object data, 
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] long lineNumber = 0, 
            [CallerFilePath] string filename = "")
        {
            var json = JsonConvert.SerializeObject(data, jsonSerializerSettings);
            Debug(log,$"{memberName} (file:{System.IO.Path.GetFileName(filename)} , line {lineNumber}) ::\n{json}");
                
        }
        
        public static void Debug(this ILog log, string text)
        {
            if (DebugMode)
                log.Info("(DEBUG) " + text);
        }

        private static string Pattern => "<(.*?)>";

        /// <summary>
        /// Returns the text inside the first angle-bracket pair, with lazy matching. For example,
        /// "a&lt;b&gt;c&lt;d&gt;" gives "b". Input that has no brackets comes back unchanged.
        /// </summary>
        internal static string GetMethodName(this string funcName)
        {
            var methodName = funcName;
            var result = Regex.Match(methodName, Pattern);
            if (result.Success)
                methodName = result.Groups[1].Value;
            return methodName;
        }
    }
}
