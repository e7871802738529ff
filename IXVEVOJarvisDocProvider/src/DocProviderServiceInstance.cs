/*
 * Base for the doc service instances. It sends doc additions and removals to the set that the
 * subclass exposes as ResultDocSet, and it serves docs to the instance's web view. When the web
 * view is created, it registers an interception handler, keeps the returned base URL and stamps a
 * Uri on each current doc. Handler requests are decoded back to a set id and a doc id, and the
 * handler answers with that doc's media type and stream.
 */
using System;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.WebViewCore;

namespace IXVEVO.Jarvis.DocProvider
{
    public abstract class DocProviderServiceInstance : ServiceInstance
    {
        const string DocProviderWebviewRequestInterceptionHandlerId = "doc_provider";

        string _baseUrl;

        internal DocProviderServiceInstance(Service service) : this(service, DocProvider.DocSetManager.InternalInstance)
        {
        }   

        internal DocProviderServiceInstance(Service service, IDocSetManager docSetManager) : base(service)
        {
            DocSetManager = docSetManager ?? throw new ArgumentNullException(nameof(docSetManager));
        }

        internal IDocSetManager DocSetManager { get; }

        public abstract DocSet ResultDocSet { get; }

        public void AddDoc(IDoc doc)
        {
            ResultDocSet?.AddDoc(doc);
            // This runs even when ResultDocSet is null or no web view exists yet; in those cases
            // SetDocUri leaves Uri unchanged.
            SetDocUri(doc);
        }

        public void RemoveDoc(string docId)
        {
            ResultDocSet?.RemoveDoc(docId);
        }

        protected override void OnWebViewCreated(IJWebView webView)
        {
            base.OnWebViewCreated(webView);
            // Until this assignment _baseUrl is null, so docs added earlier get their Uri only in
            // the loop below.
            _baseUrl = webView.RegisterInterceptionHandler(DocProviderWebviewRequestInterceptionHandlerId, OnDocRequested);

            if (ResultDocSet == null)
            {
                return;
            }

            foreach (var doc in ResultDocSet.Docs)
            {
                SetDocUri(doc);
            }
        }

        protected override void OnWebViewRemoving(IJWebView webView)
        {
            base.OnWebViewRemoving(webView);
            webView.UnregisterInterceptionHandler(DocProviderWebviewRequestInterceptionHandlerId);
        }

        JWebViewDataSource OnDocRequested(string resource)
        {
            var (docSetId, docId) = DocProviderResourceFormatter.Decode(resource);
            // The set is looked up by the decoded id, not taken from ResultDocSet, so any
            // registered set can be served; an unknown doc throws DocNotFoundException from
            // GetDoc.
            var doc = DocSetManager.GetDocSet(docSetId).GetDoc(docId);
            return new JWebViewDataSource
            {
                ContentType = doc.MediaType,
                DataStream = doc.GetStream().GetAwaiter().GetResult()
            };
        }

        void SetDocUri(IDoc doc)
        {
            var docSetId = ResultDocSet?.Id;
            if (docSetId != null && _baseUrl != null)
            {
                doc.Uri = DocProviderResourceFormatter.Encode(_baseUrl, docSetId, doc.Id);
            }
        }
    }
}
