/*
 * Reads the OS major and minor version once, when the class loads, and combines them into one
 * integer for comparison.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using IXVEVO.Jarvis.SysUtils;

namespace Gotham_Mac
{
    public static class SysUtils
    {
        public static int OsMajorVersion = (Int32)NSProcessInfo.ProcessInfo.OperatingSystemVersion.Major;
        public static int OsMinorVersion = (Int32)NSProcessInfo.ProcessInfo.OperatingSystemVersion.Minor;

        public static int GetOsVersion()
        {
            // For example, version 10.15 gives 10 * 100 + 15 = 1015.
            return OsMajorVersion * 100 + OsMinorVersion;
        }
    }
}
