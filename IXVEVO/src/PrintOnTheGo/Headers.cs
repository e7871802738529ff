/*
 * Builds the one-entry NSDictionary header values that RESTRequester.AddHeader merges into each
 * request. The static fields are evaluated once, when the class is first used, so the OS version,
 * language and model are captured at that moment and never refreshed. SystemInfo reads the values
 * from Foundation and from RoamInstaller's system model lookup.
 */
using System;
using Foundation;
using IXVEVO.ExtensionsVm.Conventions;

namespace PrintOnTheGo
{
	public static class Headers
	{
		public static NSDictionary os = new NSDictionary("x-header-os", "macOS");
		public static NSDictionary osVersion = new NSDictionary("x-header-os-version", SystemInfo.osVersion());
		public static NSDictionary language = new NSDictionary("Accept-Language", SystemInfo.languageCode());
		public static NSDictionary apikey = new NSDictionary("x-apikey", CommonConventionsPerServer.Singleton.ROAM_APIKEY);
		public static NSDictionary osModel = new NSDictionary("x-header-model", SystemInfo.osModel());
		public static NSDictionary contentTypeApplicationJSON = new NSDictionary("Content-Type", "application/json");
        
        public static class SystemInfo
		{
            public static String osVersion()
			{ 
                var os = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
				// Gives a dotted triple such as "13.4.1".
				return string.Format("{0}.{1}.{2}",os.Major,os.Minor,os.PatchVersion);
            }

            public static String languageCode()
            {
                // Takes the user's first preferred language, for example "en-US".
                return NSLocale.PreferredLanguages[0];
            }

            public static String osModel()
            {
                var installer = new RoamInstaller("");
                var systemModelInfo = installer.GetSystemModelName();
                if (!string.IsNullOrEmpty(systemModelInfo))
                {
                    // Expects "label: value" text and returns the second piece of the split on ":
                    // ", so "Name: ABC" yields "ABC".
                    return systemModelInfo.Split(new String[]{ ": " }, StringSplitOptions.None)[1];
                }
                // Null when the installer reports no model text.
                return null;
            }
        }

	}
}
