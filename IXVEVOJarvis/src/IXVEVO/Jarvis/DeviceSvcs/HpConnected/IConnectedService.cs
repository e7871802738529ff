using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;

namespace IXVEVO.Jarvis.DeviceSvcs.HpConnected
{
    /// <summary>
    /// The user's cloud printers and the remote print of a file through the cloud: the file is
    /// uploaded to the user's storage, rendered for the printer and sent to it through its IPP
    /// end point. The program implements it with IXVEVO.HpConnected.ConnectedService.
    /// </summary>
    public interface IConnectedService
    {
        Task<List<ConnectedRemotePrinter>> GetAuthorizedClaimedPrinters(ILogonService logonService);

        Task<string> GetCloudPrinters(ILogonService logonService);

        Task<bool> SelectClaimedPrinterByUuid(ILogonService logonService, string uuid, string serialNumber, Action<ConnectedRemotePrinter> setClaimedPrinter);

        Task UpdateDeviceSettings(ILogonService logonService, ConnectedRemotePrinter remotePrinter);

        Task UpdateDeviceDetailedStatus(ILogonService logonService, ConnectedRemotePrinter remotePrinter);

        Task<StorageLinks> GetApV2Links(ILogonService logonService);

        bool IsCloudScanSupported();

        Task<IConnectedRemoteJob> UploadToStorage(ILogonService logonService, string cloudId, string localFilePath);

        Task<IConnectedRemoteJob> CreateRenderJob(ILogonService logonService, IConnectedRemoteJob remoteJob, ConnectedRemotePrinter remotePrinter, Uri storageUri, bool bOnlyPreview);

        Task<IConnectedRemoteJob> GetRenderJobStatus(ILogonService logonService, IConnectedRemoteJob remoteJob, Uri jobStatusUri);

        Task<IConnectedRemoteJob> DownloadRenderedJob(IConnectedRemoteJob remoteJob, IHPFile fileToSave);

        IIppJobInfo UpdateJobInfoFromRemoteJob(IConnectedRemoteJob remoteJob, IIppJobInfo jobInfo);

        Task<string> InitiateIdentityBootstraping(DeviceDataContract ddc, string postcard);
    }
}
