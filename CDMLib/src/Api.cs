using CDMLib.PCL;
using Manatee.Json;
using Pdsmq.PCL;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CDMLib
{
    /// <summary>
    /// Facade over one buffered client whose lifecycle is tracked by a counter: 0 means stopped, 1
    /// means started, and any other value is reported as a mismatched Startup/Shutdown pairing.
    /// </summary>
    public class Api
    {
        private static readonly LogHelper Log = new LogHelper(typeof(Api).FullName);

        private BufferedClient _client;
        private int _counter = 0;

        /// <summary>
        /// Get opt-in track for categories (default, analytics, logging, tracing)
        /// </summary>
        private Dictionary<string, bool> _optedIn = new Dictionary<string, bool> { };

        /// <summary>
        /// Sets the OS-specific implementation used by the library
        /// </summary>
        internal Api(IOsSpecific osSpecific)
        {
            try
            {
                OsSpecificGlobal.Instance = osSpecific;
            }
            catch (Exception e)
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();

            }
        }

        /// <summary>
        /// Set the simple opt-in track for category:
        /// default is always sent and replaced by settings of category if exist for it.
        /// </summary>
        /// <param name="userHasOptedIn"></param>
        /// <param name="category"></param>
        public async Task SetUserOptInAsync(bool userHasOptedIn, string category = "default")
        {
            await Task.Run(() =>
            {
                // The opt-in work runs on a thread-pool thread, so the settings store must
                // tolerate calls off the caller's thread.
                using (Log.DebugMethod(String.Format("userHasOptedIn for {0} ='{1}'", category, userHasOptedIn)))
                {
                    try
                    {
                        Settings.SetLocalValue("UserOptIn", category, userHasOptedIn.ToString());
                        Settings.SaveLocalSettings();
                        // The in-memory map is updated only after the save succeeds, so a failed
                        // save leaves tracking for this category unchanged.
                        _optedIn[category] = userHasOptedIn;
                    }
                    catch (Exception e)
                    {
                        Log.Error("Fail to save settings:");
                        Log.Error(e);
                        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                    }
                }
            });
        }

        /// <summary>
        /// Get the simple opt-in track for category:
        /// default is a common value which is replaced by settings of category if it exists.
        /// </summary>
        /// <param name="category"></param>
        public async Task<bool> GetUserOptInAsync(string category = "default")
        {
            return await Task.Run(() =>
            {
                using (Log.DebugMethod(category ?? ""))
                {
                    // A missing stored value reads as "false", so a category is opted out until
                    // the user opts in.
                    var optedInText = Settings.GetLocalValueOfSubKey("UserOptIn", category, null) ?? "false";
                    var optedIn = false;
                    try
                    {
                        // Convert.ToBoolean accepts "True"/"False" in any case, which matches what
                        // bool.ToString() wrote; any other text falls back to false.
                        optedIn = Convert.ToBoolean(optedInText);
                    }
                    catch (FormatException e)
                    {
                        Log.Warn("Unable to parse UserOptIn setting '" + optedInText + "' as bool:");
                        Log.Warn(e);
                        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                    }
                    return optedIn;
                }
            });
        }

        private async Task InitializeSettingsAsync()
        {
            await Task.Run(() =>
            {
                // read from local storage so when Build the cache is init
                Settings.GetLocalValue("AuthenticationToken", string.Empty);
            });
        }

        /// <summary>
        /// Should be called during App-Startup. App-chosen unique name of the application for
        /// which this module is being enabled
        /// </summary>
        /// <param name="appName"></param>
        public async Task StartupAsync(string appName)
        {
            try
            {
                await InitializeSettingsAsync();

                // The trace text records the counter value on entry.
                using (Log.TraceMethod(String.Format("appName: " + "{0}" + ", Counter: " + "{1}", appName, _counter)))
                {
                    // A second Startup without a Shutdown is logged and ignored, so the first
                    // client stays in use.
                    if (_counter != 0)
                    {
                        Log.Error("Invalid state {0}", _counter);
                    }
                    else
                    {
                        // create the http client to be used for sending data, etc
                        _client = new BufferedClient();
                        await _client.Startup();
                        // The counter moves to 1 only after the client has started; if Startup
                        // throws, the state stays 0 and events are rejected.
                        _counter += 1;
                    }
                }
            }
            catch (Exception e)
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
            }
        }

        public async Task TrackCustomEventAsync(JsonObject e, string gun, string category = "default")
        {
            using (Log.TraceMethod())
            {
                try
                {
                    // Events are accepted only between a successful Startup and Shutdown; at any
                    // other time they are logged and dropped.
                    if (_counter == 1)
                    {
                        // Only categories set through SetUserOptInAsync in this instance are in
                        // the map, so a category never set here is treated as opted out even if a
                        // stored setting says true.
                        if (_optedIn.ContainsKey(category) && _optedIn[category])
                        {
                            if (_client != null)
                            {
                                _client.QueueJson(new CdmEvent(e, gun));
                                await Task.Delay(0);
                                return;
                            }
                            Log.Error("Invalid JSONObject event! Null, empty or without schema");
                            return;
                        }

                        Log.Debug("Event opted out for category=" + category);
                        return;

                    }

                    Log.Error("Mismatched Startup/Shutdown calls {0}", _counter);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

        }

        /// <summary>
        /// <para>Should be called during App-Shutdown. Give the module a chance to send any final data</para>
        /// <para>timeout is in milliseconds</para>
        /// </summary>
        /// <param name="timeoutMsec"></param>
        public async Task ShutdownAsync(int timeoutMsec = 10000)
        {
            try
            {
                using (Log.TraceMethod("timeoutMsec: " + timeoutMsec + " Counter: " + _counter))
                {
                    if (_counter == 1)
                    {
                        if (_client != null)
                        {
                            await _client.ShutdownAsync(timeoutMsec);
                        }

                        // The counter drops even when the client is null, so a later Startup can
                        // build a new client.
                        _counter -= 1;
                        return;

                    }
                    Log.Error("Invalid state {0}" + (_counter > 1 ? ". Too many calls to Startup" : ". Call Startup first"), _counter);
                }
            }
            catch (Exception e)
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();

            }
        }

        /// <summary>
        /// Returns the system information provided by the OS-specific implementation as JSON.
        /// </summary>
        /// <returns></returns>
        public JsonObject GetSystemInformation()
        {
            try
            {
                using (Log.TraceMethod())
                {
                    return OsSpecificGlobal.Instance.GetSysInfo().ToJson();
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                // Any failure reading system information gives an empty object rather than an
                // exception.
                return new JsonObject();
            }
        }
    }
}
