/*
 * Holds three XML settings trees in static fields, loaded once by the static constructor: required
 * factory settings (CdmConfig.xml), optional logger settings (CdmLogger.xml) and per-user local
 * settings (CdmLocalSettings.xml), which fall back to an empty tree. The getters read child
 * elements and return the caller's default when a key is absent or a tree failed to load. Only the
 * local tree can be changed: setters edit it in memory and track unsaved changes, and
 * SaveLocalSettings writes the whole tree back. Every public member locks on the type.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using StandardStorage;

namespace CDMLib.PCL {
	internal sealed class Settings {
		// do not change or remove this constants. It is the root element name in the config files.
		private const string RootElement = "CdmConfig";

		private const string LogRootElement = "LogConfig";

		/// <summary>
		/// Root of the factory file; stays null if loading it threw.
		/// </summary>
		private static XElement FactoryRoot = null;

		private static XElement LocalRoot = null;

		private static XElement LoggerRoot = null;

		/// <summary>
		/// Set by any setter call that changed a value and cleared only by SaveLocalSettings.
		/// </summary>
		private static bool Modified = false;

		private static IFile FactorySettingsFile = null;
        private static IFile LoggerSettingsFile = null;
		private static IFolder LocalSettingsFolder = null;

		/// <summary>
		/// Becomes true only if all loading steps complete.
		/// </summary>
		private static readonly bool Initialized = false;

		/// <summary>
		/// The steps run in dependency order: each root loader reads the file or folder field set
		/// just before it. An exception stops the remaining steps and is swallowed, so a missing
		/// factory file leaves the factory root, local folder and local root null.
		/// </summary>
		static Settings() {
			lock (typeof(Settings)) {
				if (Settings.Initialized == false) {
					try {
                        LoggerSettingsFile = GetLoggerSettingsFile();
						// The logger file is optional; without it LoggerRoot stays null.
						if (LoggerSettingsFile != null)
						{
						    LoggerRoot = GetLoggerSettingsRoot();
						}

						FactorySettingsFile = GetFactorySettingsFile();
						FactoryRoot = GetFactorySettingsRoot();

						LocalSettingsFolder = GetLocalSettingsFolder();
						LocalRoot = GetLocalSettingsRoot();
                        Initialized = true;
					}
					catch (Exception e) {
						if (Debugger.IsAttached) {
							Debugger.Break();
						}
					}
				}
			}
		}

		private Settings() {
		}

		/// <summary>
		/// Returns the text of the first direct child named key. A null FactoryRoot throws inside
		/// the try, so callers get defaultValue rather than an exception.
		/// </summary>
		public static string GetFactoryValue(string key, string defaultValue = null) {
			lock (typeof(Settings)) {
				try {
					XElement v = FactoryRoot.Element(key);
					if (v != null) {
						return v.Value;
					}
				}
				catch (Exception e) {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}
			return defaultValue;
		}

		public static string GetLocalValue(string key, string defaultValue = null) {
			lock (typeof(Settings)) {
				try {
					XElement v = LocalRoot.Element(key);
					if (v != null) {
						return v.Value;
					}
				}
				catch (Exception e) {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Reads the nested element key/subKey; a missing level at either depth yields
		/// defaultValue.
		/// </summary>
		public static string GetLocalValueOfSubKey(string key, string subKey, string defaultValue = null) {
			lock (typeof(Settings)) {
				try {
					XElement v = LocalRoot.Element(key);
					if (v != null) {
						XElement s = v.Element(subKey);
						if (s != null) {
							return s.Value;
						}
					}
				}
				catch (Exception e) {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}
			return defaultValue;
		}

		public static string GetLoggerValue(string key, string defaultValue = null) {
			lock (typeof(Settings)) {
				try {
					// Checked explicitly because the logger file is optional.
					if (LoggerRoot != null)
					{
					    XElement element = LoggerRoot.Element(key);
					    if (element != null)
					    {
					        return element.Value;
					    }
					}
				}
				catch (Exception e) {
					if (Debugger.IsAttached) {
						Debugger.Break();
					}
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Overwrites the first child named key or appends a new one; a new key counts as changed
		/// because its original value is null. The result is the accumulated Modified flag, not
		/// just this call's change: setting "a" over "a" returns false only if nothing else changed
		/// since the last save. Unlike the getters, exceptions here reach the caller.
		/// </summary>
		public static bool SetLocalValue(string key, string value) {
			lock (typeof(Settings)) {
				XElement element = LocalRoot.Elements().FirstOrDefault(e => e.Name == key);
				string originalValue = null;
				if (element != null) {
					originalValue = element.Value;
					element.Value = value;
				}
				else {
					LocalRoot.Add(new XElement(key) {
						Value = value
					});
				}
				// ReSharper disable once AssignmentInConditionalExpression
				return Modified |= originalValue != value;
			}
		}

		/// <summary>
		/// Two-level form of the setter for key/subKey, creating whichever level is missing; a
		/// newly created sub-element counts as a change since its original value is null.
		/// </summary>
		public static bool SetLocalValue(string key, string subKey, string value) {
			lock (typeof(Settings)) {
				string originalSubValue = null;
				XElement element = LocalRoot.Elements().FirstOrDefault(e => e.Name == key);
				if (element != null) {
					XElement subElement = element.Elements().FirstOrDefault(e => e.Name == subKey);
					if (subElement != null) {
						originalSubValue = subElement.Value;
						subElement.Value = value;
					}
					else {
						element.Add(new XElement(subKey) {
							Value = value
						});
					}
				}
				else {
					LocalRoot.Add(new XElement(key, new XElement(subKey) {
						Value = value
					}));
				}
				// ReSharper disable once AssignmentInConditionalExpression
				return Modified |= originalSubValue != value;
			}
		}

		public static void SaveLocalSettings() {
			lock (typeof(Settings)) {
				// Replaces the file outright and blocks on the async calls; the whole document is
				// written even when Modified is false.
				using (Stream st = LocalSettingsFolder.CreateFileAsync("CdmLocalSettings.xml", CreationCollisionOption.ReplaceExisting).Result.OpenAsync(StandardStorage.FileAccess.ReadAndWrite).Result) {
					LocalRoot.Document.Save(st);
				}
				Modified = false;
			}
		}

		/// <summary>
		/// Local settings win: the factory value is consulted only when no local element exists,
		/// and defaultValue only when neither exists.
		/// </summary>
		private static string GetValue(string key, string defaultValue = null) {
			return GetLocalValue(key, null) ?? GetFactoryValue(key, defaultValue);
		}

		/// <summary>
		/// Returns null when the folder cannot be resolved; GetLocalSettingsRoot then falls back to
		/// an empty tree.
		/// </summary>
		private static IFolder GetLocalSettingsFolder() {
			try {
			    string localSettingsFolder = OsSpecificGlobal.Instance.GetLocalSettingsFolder();
			    IFolder folder = FileSystem.Current.GetFolderFromPathAsync(localSettingsFolder).Result;
				if (folder != null) {
					Trace.WriteLine("LocalSettingsPath is '" + folder.Path + "'");
					return folder;
				}
				if (Debugger.IsAttached) {
					Debugger.Break();
				}
			}
			catch (Exception e) {
				if (Debugger.IsAttached) {
					Debugger.Break();
				}
			}
			return null;
		}

		/// <summary>
		/// Throws FileNotFoundException when the file is missing, which stops the static
		/// constructor's remaining steps.
		/// </summary>
		private static IFile GetFactorySettingsFile() {
			string appData = OsSpecificGlobal.Instance.GetConfigFilePath();
			IFolder folder = FileSystem.Current.GetFolderFromPathAsync(appData).Result;
			IFile file = null;
			try {
				file = folder.GetFileAsync("CdmConfig.xml").Result;
			}
			catch (Exception e) {
				if (Debugger.IsAttached) {
					Debugger.Break();
				}
			}
			if (file == null) {
				throw new FileNotFoundException("No factory settings file found in " + appData);
			}
			Trace.WriteLine("FactorySettingsPath is '" + file.Path + "'");
			return file;
		}

		/// <summary>
		/// A missing or unreadable logger file yields null instead of an exception.
		/// </summary>
		private static IFile GetLoggerSettingsFile() {
			string appData = OsSpecificGlobal.Instance.GetConfigFilePath();
			IFolder folder = FileSystem.Current.GetFolderFromPathAsync(appData).Result;
			IFile file = null;
			try {
				file = folder.GetFileAsync("CdmLogger.xml").Result;
			}
			catch (Exception e) {
			}
			if (file != null) {
				Trace.WriteLine("LoggerSettingsPath is '" + file.Path + "'");
			}
			return file;
		}

		/// <summary>
		/// Loads the local file if it exists. Any failure, including a parse error rethrown as
		/// FileFormatException, is caught by the outer handler, so the caller gets an empty tree
		/// and a later save overwrites the unreadable file.
		/// </summary>
		private static XElement GetLocalSettingsRoot() {
			try {
				if (LocalSettingsFolder.CheckExistsAsync("CdmLocalSettings.xml").Result == ExistenceCheckResult.FileExists) {
					IFile file = LocalSettingsFolder.GetFileAsync("CdmLocalSettings.xml").Result;
					string uriStr = Path.Combine(LocalSettingsFolder.Path, "CdmLocalSettings.xml");
					try {
						return XDocument.Load(uriStr).Element(RootElement);
					}
					catch (XmlException ex) {
						throw new FileFormatException(new Uri(uriStr), "Error parsing local settings file", ex);
					}
				}
			}
			catch (Exception e) {
				if (Debugger.IsAttached) {
					Debugger.Break();
				}
			}
			// Wrapped in a document because SaveLocalSettings saves LocalRoot.Document, which a
			// detached element would not have.
			XElement root = new XElement(RootElement);
			XDocument document = new XDocument(new object[] { root });
			return document.Element(RootElement);
		}

		/// <summary>
		/// Loads the factory file and requires a &lt;CdmConfig&gt; root; load failures are mapped
		/// to FileNotFoundException or FileFormatException and propagate to the static constructor.
		/// </summary>
		private static XElement GetFactorySettingsRoot() {
			XDocument document;
			string uriStr = FactorySettingsFile.Path;
			try {
				document = XDocument.Load(uriStr);
			}
			catch (FileNotFoundException ex) {
				if (Debugger.IsAttached) {
					Debugger.Break();
				}
				throw new FileNotFoundException("Factory settings file not found", ex.FileName);
			}
			catch (XmlException ex) {
				if (Debugger.IsAttached) {
					Debugger.Break();
				}
				throw new FileFormatException(new Uri(uriStr), "Error parsing factory settings file", ex);
			}
			catch (Exception e) {
				if (Debugger.IsAttached) {
					Debugger.Break();
				}
				throw new FileNotFoundException(e.Message);
			}
			XElement root = document.Element(RootElement);
			if (root == null) {
				if (Debugger.IsAttached) {
					Debugger.Break();
				}
				throw new FileFormatException(new Uri(uriStr), "Expected root element <CdmConfig> not found in factory settings file");
			}
			return root;
		}

		/// <summary>
		/// Same error mapping as the factory loader, but the root must be &lt;LogConfig&gt;.
		/// </summary>
		private static XElement GetLoggerSettingsRoot() {
			XDocument document;
			string uriStr = LoggerSettingsFile.Path;
			try {
				document = XDocument.Load(uriStr);
			}
			catch (FileNotFoundException ex) {
				if (Debugger.IsAttached) {
					Debugger.Break();
				}
				throw new FileNotFoundException("Factory settings file not found", ex.FileName);
			}
			catch (XmlException ex) {
				if (Debugger.IsAttached) {
					Debugger.Break();
				}
				throw new FileFormatException(new Uri(uriStr), "Error parsing factory settings file", ex);
			}
			catch (Exception e) {
				if (Debugger.IsAttached) {
					Debugger.Break();
				}
				throw new FileNotFoundException(e.Message);
			}
			XElement root = document.Element(LogRootElement);
			if (root == null) {
				if (Debugger.IsAttached) {
					Debugger.Break();
				}
				throw new FileFormatException(new Uri(uriStr), "Expected root element <CdmConfig> not found in factory settings file");
			}
			return root;
		}
	}
}
