// Stand-in for Microsoft.AppCenter (not served here): Start records which services were started; nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly object Gate = new object();
        private static readonly HashSet<Type> Started = new HashSet<Type>();

        /// <summary>Starts the given services (typeof(Analytics), typeof(Crashes)); the secret is only echoed as "given".</summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (Gate)
            {
                foreach (var service in services ?? Array.Empty<Type>())
                {
                    Started.Add(service);
                }
            }
            Log("Start " + string.Join(", ", (services ?? Array.Empty<Type>()).Select(s => s.Name)));
        }

        internal static bool IsStarted(Type service)
        {
            lock (Gate)
            {
                return Started.Contains(service);
            }
        }

        internal static void Log(string line) => Console.WriteLine("AppCenter: " + line);

        internal static string Format(IDictionary<string, string> properties)
            => properties == null ? "{}" : "{" + string.Join(",", properties.Select(p => p.Key + "=" + p.Value)) + "}";

        /// <summary>Why a call was not kept, or "" when it was.</summary>
        internal static string NotKeptBecause(Type service, bool enabled)
            => !IsStarted(service) ? " (not kept: " + service.Name + " not started)"
             : !enabled ? " (not kept: " + service.Name + " disabled)"
             : "";
    }
}
