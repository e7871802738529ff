/*
 * Reads a file that holds a plist inside other content and cuts out the text from the first
 * "<plist" to the last "</plist>". It strips characters XML forbids, loads the result with
 * XmlDocument, then pairs each key with the element after it in the dicts at
 * plist/dict/array/dict/array/dict. ForceTLS, IPAddress and ResourcePath are copied into
 * AirPrintProfile's static fields, and the file is deleted. Callers read those fields after
 * Getpayload returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using AppKit;
using System.Text.RegularExpressions;

namespace PrintOnTheGo
{
	/// <summary>
	/// Static fields shared process-wide; each successful Getpayload overwrites them.
	/// </summary>
	public class AirPrintProfile
	{
		public static bool ForceTLS;
		public static string IPAddress;
		public static string ResourcePath;
	}

	public class ProfileHandler
	{
        private string CleanInvalidXmlChars(string text)
        {
            // From xml spec valid chars:
            // #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]
            // any Unicode character, excluding the surrogate blocks, FFFE, and FFFF.
            string re = @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]";
            // Surrogates are kept out of the negated class so valid pairs survive. The two
            // lookaround alternatives remove a high surrogate with no low after it and a low
            // surrogate with no high before it.
            return Regex.Replace(text, re, "");
        }
        public void Getpayload(string filePath)
        {
            string fileUnCleanData = File.ReadAllText(filePath);
            // For "junk<plist>…</plist>junk", startIndex is 4 and the slice ends just after the
            // last closing tag. If either marker is missing, Substring or LoadXml throws, and the
            // file is neither parsed nor deleted.
            int startIndex = fileUnCleanData.IndexOf("<plist");
            int endIndex = fileUnCleanData.LastIndexOf("</plist>") + "</plist>".Length;
            string fileData = fileUnCleanData.Substring(startIndex, endIndex - startIndex);
            var profileData = new XmlDocument();
            profileData.LoadXml(CleanInvalidXmlChars(fileData));
			string xPath = "plist/dict/array/dict/array/dict";
            XmlNodeList nodes = profileData.SelectNodes(xPath);
            Dictionary<string, string>  dict = new Dictionary<string, string>();
			// Declared outside the loops, so each value element takes the most recent key seen.
			string key = "";
            foreach (XmlNode node in nodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
					
                    if (childNode.Name == "key")
                    {
						key = childNode.InnerText;
                    }
                    else
                    {
						// Boolean plist elements such as <true/> have empty text, so the element
						// name "true" or "false" becomes the value.
						var value = childNode.InnerText != "" ? childNode.InnerText : childNode.Name;
						// Add throws ArgumentException if the same key appears twice across any of
						// the matched dicts.
						dict.Add(key, value);
                    }
                }
            }
			// The indexer throws KeyNotFoundException if the profile lacks any of the three keys.
			AirPrintProfile.ForceTLS = BoolValue(dict["ForceTLS"]);
			AirPrintProfile.IPAddress = dict["IPAddress"];
			AirPrintProfile.ResourcePath = dict["ResourcePath"];
			
			// Deletion happens only after parsing and all three lookups succeed.
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
				System.Console.WriteLine("File deleted.");
			} else{System.Console.WriteLine("File not found");}

        }

		/// <summary>
		/// Case-insensitive, so "TRUE" is accepted; any other text throws InvalidCastException.
		/// </summary>
		public bool BoolValue(string value)
        {
		    switch (value.ToLower())
		    {
		        case "true":
		            return true;
		        case "false":
		            return false;
		        default:
		            throw new InvalidCastException(
		                "You can't cast that value to a bool!");
		    }
		}
	}
}
