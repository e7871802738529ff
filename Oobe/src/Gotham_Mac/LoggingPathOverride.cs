/*
 * Forces the logging library to use a given base path by setting its static state through
 * reflection. Apply rejects a blank path and, if settings are given, puts them into
 * LogHelperSingleton. It then writes the path to a writable Basepath property and tries a list of
 * candidate property and field names, so whichever of them the Logging type has gets the value.
 */
using System;
using System.Reflection;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DevSettings;

namespace Gotham_Mac
{
    internal static class LoggingPathOverride
    {
        public static void Apply(IDeveloperSettings devSettings, string forcedBasePath)
        {
            if (string.IsNullOrWhiteSpace(forcedBasePath))
                throw new ArgumentNullException("forcedBasePath");

            if (devSettings != null)
            {
                TrySetStatic(typeof(LogHelperSingleton), "DevSettings", devSettings);
            }

            var t = typeof(Logging);
            var pi = t.GetProperty("Basepath", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (pi != null && pi.CanWrite)
            {
                pi.SetValue(null, forcedBasePath);
            }

            TrySetStatic(t, "Basepath", forcedBasePath);
            TrySetStatic(t, "_basepath", forcedBasePath);
            TrySetStatic(t, "basepath", forcedBasePath);
            TrySetStatic(t, "<Basepath>k__BackingField", forcedBasePath);
            TrySetStatic(t, "_logBasePath", forcedBasePath);
            TrySetStatic(t, "LogBasePath", forcedBasePath);
        }

        /// <summary>
        /// Uses a writable static property of that name if there is one, otherwise a static field.
        /// A name that matches neither is skipped without error.
        /// </summary>
        private static void TrySetStatic(Type t, string name, object value)
        {
            var p = t.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (p != null && p.CanWrite)
            {
                p.SetValue(null, value);
                return;
            }
            t.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(null, value);
        }
    }
}
