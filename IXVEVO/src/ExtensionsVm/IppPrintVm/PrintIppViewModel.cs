/*
 * Chooses the starting print settings for an IPP print view model. It first builds each option
 * collection from the saved printer capabilities and fixed mappings, then picks one entry in each
 * collection. Media size, media type, print quality, color mode and duplex each try the claimed
 * printer's default first, then the last saved setting, then the first entry in the collection.
 * Color mode, duplex and copies also let CustomPrintArguments replace the printer default. Every
 * selection reads the collection's Count and First, so the collections must be filled before any
 * selection is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using IXVEVO.ExtensionsVm.IppPrintVm.Commands;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DevicesDefinitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.SmartAppChimera.Interfaces.Abstractions;
using Resx = IXVEVO.ExtensionsVm.IppPrintVm.Resources.Properties.Resources;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    /// <summary>
    /// View model for print ipp extension.
    /// </summary>
    public partial class PrintIppViewModel : global::IXVEVO.ExtensionViewModels.CommonUi.BindableBase
    {
        /// <summary>
        /// This method provides a common way to set all the defaults for the variables in use by this model from various places.
        /// The idea behind this API is to put the logic to determine from where to get the default values from in one place, rather than overloading the logic in all methods that need it across the model.
        ///
        /// Please note that more complex default collections, that are not used directly by the modelView themselves, but which are used by the underlying controller need to continue to follow their existing logic.
        /// </summary>
        /// <returns>True if Settings were available.</returns>
        public async Task<bool> SetDefaults()
        {
            _logger?.LogEnter(nameof(SetDefaults));
            // Stays false unless both LastSavedSettings and its LastPrintSettings exist. When no
            // settings were saved, nothing is built or selected and false is returned.
            bool boReturn = false;

            if (null != LastSavedSettings)
            {
                _logger?.LogInfo("LastSavedSettings not null");
                // The media size, type and source collections are built only from saved
                // capabilities. When those capabilities are null, these CreateCollection calls are
                // skipped and the three collections keep whatever they already held.
                if (null != LastSavedSettings.LastPrinterCapabilites)
                {
                    _supportedMediaSizes.CreateCollection(MediaSizeCollection, LastSavedSettings?.LastPrinterCapabilites?.MediaSizesSupported);
                    // The same supported-size list fills both MediaSizeCollection and
                    // DefaultMediaSizeCollection.
                    _supportedMediaSizes.CreateCollection(DefaultMediaSizeCollection, LastSavedSettings?.LastPrinterCapabilites?.MediaSizesSupported);
                    _supportedMediaTypes.CreateCollection(MediaTypeCollection, LastSavedSettings?.LastPrinterCapabilites?.MediaTypesSupported);
                    _supportedMediaSources.CreateCollection(MediaSourceCollection, LastSavedSettings?.LastPrinterCapabilites?.MediaSourcesSupported, MediaColReady);
                }

                // These collections are built whether or not capabilities were saved. The private
                // pickup collection is also given the current device.
                _supportedPhotoSizes.CreateCollection(PhotoSizeCollection);
                _printQualityMapping.CreateCollection(PrintQualityCollection);
                _colorModeMapping.CreateCollection(ColorModeCollection);
                _orientationMapping.CreateCollection(OrientationCollection);
                _borderLessModeMapping.CreateCollection(BorderLessOptionCollection);
                _privatePickupMapping.CreateCollection(PrivatePickupOptionCollection, RemotePrintHelper.CurrentDevice);


                // plex stays null unless the claimed settings list at least one input bin. If they
                // do, the supported plex list of the first bin is passed to the duplex collection.
                List<string> plex = null;

                if (_claimedPrinterSettings?.print_supported_settings != null)
                {
                    if (_claimedPrinterSettings?.print_supported_settings?.input_bins?.input_bin?.Count >= 1)
                    {
                        plex = _claimedPrinterSettings?.print_supported_settings?.input_bins.input_bin[0].plex_supported.plex;
                    }
                }

                _duplexPrintingMapping.CreateCollection(DuplexPrintingCollection, plex);

                _rangePrintingMapping.CreateCollection(RangePrintingCollection);
                _fitPageMapping.CreateCollection(FitPageCollection);

                // Selection runs only with saved print settings. The saved IDs below are read
                // without further null checks, so LastPrintSettings must be non-null inside this
                // block.
                if (null != LastSavedSettings.LastPrintSettings)
                {
                    _logger?.LogInfo("LastPrintSettings not null");

                    _logger?.LogInfo(() => $"PrivatePickupOptionCollection count is {PrivatePickupOptionCollection?.Count}");

                    if (MediaSizeCollection.Count > 0)
                    {
                        // The printer's default media size name wins. The saved MediaSizeId is
                        // used only when that name is null or empty.
                        string defaultMediaSize = _claimedPrinterSettings?.print_default_settings?.input_bins?.input_bin_default?.default_media_combination?.media_size_name;
                        if (string.IsNullOrEmpty(defaultMediaSize))
                        {
                            defaultMediaSize = LastSavedSettings.LastPrintSettings.MediaSizeId;
                        }

                        var mediaResult = from t in MediaSizeCollection
                                          where t.IppIdentifier.Equals(defaultMediaSize)
                                          select t;
                        // DefaultIfEmpty replaces an empty match with the first entry, so a size
                        // the collection lacks still gives a selection. Example: a default of "a4"
                        // with a collection holding only "letter" and "legal" selects "letter".
                        MediaSize = (from t in mediaResult.DefaultIfEmpty(MediaSizeCollection.First())
                                     select t).First();
                        _logger?.LogInfo(() => "MediaSize - " + MediaSize?.IppIdentifier, LogLevel.Verbose);
                    }

                    // Set the private pickup option if there is one in the list.
                    if (PrivatePickupOptionCollection.Count > 0)
                    {
                        _logger?.LogInfo(() => $"IsCloudPullSupported : {RemotePrintHelper.CurrentDevice?.IsCloudPullSupported}");
                        _logger?.LogInfo(() => $"IsCloudPullEnabled : {RemotePrintHelper.CurrentDevice?.IsCloudPullEnabled}");
                        _logger?.LogInfo(() => $"IsCloudPullSettable : {RemotePrintHelper.CurrentDevice?.IsCloudPullSettable}");

                        var currentDevice = RemotePrintHelper.RemotePrinter;

                        // With cloud pull enabled, the option is shown but cannot be changed. With
                        // cloud pull settable, it is shown and can be changed. Both branches
                        // require IsCloudPullSupported to be true, treat a null device as
                        // unsupported, and preselect the first option.
                        if ((RemotePrintHelper.CurrentDevice?.IsCloudPullSupported ?? false) && true == RemotePrintHelper.CurrentDevice?.IsCloudPullEnabled)
                        {
                            PrivatePickupOptionAvailable = true;
                            PrivatePickupOptionEnable = false;
                            PrivatePickupOption = PrivatePickupOptionCollection[0];
                        }
                        else if ((RemotePrintHelper.CurrentDevice?.IsCloudPullSupported ?? false) && true == RemotePrintHelper.CurrentDevice?.IsCloudPullSettable)
                        {
                            PrivatePickupOptionAvailable = true;
                            PrivatePickupOptionEnable = true;
                            PrivatePickupOption = PrivatePickupOptionCollection[0];
                        }
                        else
                        {
                            // Only availability and enablement are cleared here.
                            // PrivatePickupOption keeps its previous value.
                            PrivatePickupOptionAvailable = false;
                            PrivatePickupOptionEnable = false;
                        }
                        _logger?.LogInfo(() => $"PrivatePickupOptionAvailable : {PrivatePickupOptionAvailable}");
                    }
                    else
                    {
                        // An empty private pickup collection hides the option in the same way as
                        // an unsupported device.
                        PrivatePickupOptionAvailable = false;
                        PrivatePickupOptionEnable = false;
                    }

                    // Photo size, orientation, borderless mode, range and fit page use no saved or
                    // printer default. Each starts at the first entry of its collection.
                    if (PhotoSizeCollection.Count > 0)
                    {
                        PhotoSize = PhotoSizeCollection.First();
                        _logger?.LogInfo(() => "PhotoSize - " + PhotoSize.IppIdentifier.ToString(), LogLevel.Verbose);
                    }

                    if (MediaTypeCollection.Count > 0)
                    {
                        // Follows the same order as media size: the printer's default type name,
                        // then the saved MediaTypeId, then the first entry.
                        string defaultMediaType = _claimedPrinterSettings?.print_default_settings?.input_bins?.input_bin_default?.default_media_combination.media_size_type;
                        if (string.IsNullOrEmpty(defaultMediaType))
                        {
                            defaultMediaType = LastSavedSettings.LastPrintSettings.MediaTypeId;
                        }

                        var theResult = from t in MediaTypeCollection
                                        where t.IppIdentifier.Equals(defaultMediaType)
                                        select t;
                        MediaType = (from t in theResult.DefaultIfEmpty(MediaTypeCollection.First())
                                     select t).First();
                        // Raised after MediaType is set, so views bound to MediaTypesAvailable
                        // read it again.
                        OnPropertyChanged(nameof(MediaTypesAvailable));
                        _logger?.LogInfo(() => "MediaType - " + MediaType?.IppIdentifier, LogLevel.Verbose);
                    }

                    if (MediaSourceCollection.Count > 0)
                    {
                        //Find the entry
                        foreach (IIppMediaSource entry in MediaSourceCollection)
                        {
                            _ = entry.IppIdentifier == LastSavedSettings.LastPrintSettings.MediaSourceId;

                            var defaultValue = RemotePrintHelper?.RemotePrinter?.claimedPrinterSettings?.print_default_settings?.input_bins?.input_bin_default?.input_bin_name;

                            if (entry.IppIdentifier == defaultValue)
                            {
                                break;
                            }
                        }

                        // The source choice does not use the saved or printer defaults. An entry
                        // named "auto" is preferred, then "main", then the first entry. Example:
                        // sources [tray1, main] select main, and [tray1, tray2] select tray1.
                        var theResult = from t in MediaSourceCollection
                                        where t.IppIdentifier.Equals("auto")
                                        select t;
                        if (!theResult.Any())
                        {
                            theResult = from t in MediaSourceCollection
                                        where t.IppIdentifier.Equals("main")
                                        select t;
                        }

                        MediaSource = (from t in theResult.DefaultIfEmpty(MediaSourceCollection.First())
                                       select t).First();

                        _logger?.LogInfo(() => "MediaSource - " + MediaSource?.IppIdentifier, LogLevel.Verbose);
                    }

                    if (PrintQualityCollection.Count > 0)
                    {
                        // An entry matching the saved quality is only a provisional pick. A later
                        // match on the printer default replaces it and ends the loop, and an
                        // earlier match ends the loop before the saved entry is reached.
                        IIppPrintQuality defaultQulity = null;
                        foreach (IIppPrintQuality q in PrintQualityCollection)
                        {
                            if (q.PrintQualityEnum == LastSavedSettings.LastPrintSettings.PrintQualityId)
                            {
                                defaultQulity = q;
                            }
                            var defaultValue = PrintQualitySupported.Normal;

                            // The printer's default quality string is mapped to the enum. A null
                            // or unrecognized string leaves Normal, so Normal beats the saved
                            // quality whenever the collection contains it. Example: entries
                            // [Draft, Normal, High], saved High, no printer default: the loop
                            // stops at Normal and selects it.
                            switch (RemotePrintHelper?.RemotePrinter?.claimedPrinterSettings?.print_default_settings?.print_quality_default)
                            {
                                case "normal":
                                    defaultValue = PrintQualitySupported.Normal;
                                    break;

                                case "draft":
                                    defaultValue = PrintQualitySupported.Draft;
                                    break;

                                case "high":
                                    defaultValue = PrintQualitySupported.High;
                                    break;
                            }

                            if (q.PrintQualityEnum == defaultValue)
                            {
                                defaultQulity = q;
                                break;
                            }
                        }
                        // If neither rule matched, defaultQulity stays null. When no entry equals
                        // null, DefaultIfEmpty falls back to the first entry.
                        var theResult = from t in PrintQualityCollection
                                        where t.Equals(defaultQulity)
                                        select t;

                        PrintQuality = (from t in theResult.DefaultIfEmpty(PrintQualityCollection.First())
                                        select t).First();
                        _logger?.LogInfo(() => "PrintQuality - " + PrintQuality?.LocalizedName, LogLevel.Verbose);
                    }

                    if (ColorModeCollection.Count > 0)
                    {
                        IIppColorMode defaultColorMode = null;
                        foreach (IIppColorMode q in ColorModeCollection)
                        {
                            if (q.IppIdentifier == LastSavedSettings.LastPrintSettings.ColorModeId)
                            {
                                defaultColorMode = q;
                            }

                            // The printer's color_default is the starting default. Any non-null
                            // CustomPrintArguments replaces it with its Color, even when that
                            // Color is null.
                            var defaultValue = _claimedPrinterSettings?.print_default_settings?.color_default;

                            if (null != CustomPrintArguments)
                            {
                                defaultValue = CustomPrintArguments.Color;
                            }

                            // As with quality, a match on the printer or custom default wins over
                            // a match on the saved ColorModeId and stops the loop. The saved match
                            // counts only when no entry has the default identifier.
                            if (q.IppIdentifier == defaultValue)
                            {
                                defaultColorMode = q;
                                break;
                            }
                        }
                        var theResult = from t in ColorModeCollection
                                        where t.Equals(defaultColorMode)
                                        select t;

                        // Falls back to the first color mode when neither the default nor the
                        // saved identifier matched any entry.
                        ColorMode = (from t in theResult.DefaultIfEmpty(ColorModeCollection.First())
                                     select t).First();
                        _logger?.LogInfo(() => "ColorMode - " + ColorMode?.IppIdentifier, LogLevel.Verbose);
                    }

                    if (OrientationCollection.Count > 0)
                    {
                        Orientation = OrientationCollection.First();
                        _logger?.LogInfo(() => "Orientation - " + Orientation?.IppIdentifier.ToString(), LogLevel.Verbose);
                    }

                    if (BorderLessOptionCollection.Count > 0)
                    {
                        BorderLessMode = BorderLessOptionCollection.First();
                        _logger?.LogInfo(() => "(BorderLessOption - " + BorderLessMode?.IppIdentifier.ToString(), LogLevel.Verbose);
                    }

                    if (DuplexPrintingCollection.Count > 0)
                    {
                        // SingleOptionInDuplex is true for exactly one duplex entry and false for
                        // two or more.
                        if (DuplexPrintingCollection.Count == 1)
                        {
                            SingleOptionInDuplex = true;
                        }
                        else if (DuplexPrintingCollection.Count > 1)
                        {
                            SingleOptionInDuplex = false;
                        }

                        // Starts from plex_default of the default input bin. When custom arguments
                        // exist, their Duplex replaces it, even if that value is null.
                        string defaultDuplex = _claimedPrinterSettings?.print_default_settings?.input_bins?.input_bin_default?.plex_default;
                        if (null != CustomPrintArguments)
                        {
                            defaultDuplex = CustomPrintArguments.Duplex;
                        }

                        IIppDuplexPrinting defaultDuplexPrinting = null;
                        foreach (IIppDuplexPrinting q in DuplexPrintingCollection)
                        {
                            // A saved DuplexPrinting match is provisional. A match on the default
                            // name overrides it and ends the loop.
                            if (q.IppIdentifier == LastSavedSettings.LastPrintSettings.DuplexPrinting)
                            {
                                defaultDuplexPrinting = q;
                            }
                            if (q.IppIdentifier == defaultDuplex)
                            {
                                defaultDuplexPrinting = q;
                                break;
                            }
                        }

                        // When a default name exists but matches no entry and no saved entry
                        // matched either, DuplexPrinting falls back to the first entry, as it
                        // does when there is no default name.
                        if (defaultDuplex != null)
                        {
                            DuplexPrinting = defaultDuplexPrinting ?? DuplexPrintingCollection.First();
                        }
                        else
                        {
                            // With no default name, the first entry is chosen even if an entry
                            // matched the saved DuplexPrinting, so the saved value is not applied
                            // on this path.
                            DuplexPrinting = DuplexPrintingCollection.First();
                        }
                        _logger?.LogInfo(() => "DuplexPrinting - " + DuplexPrinting?.IppIdentifier, LogLevel.Verbose);
                    }

                    if (RangePrintingCollection.Count > 0)
                    {
                        RangePrinting = RangePrintingCollection.First();
                        _logger?.LogInfo(() => "RangePrinting - " + RangePrinting?.IppIdentifier, LogLevel.Verbose);
                    }

                    if (FitPageCollection.Count > 0)
                    {
                        FitPage = FitPageCollection.First();
                        _logger?.LogInfo(() => "FitPage - " + FitPage?.IppIdentifier, LogLevel.Verbose);
                    }

                    // A missing copies_default converts to 0, which is raised to 1 below. The
                    // printer's value is not capped at 99.
                    ushort copies = Convert.ToUInt16(_claimedPrinterSettings?.print_default_settings?.copies_default);

                    //check for custom print args
                    if (null != CustomPrintArguments)
                    {
                        // Custom copy counts are capped at 99 before the narrowing conversion to
                        // ushort, so a request for 250 copies becomes 99.
                        uint temp = CustomPrintArguments.NoOfCopies;
                        if (temp > 99)
                        {
                            temp = 99;
                        }

                        copies = Convert.ToUInt16(temp);
                    }

                    NumberOfCopies = copies;
                    // A count of zero is raised to 1, so both a missing printer default and a
                    // custom count of 0 give one copy.
                    if (0 == NumberOfCopies)
                    {
                        NumberOfCopies += 1;
                    }

                    // Set after the zero check, so the text shows the final count rather than the
                    // raw default.
                    NumberOfCopiesText = NumberOfCopies.ToString();

                    _logger?.LogInfo(() => $"NumberOfCopies - {NumberOfCopies.ToString()}", LogLevel.Verbose);
                    // This is the only place true is set, reached after all saved print settings
                    // have been applied.
                    boReturn = true;
                }
                // This delay is the method's only await, and it runs only when LastSavedSettings
                // is non-null. Otherwise the returned task completes without yielding.
                await Task.Delay(1);
            }

            _logger?.LogExit(nameof(SetDefaults));
            return boReturn;
        }
    }
}
