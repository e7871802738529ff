/*
 * Builds a JSON parameter string that holds the current image as a base64 JPEG data URI and a
 * language code. SetImageData stores the image statically, and each read of JsParamScript
 * serializes both afresh, so the result reflects the latest image and the device's current
 * language and region. Unsupported language codes fall back to "en".
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using IXVEVO.Jarvis.Definitions;
using Foundation;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionsVm.ScanCapture.Utils
{
    public class PhotoEditorTools
    {
        static string _jsParamScript;
        private static readonly string _imageDataPrefix = "data:image/jpeg;base64,";
        private static readonly string[] SupportedLangCodes = new[] {
            "ar", "bg", "ca", "cs", "da", "de", "el", "en", "es", "et", "fi", "fr", "he", "hr", "hu", "id", "it", "ja", "ko", "lt",
            "lv", "nb", "nl", "pl", "pt", "ro", "ru", "sk", "sl", "sv", "th", "tr", "zh-Hans", "zh-Hant" };

        static string _imageData;
        internal static string ImageData
        {
            get
            {
                return _imageData;
            }
            set
            {
                // Null is ignored, so SetImageData(null) keeps the previous image.
                if (value != null)
                {
                    _imageData = value;
                }
            }
        }

        internal static string JsParamScript
        {
            get
            {
                var sessionParam = new
                {
                    langId = GetLangId(), // make dynamic based on locale
                    image = _imageDataPrefix + ImageData
                };

                // Rebuilt on every read, so a value stored through the setter is replaced by the
                // next get.
                _jsParamScript = string.Empty;
                string str = JsonConvert.SerializeObject(sessionParam);
                if (!string.IsNullOrEmpty(str))
                {
                    _jsParamScript = str;
                }

                return _jsParamScript;
            }
            set => _jsParamScript = value;
        }

        public static string GetJSParamScript()
        {
            return JsParamScript;
        }

        public static void SetImageData(String imageData)
        {
            ImageData = null;
            ImageData = imageData;
        }

        /// <summary>
        /// Always returns a code from SupportedLangCodes. For example, language "zh" with region
        /// "hk" becomes "zh-Hant", while "zh" with region "US" stays "zh", is not in the list and
        /// becomes "en".
        /// </summary>
        private static string GetLangId()
        {
            var systemInfo = new Jarvis.SysUtils.SystemInfo();
            string langCode = systemInfo.GetCurrentLanguage();
            string regionCode = systemInfo.GetCurrentRegion().ToUpper();
            string chineseLangCode = string.Empty;

            // English in these regions uses "en"; for Chinese the region picks Traditional (TW, HK, MO) or
            // Simplified (CN, SG) script.
            switch (regionCode)
            {
                case "GB":
                case "US":
                case "BR":
                    if (langCode?.StartsWith("en") == true)
                    {
                        chineseLangCode = "en";
                    }
                    break;
                case "TW":
                case "HK":
                case "MO":
                    if (langCode == "zh")
                    {
                        chineseLangCode = "zh-Hant";
                    }
                    break;
                case "CN":
                case "SG":
                    if (langCode == "zh")
                    {
                        chineseLangCode = "zh-Hans";
                    }
                    break;
                default:
                    break;
            }

            if (!string.IsNullOrEmpty(chineseLangCode))
            {
                langCode = chineseLangCode;
            }

            // The match is exact and case-sensitive, so any code not listed in exactly this form
            // also yields "en".
            if (!SupportedLangCodes.Contains(langCode))
            {
                return "en";
            }

            return langCode;
        }
    }
}
