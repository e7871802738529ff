using System;
using System.Collections.Generic;
using System.Linq;

namespace Gotham_Mac
{
    public class AppArgChosenPrinter
    {
        private string _Name;
        private string _MakeAndModel;
        private string _URL;
        private string _ClientID;

        private static string ChosenPrinterDomain = "hpprintercontrol://";

        /******************************************************************
        Simple check to see if $argURI is something we are supposed to 
        be intrepreting
        ******************************************************************/
        public static Boolean argIsOurs(string argURI)
        {
            Boolean isOurs = false;
            // Contains matches the scheme anywhere in the string, not only at the start, and
            // throws if argURI is null.
            if (argURI.Contains(ChosenPrinterDomain))
            {
                isOurs = true;
            }
            return isOurs;
        }

        /******************************************************************
        Constructor
        ******************************************************************/
        public AppArgChosenPrinter(string argURI)
        {
            ParseURI(argURI);
        }

        // public accessors
        public string Name { get { return _Name; } }
        public string MakeAndModel { get { return _MakeAndModel; } }
        public string URL { get { return _URL; } }
        public string ClientID { get { return _ClientID; } }

        public string Description()
        {
            // Fields that are null are left out, so the output may begin with ", " when Name is
            // missing.
            String desc = "";
            if (_Name != null)
            {
                desc += ("Name=" + Name);
            }
            if (_MakeAndModel != null)
            {
                desc += (", MakeAndModel=" + MakeAndModel);
            }
            if (_URL != null)
            {
                desc += (", DeviceUrl=" + URL);
            }
            if (_ClientID != null)
            {
                desc += (", ClientID=" + ClientID);
            }

            return desc;
        }

        /******************************************************************
        Parse the $argURI into preset "fields"
        ******************************************************************/
        private void ParseURI(string argURI)
        {
            if (argIsOurs(argURI))
            {
                Int32 preFixLen = ChosenPrinterDomain.Count() + 1;
                string localString = argURI.Substring(preFixLen);
                // Values are not URL-decoded, so an encoded '&' or '=' stays as written.
                string[] splitArgList = localString.Split('&');

                _Name = this.ExtractValue(splitArgList, "Name=");
                _MakeAndModel = this.ExtractValue(splitArgList, "MakeAndModel=");
                _URL = this.ExtractValue(splitArgList, "DeviceUrl=");
                _ClientID = this.ExtractValue(splitArgList, "ClientID=");

            }
        }

        /********************************************************************** 
        Find the given $prefixString in $splitArgList.  If the $splitArgList is like
            {"abc=123", "def=456"}
        and the given $prefixString is "abc=", then this method will return "123"
        **********************************************************************/
        private string ExtractValue(string[] splitArgList, string prefixString)
        {
            string foundValue = null;
            foreach (string arg in splitArgList)
            {
                // Contains rather than StartsWith, so "Name=" also matches "ModelName=x"; the last
                // matching entry wins.
                if (arg.Contains(prefixString))
                {
                    string[] equalSplit = arg.Split(new char[] { '=' }, 2);
                    if (equalSplit.Count() > 1)
                    {
                        foundValue = equalSplit[1];
                    }
                }
            }// foreach
            return foundValue;
        }
    }// class AppArgChosenPrinter


    public static class AppArgs
    {
        /******************************************************************
        ruh-roh;  internal state... but just class-wide cache of app args
        ******************************************************************/
        static List<string> gAppArgsList;

        /******************************************************************
        Find any arglist elements that match "hpprintercontrol://"
        Return AppArgChosenPrinter instance if there is something there.
        ******************************************************************/
        public static AppArgChosenPrinter GetAppArgFor_hpprintercontrol()
        {
            AppArgChosenPrinter chosenPrinterArgs = null;

            // appArgsArray looks like an array but its really an ILlist, so we convert to an arry:
            var appArgsList = AppArgsAsList();
            // No break, so if several arguments carry the scheme the last one is used; null when
            // none does.
            foreach (var arg in appArgsList)
            {
                if (AppArgChosenPrinter.argIsOurs(arg))
                {
                    chosenPrinterArgs = new AppArgChosenPrinter(arg);
                }

            }
            return chosenPrinterArgs;
        }

        /******************************************************************
        NSProcessInfo.ProcessInfo.Arguments is an ILIST, so here we
        are abstracting away that detail and converting it a cached list of
        strings that give us some other data structre affordances
        ******************************************************************/
        public static List<string> AppArgsAsList()
        {
            // Read once and cached for the process lifetime, so later calls return the same list
            // instance.
            if (gAppArgsList == null)
            {
                // its a converted "array", but not immediately usable as one
                // see :  https://forums.xamarin.com/discussion/102238/inherit-from-nsdictionary
                var argsArray = new Foundation.NSProcessInfo();
                gAppArgsList = argsArray.Arguments.ToList<string>();
            }

            return gAppArgsList;
        }

    }// class AppArgs
}// namespace Gotham_Mac
