/*
 * Exposes doc-set operations to a web view as promise-style plugin methods: reading a doc set,
 * reading a document's content as base64, and adding or removing documents in a service instance's
 * result doc set. Each public method parses call.Data into an options object and validates it
 * through shared helpers. A helper that finds a problem resolves the call itself and returns null,
 * so the caller just stops. Failures resolve the promise with an errorType and reason object
 * instead of rejecting it. Results go through one camel-case, unindented Json serializer built in
 * the constructor and are wrapped in a JSObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.DocProvider.FileSystem;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.WebViewCore;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    [NativePlugin]
    public class DocProvider : WebViewCore.Plugin
    {
        private readonly IDocSetManager _docSetManager;
        private readonly IServiceManager _serviceManager;
        private readonly Newtonsoft.Json.JsonSerializer _jsonSerializer;

        /// <summary>
        /// The serializer is created once and reused for every response; its camel-case resolver
        /// turns a property such as DocSetId into docSetId for the JS side.
        /// </summary>
        public DocProvider(IDocSetManager docSetManager, IServiceManager serviceManager)
        {
            _docSetManager = docSetManager;
            _serviceManager = serviceManager;
            _jsonSerializer =
                Newtonsoft.Json.JsonSerializer.Create(new Newtonsoft.Json.JsonSerializerSettings
                {
                    Formatting = Newtonsoft.Json.Formatting.None,
                    ContractResolver = new Newtonsoft.Json.Serialization
                        .CamelCasePropertyNamesContractResolver()
                });
        }

        /// <summary>
        /// The parameterless form binds to the managers' process-wide Instance objects.
        /// </summary>
        public DocProvider() : this(DocSetManagerActive.Instance, ServiceRouting.ServiceManager.ServiceManagerActive.Instance)
        {
        }

        [PluginMethod("promise")]
        public async Task GetDocSet(PluginCall call)
        {
            // A null result means the helper has already resolved the call with an error, so
            // returning here keeps the call from being resolved a second time.
            var docSetId = await ValidateAndGetDocSetId(call);
            if (docSetId == null)
                return;

            var docSet = _docSetManager.GetDocSet(docSetId);
            await call.Success(CreateJsObject(docSet));
        }

        [PluginMethod("promise")]
        public async Task GetResultDocSet(PluginCall call)
        {
            // When no service instance is found, or it has no result doc set, the call resolves
            // with an empty success.
            if (TryGetDocProviderServiceInstance(out var serviceInstance))
            {
                var docSet = serviceInstance.ResultDocSet;
                if (docSet != null)
                {
                    await call.Success(CreateJsObject(docSet));
                }
            }

            await call.Success();
        }

        [PluginMethod("promise")]
        public async Task GetDocData(PluginCall call)
        {
            var returnDoc = new DocData();
            var docSetId = await ValidateAndGetDocSetId(call);
            if (docSetId == null)
                return;

            var docSet = _docSetManager.GetDocSet(docSetId);
            // ValidateDocId reads docId from the same call.Data, so one payload carries both
            // docSetId and docId.
            var docId = await ValidateDocId(call, docSet);
            if (docId == null)
                return;

            var doc = docSet.GetDoc(docId);
            returnDoc.DocId = doc.Id;
            returnDoc.DocSetId = docSet.Id;

            // A read failure is reported as DocNotFound, with CRLF pairs replaced by spaces so the
            // reason stays on one line.
            try
            {
                returnDoc.Data = await GetBase64DocData(doc);
            }
            catch (Exception e)
            {
                await ReturnError(DocProviderErrorType.DocNotFound, e.Message.Replace("\r\n", " "), call);
                return;
            }

            await call.Success(CreateJsObject(returnDoc));
        }

        /// <summary>
        /// Error or success is not based on whether the list's doc was removed
        /// or not but whether the list were valid or not.
        /// </summary>
        [PluginMethod("promise")]
        public async Task RemoveDocsFromResultDocSet(PluginCall call)
        {
            if (TryGetDocProviderServiceInstance(out var serviceInstance))
            {
                // The result doc set is looked up again in the manager by its id, and ids are
                // checked against that instance.
                var docSetId = serviceInstance.ResultDocSet?.Id;
                if (docSetId != null)
                {
                    var docSet = _docSetManager.GetDocSet(docSetId);
                    var docIds = await ValidateDocIds(call, docSet);
                    if (docIds == null)
                        return;

                    // Every id must exist in the set before anything is removed, so a request with
                    // one unknown id removes nothing.
                    if (docIds.Any(docId => docSet.Docs.All(p => p.Id != docId)))
                    {
                        await ReturnError(DocProviderErrorType.DocNotFound, "docId not found in docSet", call);
                        return;
                    }

                    foreach (var docId in docIds)
                    {
                        serviceInstance.RemoveDoc(docId);
                    }
                }
            }

            // Also reached when there is no service instance or no result doc set, which resolves
            // as a success.
            await call.Success();
        }

        [PluginMethod("promise")]
        public async Task AddDocToResultDocSet(PluginCall call)
        {
            // Checks run in order: payload, fileName, mediaType, data. The first failure is
            // returned, and each one is typed DocSetNotFound.
            var newDocData = ((JToken)call.Data).ToObject<NewDocData>();
            if (newDocData == null)
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "docSetId is null", call);
                return;
            }

            if (string.IsNullOrWhiteSpace(newDocData.FileName))
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "fileName is not set", call);
                return;
            }

            if (string.IsNullOrWhiteSpace(newDocData.MediaType))
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "mediaType is not set", call);
                return;
            }

            if (string.IsNullOrWhiteSpace(newDocData.Data))
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "data is not set", call);
                return;
            }

            byte[] dataBuffer;
            // Convert.FromBase64String throws FormatException on malformed input. The caller gets
            // a fixed message, and the exception detail goes only to the log.
            try
            {
                dataBuffer = Convert.FromBase64String(newDocData.Data);
            }
            catch (Exception e)
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "data is not a valid base64 string", call);
                Log.E("DocProvider", e.Message, e);
                return;
            }

            if (TryGetDocProviderServiceInstance(out var serviceInstance))
            {
                // The document is built from the decoded bytes held in memory. The object returned
                // to JS is that new document, serialized in camel case.
                var newDoc = new InMemoryDoc(newDocData.FileName, newDocData.MediaType, dataBuffer);
                serviceInstance.AddDoc(newDoc);
                await call.Success(CreateJsObject(newDoc));
            }
            else
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "result docSet is not available", call);
            }
        }

        [PluginMethod("promise")]
        public async Task AddDocsToResultDocSet(PluginCall call)
        {
            // NewDocPathList has no JsonProperty attributes, so the JSON key "newDocsPaths" binds
            // through Newtonsoft's case-insensitive name match.
            var newDocPaths = ((JToken)call.Data).ToObject<NewDocPathList>();
            if (newDocPaths == null)
            {
                await ReturnError(DocProviderErrorType.DocNotFound, "docSetId is null", call);
                return;
            }

            if (newDocPaths.NewDocsPaths == null || newDocPaths.NewDocsPaths.Count == 0)
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "docPath is required", call);
                return;
            }

            // Collects one "path: reason " entry per failed path. For example, if "a.pdf" loads
            // and "b.pdf" fails, only "b.pdf: <reason> " is recorded.
            string error = string.Empty;
            // Looks up the file-system service type here, not the base DocProviderServiceInstance.
            if (this.TryGetDocProviderServiceInstance<FileSystemDocSourceServiceInstance>(
                out var serviceInstance))
            {
                foreach (var path in newDocPaths.NewDocsPaths)
                {
                    HPFile newDoc;
                    try
                    {
                        newDoc = await HPFile.FromPathAsync(path);
                        // Path.GetExtension keeps the leading dot, so "a.pdf" gives a MediaType of
                        // ".pdf". Size is the file length in bytes.
                        newDoc.MediaType = Path.GetExtension(path);
                        newDoc.Size = (ulong)new FileInfo(path).Length;
                    }
                    catch (Exception ex)
                    {
                        // Probing the path with File.GetAttributes yields a file-system reason,
                        // such as a missing file. If the probe succeeds, the original exception
                        // message is used instead. A failed path does not stop the loop.
                        error += $"{path}: {CatchExceptionsOnFile(in path) ?? ex.Message} ";
                        continue;
                    }

                    serviceInstance.AddDoc(newDoc);
                }
            }
            else
            {
                error = "result docSet is not available";
            }

            // Any accumulated message makes the whole call an error, but paths that loaded have
            // already been added to the result set.
            if (error.IsEmpty())
            {
                await call.Success(CreateJsObject(serviceInstance.ResultDocSet));
            }
            else
            {
                await ReturnError(DocProviderErrorType.DocNotFound, error, call);
            }
        }

        private static async Task<string> GetBase64DocData(IDoc doc)
        {
            // The stream is disposed after copying. The seek rewinds it so the whole content is
            // encoded whatever its position, which requires a seekable stream; Stream.Seek throws
            // NotSupportedException otherwise.
            using var stream = await doc.GetStream();
            stream.Seek(0, SeekOrigin.Begin);
            return Convert.ToBase64String(stream.StreamToByteArray());
        }

        /// <summary>
        /// Returns null when the attributes can be read, which tells the caller to fall back to its
        /// own exception message.
        /// </summary>
        private string CatchExceptionsOnFile(in string path)
        {
            try
            {
                File.GetAttributes(path);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return null;
        }

        /// <summary>
        /// A null payload is reported as DocNotFound and a blank id as DocSetNotFound. The id must
        /// match an existing doc set by ordinal, case-sensitive string equality.
        /// </summary>
        private async Task<string> ValidateAndGetDocSetId(PluginCall call)
        {
            var options = ((JToken)call.Data).ToObject<DocSetOptions>();
            if (options == null)
            {
                await ReturnError(DocProviderErrorType.DocNotFound, "docSetId is null", call);
                return null;
            }

            if (string.IsNullOrWhiteSpace(options.DocSetId))
            {
                await ReturnError(DocProviderErrorType.DocSetNotFound, "docSetId is not set", call);
                return null;
            }

            if (_docSetManager.DocSets.Any(p => p.Id.Equals(options.DocSetId)))
            {
                return options.DocSetId;
            }

            await ReturnError(DocProviderErrorType.DocSetNotFound, "The specified docSet was not found", call);
            return null;
        }

        /// <summary>
        /// Uses the same checks as the doc-set helper, but against the given set's documents, and
        /// every failure is typed DocNotFound.
        /// </summary>
        private async Task<string> ValidateDocId(PluginCall call, DocSet docSet)
        {
            var options = ((JToken)call.Data).ToObject<DocInDocSetOptions>();
            if (options == null)
            {
                await ReturnError(DocProviderErrorType.DocNotFound, "docId is null", call);
                return null;
            }

            if (string.IsNullOrWhiteSpace(options.DocId))
            {
                await ReturnError(DocProviderErrorType.DocNotFound, "docId is not set", call);
                return null;
            }

            if (!docSet.Docs.Any(p => p.Id.Equals(options.DocId)))
            {
                await ReturnError(DocProviderErrorType.DocNotFound, "docId not found on docSet", call);
                return null;
            }

            return options.DocId;
        }

        /// <summary>
        /// Every id must exist in the set; the first unknown id ends validation with an error. The
        /// list is returned as given, duplicates included.
        /// </summary>
        private async Task<IReadOnlyList<string>> ValidateDocIds(PluginCall call, DocSet docSet)
        {
            var options = ((JToken)call.Data).ToObject<DocsOptions>();
            if (options == null)
            {
                await ReturnError(DocProviderErrorType.DocNotFound, "docIds is null", call);
                return null;
            }

            if (options.DocIds == null || !options.DocIds.Any())
            {
                await ReturnError(DocProviderErrorType.DocNotFound, "docIds is empty", call);
                return null;
            }

            foreach (var optionsDocId in options.DocIds)
            {
                if (!docSet.Docs.Any(p => p.Id.Equals(optionsDocId)))
                {
                    await ReturnError(DocProviderErrorType.DocNotFound, "docId not found on docSet", call);
                    return null;
                }
            }

            return options.DocIds;
        }

        /// <summary>
        /// Errors resolve the promise as a success, so the JS side must test for an errorType field
        /// to detect a failure.
        /// </summary>
        private async Task ReturnError(DocProviderErrorType type, string reason, PluginCall call)
        {
            await call.Success(new JSObject().Put("errorType", type.GetDescription())
                .Put("reason", reason));
        }

        /// <summary>
        /// Property names follow the shared serializer's camel-case resolver.
        /// </summary>
        private JSObject CreateJsObject(object managedObject)
        {
            return new JSObject(JObject.FromObject(managedObject, _jsonSerializer));
        }

        private bool TryGetDocProviderServiceInstance(out DocProviderServiceInstance serviceInstance)
        {
            return this.TryGetDocProviderServiceInstance<DocProviderServiceInstance>(out serviceInstance);
        }
    }
}
