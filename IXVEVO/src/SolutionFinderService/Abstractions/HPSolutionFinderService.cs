/*
 * Declares a service that finds and launches solutions for device problems. It maps device status
 * values and SfsRequest kinds to strings, checks whether a status has a solution, fetches the
 * solutions for a device (optionally only localized ones), and launches one. IStatus,
 * IDeviceStatusInfo and ISfsSolution describe the data passed in and returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.SysUtils;

namespace IXVEVO.SolutionFinderService.Abstractions
{
    /// <summary>
    /// None is 0 and the default, so an unset request reads as None. The semicolon after the
    /// closing brace adds nothing.
    /// </summary>
    public enum SfsRequest
    {
        None,
        PrintJobStuckInQueue,
        SpoolerServiceNotRunning,
    };

    public interface IStatus
    {
        int State { get; set; }
        StatusType StateReasons { get; set; }
    }

    public interface IDeviceStatusInfo
    {
        string DisplayName { get; set; }
        string ModelName { get; set; }
        string SerialNumber { get; set; }
        string ServiceId { get; set; }
        string ProductNumber { get; set; }
        StatusType Status { get; set; }
        string FirmwareVersion { get; set; }
        bool IsNetworkConnected { get; set; }
    }

    public interface ISfsSolution
    {
        string Title { get; set; }
        string Description { get; set; }
        string Uri { get; set; }
        string UriType { get; set;}
        string SolutionType { get; set; }        
        string LanguageCode { get; set; }

        /// <summary>
        /// log is optional and defaults to null.
        /// </summary>
        bool LaunchSolution(IHPLauncher launcher, ILogHelper log = null);
    }

    public interface ISolutionFinderService
    {
        string SfsRequestUri { get; }
        string SfsLaunchUri { get; }

        string LangCode { get; set; }
        string CountryCode { get; set; }

        /// <summary>
        /// Both maps have only getters, so callers can add or change entries through the returned
        /// dictionaries but cannot replace the dictionaries themselves.
        /// </summary>
        Dictionary<StatusType, string> StatusMap { get; }
        Dictionary<SfsRequest, string> RequestMap { get; }

        bool IsSolutionAvailable( StatusType status);

        bool LaunchSolution(ISfsSolution sfsSolution);
        /// <summary>
        /// These overloads mirror the GetSolutions pair below, one without and one with an
        /// SfsRequest.
        /// </summary>
        Task<bool> LaunchSolution(IDeviceStatusInfo device, bool solutionsOnly, bool localizedOnly);
        Task<bool> LaunchSolution(IDeviceStatusInfo device, SfsRequest request, bool solutionsOnly, bool localizedOnly);

        Task<List<ISfsSolution>> GetSolutions(IDeviceStatusInfo device, bool solutionsOnly, bool localizedOnly, bool launchIfOnlyOne);
        Task<List<ISfsSolution>> GetSolutions(IDeviceStatusInfo device, SfsRequest request, bool solutionsOnly, bool localizedOnly, bool launchIfOnlyOne);
    }
}
