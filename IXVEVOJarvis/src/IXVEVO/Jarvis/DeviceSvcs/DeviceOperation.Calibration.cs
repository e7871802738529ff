/*
 * Calibration and pen-alignment operations of DeviceOperation: the Ledm ones read and write XML
 * resources through _services.Ledm and _services.Protocol, and the Cdm one posts JSON through
 * _services.Cdm. SetCalibrationState returns a path that can serve as the sessionUri of the
 * manual-pattern methods. GetManualSupportedPatterns reads each row's choices from that session
 * document, and SetManualSelectedPatterns writes the choices in UserSelection back into a fresh
 * copy of the same document and stores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial class DeviceOperation
    {
        #region Calibration

        public async Task<PenAlignmentMode> GetPenAlignmentMode(DeviceDataContract device)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmCalibrationState).ConfigureAwait(false);
            // Unknown is passed as the fallback when AlignmentMode cannot be read as a
            // PenAlignmentMode.
            return HPLedmHandler.ParseEnum(HPLedmHandler.Value(doc, "AlignmentMode"), PenAlignmentMode.Unknown);
        }

        public async Task<PenCalibrationState> GetCalibrationState(DeviceDataContract device)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmCalibrationState).ConfigureAwait(false);
            // Error is the fallback here, so an unreadable state reads as a failure rather than as
            // a neutral value.
            return HPLedmHandler.ParseEnum(HPLedmHandler.Value(doc, "CalibrationState"), PenCalibrationState.Error);
        }

        /// <summary>
        /// PUTs the state into the session's (or the printer's) calibration resource; a printer
        /// that starts a job for it answers its address as Location.
        /// </summary>
        public async Task<string> SetCalibrationState(DeviceDataContract device, PenCalibrationState state, string sessionUri = null)
        {
            // Without a session the printer's own calibration state resource is changed.
            string path = string.IsNullOrEmpty(sessionUri) ? DeviceResourcePaths.LedmCalibrationState : sessionUri;
            // Reading first means the PUT carries the whole current document with only
            // CalibrationState changed; no document gives null and nothing is sent.
            XDocument doc = await _services.Ledm.GetDocument(device, path).ConfigureAwait(false);
            if (doc == null)
            {
                return null;
            }
            HPLedmHandler.SetValue(doc.Root, "CalibrationState", state.ToString());
            // Serialised without indentation, as UTF-8 bytes, for the request body.
            var body = Encoding.UTF8.GetBytes(doc.ToString(SaveOptions.DisableFormatting));
            var result = await _services.Protocol.SendAsync(device, "PUT", path, DeviceResourcePaths.XmlContentType, body).ConfigureAwait(false);
            if (!result.IsSuccess)
            {
                return null;
            }
            // An absolute Location is cut to its path and query so it can be used as a
            // device-relative path; a relative one is kept as given; no Location, or one that does
            // not parse, returns the path that was PUT.
            return result.Headers.TryGetValue("Location", out string jobUri) && Uri.TryCreate(jobUri, UriKind.RelativeOrAbsolute, out Uri uri)
                ? (uri.IsAbsoluteUri ? uri.PathAndQuery : jobUri) : path;
        }

        /// <summary>
        /// Reads the rows of the manual alignment page from the calibration session: each Row has
        /// a RowLabel and the PatternId elements to choose from.
        /// </summary>
        public async Task<bool> GetManualSupportedPatterns(DeviceDataContract device, string sessionUri, Action<List<RowPatterns>> setPatterns)
        {
            if (string.IsNullOrEmpty(sessionUri))
            {
                return false;
            }
            XDocument doc = await _services.Ledm.GetDocument(device, sessionUri).ConfigureAwait(false);
            // Each PatternId value is trimmed so surrounding whitespace in the XML does not end up
            // in the Id.
            var rows = HPLedmHandler.Elements(doc?.Root, "Row").Select(row => new RowPatterns
            {
                RowLabel = HPLedmHandler.Value(row, "RowLabel"),
                ChoicesList = HPLedmHandler.Elements(row, "PatternId").Select(p => new PatternIdentifier { Id = p.Value.Trim() }).ToList(),
            }).ToList();
            // No rows means failure, and setPatterns is then not called.
            if (rows.Count == 0)
            {
                return false;
            }
            setPatterns?.Invoke(rows);
            return true;
        }

        public async Task<bool> SetManualSelectedPatterns(DeviceDataContract device, string sessionUri, List<RowPatterns> patterns)
        {
            if (string.IsNullOrEmpty(sessionUri) || patterns == null)
            {
                return false;
            }
            XDocument doc = await _services.Ledm.GetDocument(device, sessionUri).ConfigureAwait(false);
            var rows = HPLedmHandler.Elements(doc?.Root, "Row").ToList();
            foreach (var row in rows)
            {
                // Rows are matched to the caller's patterns by RowLabel; a row with no match or no
                // chosen Id keeps its current SelectedPatternId.
                var chosen = patterns.FirstOrDefault(p => p.RowLabel == HPLedmHandler.Value(row, "RowLabel"));
                if (chosen?.UserSelection?.Id != null)
                {
                    HPLedmHandler.SetValue(row, "SelectedPatternId", chosen.UserSelection.Id);
                }
            }
            // rows.Count is checked first, so nothing is PUT when the session has no rows.
            return rows.Count > 0 && await _services.Ledm.PutDocument(device, sessionUri, doc).ConfigureAwait(false);
        }

        public async Task<bool> PerfromCdmPenAlignment(DeviceDataContract device, CalibrationType calibrationType)
        {
            // The enum name is camel-cased before being sent as calibrationType.
            var result = await _services.Cdm.Post(device, DeviceResourcePaths.CdmCalibrate,
                new JObject { ["calibrationType"] = CamelCase(calibrationType.ToString()) }).ConfigureAwait(false);
            return result.IsSuccess;
        }

        #endregion
    }
}
