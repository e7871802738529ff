/*
 * Exposes data-collection operations to web view callers as promise-style plugin methods, each
 * backed by DataCollectionService.Shared. Every bridge entry point wraps its PluginCall in a
 * PluginCallAdapter and forwards to an overload that does the work. Options are decoded from the
 * call data into option classes whose constructors trim and validate tree fields. Filter results
 * come back through a callback, are serialized into a camelCase JSON array, and are resolved as an
 * object with a "results" field. Extension methods turn filter errors and HTTP responses into
 * JSObject values.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.Jarvis.WebViewCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using static IXVEVO.Jarvis.DataCollection.DataCollectionService;
using System.Net.Http;

namespace IXVEVO.Jarvis.DataCollection.Plugin {
	/// <summary>
	/// Each operation has two overloads: the PluginMethod one the bridge invokes with a raw
	/// PluginCall, and one taking a PluginCallAdapter, whose virtual Success and Error methods can
	/// be overridden.
	/// </summary>
	[NativePlugin(null)]
	public class DataCollection : WebViewCore.Plugin {
    
		[PluginMethod("promise")]
		public async Task invalidateCache(PluginCall call) {
			await this.invalidateCache(new PluginCallAdapter(call));
		}

		/// <summary>
		/// Clears the service cache synchronously, then resolves the call with no payload.
		/// </summary>
		public async Task invalidateCache(PluginCallAdapter call) {
			DataCollectionService.Shared.InvalidateCache();
			await call.Success();
		}

		[PluginMethod("promise")]
		public async Task isDataAllowed(PluginCall call) {
			await this.isDataAllowed(new PluginCallAdapter(call));
		}

		public async Task isDataAllowed(PluginCallAdapter call) {
			// Json.NET uses the parameterized constructor because these option classes have none
			// without parameters. A null result is reported as a decoding error.
			IsDataAllowedOptions options = call.Data.ToObject<IsDataAllowedOptions>();

			if (options == null) {
				await call.Error("Unexpected decoding error");
				return;
			}

			DataCollectionService.ControlledData.DataAllowedResult result = await DataCollectionService.Shared.IsDataAllowed(
				options.DataCategory,
				options.FilterMetadata
			);

			// The "result" field holds the success value, the ToJson(false) output of a
			// ValveFilterError, or the message of any other exception. If the result is neither
			// subtype, resultObj stays null and Success is called with null.
			JSObject resultObj = null;

			if (result is DataCollectionService.ControlledData.DataAllowedResult.Success) {
				resultObj = new JSObject().Put("result", result.GetSuccessValue());
			}

			else if (result is DataCollectionService.ControlledData.DataAllowedResult.Failure) {

				Exception error = ((DataCollectionService.ControlledData.DataAllowedResult.Failure)result).GetErrorValue();
				if (error is ValveFilterError) {
					resultObj = new JSObject().Put("result", ((ValveFilterError)error).ToJson(false));
				} else {
					resultObj = new JSObject().Put("result", error.Message);
				}

			}

			await call.Success(resultObj);

		}

		[PluginMethod("promise")]
		public async Task filterCDMTrees(PluginCall call) {
			await this.filterCDMTrees(new PluginCallAdapter(call));
		}

		public async Task filterCDMTrees(PluginCallAdapter call) {
			try {
				FilterCDMTreesOptions options = call.Data.ToObject<FilterCDMTreesOptions>();

				if (options == null) {
					await call.Error("Unexpected decoding error");
					return;
				}

				// The call is resolved from inside the callback through HandleFilterResults, not
				// when this await returns.
				await DataCollectionService.Shared.FilterCDMTrees(
					options.CdmObjects, options.FilterMetadata, async filterResults => {
						await this.HandleFilterResults(filterResults, call);
					});
			} catch (Exception e) {
				await call.Error("Invalid Options: $" + e.Message, e);
			}
		}

		[PluginMethod("promise")]
		public async Task filterLEDMTrees(PluginCall call) {
			await this.filterLEDMTrees(new PluginCallAdapter(call));
		}

		public async Task filterLEDMTrees(PluginCallAdapter call) {
			try {
				FilterLEDMTreesOptions options = call.Data.ToObject<FilterLEDMTreesOptions>();

				if (options == null) {
					await call.Error("Unexpected decoding error");
					return;
				}

				await DataCollectionService.Shared.FilterLEDMTrees(
					options.LedmObjects, options.FilterMetadata, async filterResults => {
						await this.HandleFilterResults(filterResults, call);
					});
			} catch (Exception e) {
				// Unlike the CDM path, only the message is passed here, not the exception.
				await call.Error("Invalid Options: $" + e.Message);
			}
		}

		private async Task HandleFilterResults<T>(ResultType<T>[] filterResults, PluginCallAdapter call) {
			JSArray results = await this.GetSerializedResults(filterResults);
			await call.Success(this.CreateFilterTreeResult(results));
		}

		/// <summary>
		/// Skips successes whose value is null and failures that are not a ValveFilterError, so the
		/// array can be shorter than the input. For example, a real success, a null success and a
		/// generic failure produce a one-element array.
		/// </summary>
		private async Task<JSArray> GetSerializedResults<T>(ResultType<T>[] results) {
			JSArray json = new JSArray();
			foreach (ResultType<T> result in results) {
				if (result is ResultType<T>.Success) {
					T resultObj = ((ResultType<T>.Success)result).GetSuccessValue();
					if (resultObj != null) {
						// The camelCase resolver turns a property such as Tree into the key "tree"
						// in the output.
						JsonSerializer serializer = new JsonSerializer();
						serializer.ContractResolver = new CamelCasePropertyNamesContractResolver();
						JObject resultJson = JObject.FromObject(resultObj, serializer);
						json.Add(new JSObject(resultJson));
					}
				}

				else if (result is ResultType<T>.Failure) {

					Exception error = ((ResultType<T>.Failure)result).GetErrorValue();
					if (error is ValveFilterError) {
						JArray errorTarget = json;
						errorTarget.Add(await ((ValveFilterError)error).ToJSObject());
					}
				}
			}
			return json;
		}

		private JSObject CreateFilterTreeResult(JSArray resultObjects) {
			return new JSObject().Put("results", resultObjects);
		}



	}

	/// <summary>
	/// Rejects null, "" and whitespace-only values such as "   " with an ArgumentException whose
	/// ParamName is the given name.
	/// </summary>
	class FilterOptions {
		public void ThrowOnEmpty(string value, string name) {
			if (String.IsNullOrWhiteSpace(value)) {
				throw new ArgumentException("Parameter cannot be empty or null. ", name);
			}
		}
	}

	class IsDataAllowedOptions : FilterOptions {

		public string DataCategory { get; set; }
		public DataCollectionService.ValveControllerMetaData FilterMetadata { get; set; }

		public IsDataAllowedOptions(string dataCategory, DataCollectionService.ValveControllerMetaData filterMetadata) {
			this.DataCategory = dataCategory;
			this.FilterMetadata = filterMetadata;
		}
	}

	class FilterCDMTreesOptions : FilterOptions {
		public CDMObject[] CdmObjects { get; set; }
		public DataCollectionService.ValveControllerMetaData FilterMetadata { get; set; }

		public FilterCDMTreesOptions(CDMObject[] cdmObjects, DataCollectionService.ValveControllerMetaData filterMetadata) {
			// Each object is trimmed in place before it is checked, so " a " is stored as "a"
			// while "  " becomes empty and is rejected. A null Tree or TreeGun throws at Trim
			// before the check runs.
			foreach (CDMObject obj in cdmObjects) {
				obj.Tree = obj.Tree.Trim();
				obj.TreeGun = obj.TreeGun.Trim();
				this.ThrowOnEmpty(obj.Tree, "Tree");
				this.ThrowOnEmpty(obj.TreeGun, "TreeGun");
			}
			this.CdmObjects = cdmObjects;
			this.FilterMetadata = filterMetadata;
		}
	}

	class FilterLEDMTreesOptions : FilterOptions {
		public LEDMObject[] LedmObjects { get; set; }
		public DataCollectionService.ValveControllerMetaData FilterMetadata { get; set; }

		public FilterLEDMTreesOptions(LEDMObject[] ledmObjects, DataCollectionService.ValveControllerMetaData filterMetadata) {
			// Uses the same trim-then-check order as the CDM options, applied to Tree and
			// ResourceUri.
			foreach (LEDMObject obj in ledmObjects) {
				obj.Tree = obj.Tree.Trim();
				obj.ResourceUri = obj.ResourceUri.Trim();
				this.ThrowOnEmpty(obj.Tree, "Tree");
				this.ThrowOnEmpty(obj.ResourceUri, "ResourceUri");
			}
			this.LedmObjects = ledmObjects;
			this.FilterMetadata = filterMetadata;
		}
	}

	static class ExtensionsMethods {
		/// <summary>
		/// Runs ToJson(false) on the thread pool and wraps its output in a JSObject.
		/// </summary>
		public static async Task<JSObject> ToJSObject(this ValveFilterError error) {
			return await Task.Run(() => {
				return new JSObject(error.ToJson(false));
			});
		}

		/// <summary>
		/// The status is stored as its numeric code, for example 404. The body is read in full as a
		/// string and added only when Content is non-null.
		/// </summary>
		public static async Task<JSObject> ToJSObject(this HttpResponseMessage response) {
			JSObject jsObject = new JSObject();
			jsObject.Put("statusCode", (int)response.StatusCode);

			if (response.Content != null) {
				string content = await response.Content.ReadAsStringAsync();
				jsObject.Put("body", content);
			}

			return jsObject;
		}
	}

	/// <summary>
	/// Forwards Data, Success and Error unchanged to the wrapped PluginCall.
	/// </summary>
	public class PluginCallAdapter {
		private readonly PluginCall pluginCall;

		public PluginCallAdapter(PluginCall pluginCall) {
			this.pluginCall = pluginCall;
		}

		public virtual Task Error(string msg, Exception ex = null) {
			return this.pluginCall.Error(msg, ex);
		}

		public JSObject Data => this.pluginCall.Data;

		public virtual Task Success(JSObject data) {
			return this.pluginCall.Success(data);
		}

		public virtual Task Success() {
			return this.pluginCall.Success();
		}
	}
}
