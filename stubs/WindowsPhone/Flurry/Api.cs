// Stand-in for the Flurry analytics SDK for Windows Phone: each call prints one line, nothing is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using FlurryWP7SDK.Models;
using Microsoft.Phone;

namespace FlurryWP7SDK
{
    public static class Api
    {
        /// <summary>
        /// The API key is ignored here, while the Flurry SDK uses it to identify the app whose
        /// session it reports.
        /// </summary>
        public static void StartSession(string apiKey)
        {
            PhoneOutput.Print("Flurry StartSession");
        }

        public static void EndSession()
        {
            PhoneOutput.Print("Flurry EndSession");
        }

        public static void SetVersion(string version)
        {
            PhoneOutput.Print("Flurry SetVersion " + version);
        }

        public static void LogEvent(string eventId, List<Parameter> parameters, bool timed)
        {
            PhoneOutput.Print("Flurry LogEvent " + eventId + (timed ? " (timed)" : "") + Describe(parameters));
        }

        public static void EndTimedEvent(string eventId, List<Parameter> parameters)
        {
            PhoneOutput.Print("Flurry EndTimedEvent " + eventId + Describe(parameters));
        }

        public static void LogError(string message, Exception exception)
        {
            PhoneOutput.Print("Flurry LogError " + (message ?? "").Replace("\r", "").Replace('\n', ' ')
                              + (exception == null ? "" : " (" + exception.GetType().Name + ")"));
        }

        private static string Describe(List<Parameter> parameters)
        {
            return string.Concat(parameters.Select(p => " " + p.Name + "=" + p.Value));
        }
    }
}

namespace FlurryWP7SDK.Models
{
    public class Parameter
    {
        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        internal string Name { get; }

        internal string Value { get; }
    }
}
