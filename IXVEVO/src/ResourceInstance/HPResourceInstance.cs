using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using HPResourceInstance.Abstractions;
using HPResourceInstance;

namespace IXVEVO.ResourceInstance
{
	public class HPResourceInstance: IResourceInstance
	{
		ResourceManager _resourceManager;

		string _language;
		string _region;
		CultureInfo _culture;
        public string AssetsFolder { get; set; }

		#region Initialization

		/// <summary>
		/// Initialize with the default module name then the app assembly
		/// </summary>
		/// <param name="moduleName">Module name.</param>
		/// <param name="moduleAssembly">Module assembly.</param>
	    public void Initialize(string moduleName, Assembly moduleAssembly, string language = null)
		{
			//ensure initialized only once. no reason to do more than once.
			if (_resourceManager != null)
				return;

			// Manage arguments. It's a custom resource manager, dont need a moduleID
			if (string.IsNullOrEmpty(moduleName))
				throw new ArgumentException(nameof(moduleName));

			// Checked only after the single-initialization guard, so later calls with bad
			// arguments are silently ignored.
			if (moduleAssembly == null)
				throw new ArgumentException(nameof(moduleAssembly));

			// This is the language supposed to be used. On some platform this
			// is sadly set at process first initialization and I could not find a way for process to re-take it. 
			// I take here the culture info language instead. That way, app can set right values by itself.
			_language = language == null ? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName : language;
            // The system region is kept unless the language forces one below. Only the "zh" case
            // consults it.
            _region = RegionInfo.CurrentRegion.TwoLetterISORegionName;  
			//Ensure it respects RFC 5646
			if (_language.Equals("ar"))
				_region = "SA";
            else if (_language.Equals("ca"))
                _region = "ES";
            else if (_language.Equals("cs"))
                _region = "CZ";
            else if (_language.Equals("da"))
                _region = "DK";
            else if (_language.Equals("de"))
                _region = "DE";
            else if (_language.Equals("el"))
                _region = "GR";
            else if (_language.Equals("es"))
				_region = "ES";
            else if (_language.Equals("fi"))
                _region = "FI";
            else if (_language.Equals("fr"))
                _region = "FR";
            else if (_language.Equals("he"))
				_region = "IL";
			else if (_language.Equals("hr"))
				_region = "HR";
            else if (_language.Equals("hu"))
                _region = "HU";
			else if (_language.Equals("id"))
				_region = "ID";
			else if (_language.Equals("it"))
				_region = "IT";
			else if (_language.Equals("ja"))
				_region = "JP";
            else if (_language.Equals("ko"))
                _region = "KR";
            else if (_language.Equals("nb"))
				_region = "NO";
			else if (_language.Equals("nl"))
				_region = "NL";
			else if (_language.Equals("pl"))
				_region = "PL";
			else if (_language.Equals("pt"))
				_region = "BR";
			else if (_language.Equals("en"))
				_region = "US";
			else if (_language.Equals("ro"))
				_region = "RO";
			else if (_language.Equals("ru"))
				_region = "RU";
			else if (_language.Equals("sl"))
				_region = "SI";
            else if (_language.Equals("sv"))
                _region = "SE";
            else if (_language.Equals("th"))
				_region = "TH";
			else if (_language.Equals("tr"))
				_region = "TR";
			else if (_language.Equals("zh"))
			{
				// Hong Kong and Macau use the TW resources and Singapore uses CN. Other regions
				// pass through as-is.
				if (_region.Equals("HK") || _region.Equals("MO"))
					_region = "TW";
				else if (_region.Equals("SG"))
					_region = "CN";
			}

			// For example, "pt" always becomes "pt-BR", whatever the system region. An unsupported
			// combination makes the CultureInfo constructor throw.
			string fullString = _language + "-" + _region;

			// Creates the culture.
			_culture = new CultureInfo(fullString);

			// Create resource manager to use.
			_resourceManager = new ResourceManager(moduleName, moduleAssembly);
		}
		
		public void Initialize(Assembly moduleAssembly, string relativePath, object caller)
		{
            // Without an assembly, relativePath is used as the module name, which the overload
            // below then rejects with ArgumentException because the assembly is null.
            string moduleName = moduleAssembly == null ? relativePath : moduleAssembly.GetName().Name + relativePath;
            Initialize(moduleName, moduleAssembly);
		}

		#endregion

		#region IResourceInstance implementation

		/// <summary>
		/// Gets the string with error handling
		/// </summary>
		/// <returns>The string.</returns>
		/// <param name="resourceId">Resource identifier.</param>
	    public string GetString(string resourceId)
		{
			// ResourceManager returns null for a missing key, so a null result means the id is
			// absent, not an exception.
			string result = null;
			if (_resourceManager != null && !string.IsNullOrEmpty(resourceId))
			{
				try
				{
					// Ids may use '/' as a separator, while resource names use '.', so "a/b" is
					// looked up as "a.b".
					result = _resourceManager.GetString(resourceId.Contains("/") ? resourceId.Replace('/', '.') : resourceId, _culture);
				}
				catch (Exception e)
				{
					throw new ArgumentException(resourceId + " not found. Please verify the ID and the ResourceModule.", e);
				}
			}
			else
			{
				// This is also thrown when GetString is called before Initialize.
				throw new ArgumentException("Either resourceManager is null, or the resourceId is null or empty. Please verify the ID and the ResourceModule.");
			}
			return result;
		}

		/// <summary>
		/// Gets the URI of an image to display on xaml
		/// </summary>
		/// <returns>The image URI.</returns>
		/// <param name="imageName">Image name.</param>
		public Uri GetImageUri(string imageName)
		{
			// An empty name is rejected because the relative Uri would point nowhere.
			if (string.IsNullOrEmpty(imageName))
				throw new ArgumentException(); 
			return new Uri(imageName, UriKind.Relative);
		}

		#endregion
	}
}
