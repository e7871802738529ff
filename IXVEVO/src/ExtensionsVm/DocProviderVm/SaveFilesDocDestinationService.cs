/*
 * A document destination service with id "SaveDocs" that writes the source documents into a folder
 * the user picks. The service hands its file system and log helper to each instance it creates.
 * Launch presents the instance, and with no documents it closes as Completed at once. Otherwise it
 * opens a folder picker on the UI thread, writes every document through DocProviderFileService and
 * records the sent ids. It then closes as Completed, or as ServiceError when an exception reaches
 * the catch. The Close override adds the Closed state after the base close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs;

namespace IXVEVO.ExtensionsVm.DocProviderVm
{
    public class SaveFilesDocDestinationService : DocDestinationService
    {
        private readonly IHPFileSystem _fileSystem;
        private readonly ILogHelper _logHelper;

        public SaveFilesDocDestinationService(IHPFileSystem fileSystem, ILogHelper logHelper) : base("SaveDocs")
        {
            _fileSystem = fileSystem;
            _logHelper = logHelper;
        }

        public override ServiceInstance Create()
        {
            return new SaveFilesDocDestinationServiceInstance(this, _fileSystem, _logHelper);
        }
    }

    public class SaveFilesDocDestinationServiceInstance : DocDestinationServiceInstance
    {

        private readonly IHPFileSystem _fileSystem;
        private readonly ILogHelper _logHelper;

        public SaveFilesDocDestinationServiceInstance(Service service, IHPFileSystem fileSystem, ILogHelper logHelper)
            : base(service)
        {
            _fileSystem = fileSystem;
            _logHelper = logHelper;
        }

        /// <summary>
        /// async void: the caller resumes before the folder is picked. A failure while picking or
        /// sending closes the instance with ServiceError.
        /// </summary>
        public override async void Launch(Dictionary<string, object> serviceLaunchOptions, TransitionType? transitionType, object parent, IServicePresentationDelegate servicePresentationDelegate)
        {
            base.Launch(serviceLaunchOptions, transitionType, parent, servicePresentationDelegate);

            _logHelper?.LogInfo(LogLevel.Information, "SaveFilesDocDestinationServiceInstance Save Files!!", false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/SaveFilesDocDestination.cs", "Launch");
            UpdateState(ServiceInstanceState.Presenting);


            // A null SourceDocSet, null Docs or an empty list all take this branch. The instance
            // closes before the exit is logged.
            if (SourceDocSet?.Docs == null || !SourceDocSet.Docs.Any())
            {
                Close(ServiceClosedReason.Completed);
                _logHelper?.LogExit("Empty SourceDocSet", false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/SaveFilesDocDestination.cs", "Launch");
                return;
            }


            try
            {
            // The pick-and-send delegate is awaited, so the Completed close below runs only after
            // every file has been written.
            await AsyncUiContext.Default.ExecuteOnUiThread(async () =>
            {
                var picker = _fileSystem.CreateFilePicker("Sss");
                var res = await picker.PickFolder(FilePickerLocation.Music);

                var docsService = new DocProviderFileService();
                // A null result means no folder was chosen; then nothing is sent or recorded as
                // sent, but the service still closes as Completed.
                if (res != null)
                {
                    // Documents are written in list order. A later document whose file name, or id
                    // when it has none, matches an earlier one replaces that file.
                    await docsService.SendFilesToDestination(res.Token, SourceDocSet.Docs);

                    // Ids are recorded as sent only once the files have been sent.
                    foreach (var sourceDoc in SourceDocSet.Docs)
                    {
                        AddSentDocId(sourceDoc.Id);
                    }
                }
            });

            Close(ServiceClosedReason.Completed);
            _logHelper?.LogExit("Success", false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/SaveFilesDocDestination.cs", "Launch");
            }
            catch (Exception ex)
            {
                _logHelper?.LogExit("Failed: " + ex.Message, false, "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/DocProviderVm/SaveFilesDocDestination.cs", "Launch");
                Close(ServiceClosedReason.ServiceError);
            }
        }

        /// <summary>
        /// Every exit path of Launch calls Close, so the empty, success and error paths all end in
        /// the Closed state.
        /// </summary>
        public override void Close(ServiceClosedReason reason, bool closeServiceStack = false, Dictionary<string, object> resultData = null)
        {
            base.Close(reason, closeServiceStack, resultData);
            UpdateState(ServiceInstanceState.Closed);
        }
    }
}
