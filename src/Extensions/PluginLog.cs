/*
 * Builds uniform log lines for the plugin's ILog as extension methods, automatically tagging each
 * line with the calling file, line and member name. Every public method composes a location prefix
 * (BaseMessage) and a content part, then hands both to LogMessage with the matching log level.
 * Start/Finish content includes the data's runtime type and its JSON. The Debug variants append
 * only JSON, or exception details. Objects are serialized through one shared settings instance,
 * with indented output and enum names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Resto.Front.Api.DallaTra.Extensions
{
    internal static class PluginLog
    {
        private const string StartFunction = "Start";
        private const string FinishFunction = "Finish";

        /// <summary>
        /// Ignoring reference loops stops cyclic object graphs from throwing during serialization.
        /// StringEnumConverter writes enums by name rather than by number.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented,
            Converters = new List<JsonConverter> { new StringEnumConverter() }
        };

        public static void StartMethod(this ILog log, string text = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                Message(StartFunction, text, data), log.Info);
        }

        public static void FinishMethod(this ILog log, string text = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                Message(FinishFunction, text, data), log.Info);
        }

        /// <summary>
        /// Unlike StartMethod, this writes no type name: "x" with data 5 gives "x:" followed by a
        /// newline and "5".
        /// </summary>
        public static void DebugInfo(this ILog log, string text = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                text + ":" + Serialize(data), log.Info);
        }

        public static void DebugWarn(this ILog log, string text = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                text + ":" + Serialize(data), log.Warn);
        }

        /// <summary>
        /// A string plus an Exception binds to this overload rather than the (string, object) one,
        /// because Exception is the more specific type. Only one level of InnerException is read.
        /// When there is none, the null concatenates as empty and leaves a blank line. ex must be
        /// non-null.
        /// </summary>
        public static void DebugError(this ILog log, string text, Exception ex,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                text + ": ERROR: " + ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + " StackTrace: " + ex.StackTrace, log.Error);
        }
        public static void DebugError(this ILog log, Exception ex,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                "ERROR: " + ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + " StackTrace: " + ex.StackTrace, log.Error);
        }

        public static void DebugError(this ILog log, string errorText = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            // "x" with no data gives "ERROR: x:".
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                "ERROR: " + errorText + ":" + Serialize(data), log.Error);
        }

        /// <summary>
        /// Null yields an empty string, so the message just ends with the separator. Otherwise a
        /// leading newline puts the JSON block on its own line.
        /// </summary>
        private static string Serialize(object data)
        {
            if (data == null)
            {
                return string.Empty;
            }

            return "\n" + JsonConvert.SerializeObject(data, _jsonSerializerSettings);
        }

        /// <summary>
        /// Joins the location prefix and the content with " :: " and writes them through the
        /// level-specific delegate.
        /// </summary>
        private static void LogMessage(string baseMessage, string content, Action<string> logMethod)
        {
            logMethod?.Invoke(baseMessage + " :: " + content);
        }

        /// <summary>
        /// Path.GetFileName drops the directories from the compile-time path, so only the file
        /// name, such as "A.cs", appears.
        /// </summary>
        private static string BaseMessage(string functionName, long lineNumber, string filename)
        {
            return $"(File: {Path.GetFileName(filename)}, line {lineNumber}), Function:: {functionName}";
        }

        /// <summary>
        /// For example, ("Finish", "done", 5) gives "Finish:: done: System.Int32 is:" followed by a
        /// newline and "5". With null data, the part after "done: " is empty.
        /// </summary>
        private static string Message(string function, string text, object data)
        {
            var dataMessage = string.Empty;
            if (data != null)
            {   
                dataMessage = $"{data.GetType()} is:{Serialize(data)}";
            }
            return $"{function}:: {text}: {dataMessage}";
        }
    }
}
