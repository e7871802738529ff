using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    /// <summary>
    /// Settings for the print job.
    /// Assume that default values are for photo print job
    /// </summary>
    [DataContract]
    public class PrintSettings : IPrintSettings
    {
        /// <summary>
        /// Jarvis' logger interface
        /// </summary>
        ILogHelper _logger;
        /// <summary>
        /// IXVEVO App Chimera's resource instance interface
        /// </summary>
        IResourceInstance _resourceInstance;
        /// <summary>
        /// Privately used for get the list of supported media source tags and plain english sentences to be used
        /// as friendly names.
        /// </summary>
        SupportedMediaSources _supportedMediaSources;
        /// <summary>
        /// Privately used for get the list of supported size tags and plain english sentences to be used
        /// as friendly names.
        /// </summary>
        SupportedMediaSizes _supportedMediaSizes;
        /// <summary>
        /// Privately used for get the list of supported type tags and plain english sentences to be used
        /// as friendly names.
        /// </summary>
        SupportedMediaTypes _supportedMediaTypes;
        /// <summary>
        /// Privately used for get the list of supported color mode tags and plain english sentences to be used
        /// as friendly names.
        /// </summary>
        ColorModeMapping _colorModeMapping;
        /// <summary>
        /// Privately used for get the list of supported print quality tags and plain english sentences to be used
        /// as friendly names.
        /// </summary>
        PrintQualityMapping _pqMapping;
        /// <summary>
        /// Privately used for get the list of supported orientation tags and plain english sentences to be used
        /// as friendly names.
        /// </summary>
        SupportedOrientation _supportedOrientations;
        /// <summary>
        /// Privately used for get the list of supported orientation tags and plain english sentences to be used
        /// as friendly names.
        /// </summary>
        OrientationMapping _orientationMapping;

        /// <summary>
        /// Prints selected number of copies.
        /// </summary>
        [DataMember]
        public ushort Copies { get; set; }

        /// <summary>
        /// Prints in selected color mode.
        /// </summary>
        IIppColorMode ColorMode { get; set; }
        /// <summary>
        /// Only the id is serialized. ColorMode has no DataMember, so after deserialization it has
        /// to be rebuilt from this id, for example by setting ResourceInstance.
        /// </summary>
        [DataMember]
        public string ColorModeId { get; set; }

        /// <summary>
        /// Print job is printed in the selected paper size.
        /// </summary>
        [DataMember]
        public string MediaSizeId { get; set; }

        /// <summary>
        /// Print job is printed in the selected paper orientation.
        /// </summary>
        IIppOrientation Orientation { get; set; }

        /// <summary>
        /// Print job is printed in the selected photo size.
        /// </summary>
        public PrintServicePhotoSize PhotoSizeId { get; set; }

        /// <summary>
        /// Print job can print to edges of paper when needed.
        /// </summary>
        public bool BorderLessEnabled { get; set; }
        /// <summary>
        /// No longer used now
        /// </summary>
        public string DuplexPrinting { get; set; }
        /// <summary>
        /// No longer used now
        /// </summary>
        public string RangePrinting { get; set; }
        /// <summary>
        /// No longer used now
        /// </summary>
        public string PageRange { get; set; }
        /// <summary>
        /// No longer used now
        /// </summary>
        public string FitPage { get; set; }
        /// <summary>
        /// List of media sizes that can be printed on supported by printeer
        /// </summary>
        List<IIppMediaSize> MediaSizes { get; set; }
        /// <summary>
        /// Orientation supported value.
        /// </summary>
        [DataMember]
        public OrientationSupported OrientationId { get; set; }
        /// <summary>
        /// List of orientations supported by printer
        /// </summary>
        List<IIppOrientation> Orientations { get; set; }

        /// <summary>
        /// Photo job is printed out on selected paper type.
        /// </summary>
        [DataMember]
        public string MediaTypeId { get; set; }
        /// <summary>
        /// List of Media Types that printer can process
        /// </summary>
        List<IIppMediaType> MediaTypes { get; set; }

        /// <summary>
        /// Photo job takes paper from the selected paper source.
        /// </summary>
        [DataMember]
        public string MediaSourceId { get; set; }
        /// <summary>
        /// List of Media Sources that printer can use to get paper from.
        /// </summary>
        List<IIppMediaSource> MediaSources { get; set; }

        /// <summary>
        /// Photo print job will be printed in selected print quality mode.
        /// </summary>
        IIppPrintQuality PrintQuality { get; set; }
        /// <summary>
        /// Normal, Draft or Best
        /// </summary>
        [DataMember]
        public PrintQualitySupported PrintQualityId { get; set; }
        /// <summary>
        /// Resolution
        /// </summary>
        [DataMember]
        public int Resolution { get; set; }
        /// <summary>
        /// 0 for border-less print
        /// 1 for page fitting
        /// </summary>
        [DataMember]
        public int RenderFlags { get; set; }

        /// <summary>
        /// IResourceInstance object from jarvis navigation
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public IResourceInstance ResourceInstance
        {
            get
            {
                return _resourceInstance;
            }
            // A null value is ignored, so the previous instance and every mapping built from it
            // are kept.
            set
            {
                // The string and list defaults are filled only when empty or null, so values
                // already set, for example by deserialization, survive. Copies, print quality,
                // orientation, duplex, fit and resolution are always overwritten.
                if (value != null)
                {
                    _resourceInstance = value;
                    // Every mapping is rebuilt from the new instance so names and identifiers come
                    // from the same resource instance.
                    _supportedMediaSources = new SupportedMediaSources(_resourceInstance);
                    _supportedMediaSizes = new SupportedMediaSizes(_resourceInstance);
                    _supportedMediaTypes = new SupportedMediaTypes(_resourceInstance);
                    _colorModeMapping = new ColorModeMapping(_resourceInstance);
                    _pqMapping = new PrintQualityMapping(_resourceInstance);
                    _orientationMapping = new OrientationMapping(_resourceInstance);
                    _supportedOrientations = new SupportedOrientation(_resourceInstance);

                    // The copy count is always set back to 1 when a new resource instance is
                    // assigned.
                    Copies = 1;
                    if (string.IsNullOrEmpty(ColorModeId))
                    {
                        // The id and ColorMode are set together so they name the same mode.
                        ColorModeId = "auto"; //Auto Mode Identifier            
                        ColorMode = _colorModeMapping.Auto;
                    }
                    if (string.IsNullOrEmpty(MediaSizeId))
                    {
                        MediaSizeId = _supportedMediaSizes.Letter.IppIdentifier; // Value for Letter Paper size
                    }

                    if (string.IsNullOrEmpty(MediaTypeId))
                    {
                        MediaTypeId = _supportedMediaTypes.PhotoGlossy.IppIdentifier; //Value for Photo Glossy Paper type
                    }

                    if (string.IsNullOrEmpty(MediaSourceId))
                    {
                        MediaSourceId = _supportedMediaSources.Auto.IppIdentifier; //Value for Auto Paper Source
                    }

                    if (MediaSizes == null)
                    {
                        MediaSizes = _supportedMediaSizes.SupportedMediaSizeList;
                    }

                    if (MediaTypes == null)
                    {
                        MediaTypes = _supportedMediaTypes.SupportedMediaTypesList;
                    }

                    if (MediaSources == null)
                    {
                        MediaSources = _supportedMediaSources.SupportedMediaSourceList;
                    }
                    if (Orientations == null)
                    {
                        Orientations = _supportedOrientations.SupportedOrientationList;
                    }
                    // The object and the enum id for print quality are set together; code may read
                    // either one.
                    PrintQuality = _pqMapping.Normal;
                    PrintQualityId = PrintQualitySupported.Normal;//Value for Normal Print Quality
                    OrientationId = OrientationSupported.Portrait; //Value for Portrait Paper Orientation
                    DuplexPrinting = "one-sided";
                    FitPage = "scale";
                    // All constructors and resets set resolution to 300.
                    Resolution = 300;
                }
            }
        }

        /// <summary>
        /// default constructor
        /// </summary>
        public PrintSettings()
        {
            // This constructor sets no resource instance, so the mapping fields stay null. The
            // display names below are fixed text rather than values taken from resources.
            Copies = 1;
            ColorModeId = "auto";
            // The "auto" id here matches ColorModeId above, keeping the id and the object in step.
            ColorMode = new IppColorMode("auto", "Automatic (default)");
            MediaSizeId = "na_letter_8.5x11in";
            MediaTypeId = "photographic-glossy";
            MediaSourceId = "auto";
            // The list holds only Letter. 8500 by 11000 matches the 8.5 x 11 in label at 1000
            // units per inch.
            MediaSizes = new List<IIppMediaSize> {
                new IppMediaSize("Letter (8.5 x 11 in.)","na_letter_8.5x11in",8500, 11000),
            };
            MediaTypes = new List<IIppMediaType>
            {
                new IppMediaType("photographic-glossy", "Photographic Glossy"),
            };
            MediaSources = new List<IIppMediaSource>
            {
                new IppMediaSource("auto", "Automatic (default)"),
            };
            // The id and the object both describe Normal quality and must be changed together.
            PrintQuality = new IppPrintQuality(PrintQualitySupported.Normal, "Normal (default)");
            PrintQualityId = PrintQualitySupported.Normal;//Value for Normal Print Quality
            OrientationId = OrientationSupported.Portrait; //Value for Portrait Paper Orientation
            Resolution = 300;
        }

        /// <summary>
        /// overload constructor
        /// </summary>
        /// <param name="jobType">one of Print types <see cref="PrintingJobType"/></param>
        /// <param name="printerCapabilites">Printer capabilities <see cref="PrinterCapabilites"/></param>
        /// <param name="res">Jarvis IResourceInstance</param>
        /// <param name="logger">ILogHelper</param>
        public PrintSettings(PrintingJobType jobType, PrinterCapabilites printerCapabilites, IResourceInstance res, ILogHelper logger)
        {
            // The setter runs first because it builds the mapping fields that the rest of this
            // constructor reads. If res is null the setter does nothing, those fields stay null,
            // and the first dereference throws a NullReferenceException that the catch below logs,
            // keeping whatever was assigned before it.
            ResourceInstance = res;
            // The logger is set before the try block so the catch handler can use it.
            _logger = logger;
            try
            {
                if (printerCapabilites != null)
                {

                    if (printerCapabilites.MediaSourcesSupported != null && printerCapabilites.MediaSourcesSupported.Count > 0)
                    {
                        // The first source the printer lists replaces the automatic source.
                        MediaSourceId = printerCapabilites.MediaSourcesSupported.ElementAt(0);
                    }
                    // A copy count of 0 means the printer gave none, so the value of 1 set by
                    // ResourceInstance stays.
                    if (printerCapabilites.Copies != 0)
                    {
                        Copies = printerCapabilites.Copies;
                    }
                    // ColorModeId takes whatever the printer reports whenever it differs from the
                    // current id. ColorMode follows only if the mapping list holds an entry with
                    // that identifier. Otherwise ColorMode keeps its previous object and the two
                    // no longer describe the same mode.
                    if (printerCapabilites.ColorMode != ColorModeId)
                    {
                        ColorModeId = printerCapabilites.ColorMode;
                        if (_colorModeMapping != null && _colorModeMapping.ColorModeMappingList != null)
                        {
                            foreach (IIppColorMode clrmode in _colorModeMapping.ColorModeMappingList)
                            {
                                if (clrmode.IppIdentifier == ColorModeId)
                                {
                                    ColorMode = clrmode;
                                    break;
                                }
                            }
                        }
                    }
                }

                switch (jobType)
                {
                    case PrintingJobType.Photo:
                        if (printerCapabilites?.MediaSizesSupported != null && printerCapabilites.MediaSizesSupported?.Count > 0)
                        {
                            // List.Find returns null when 4x6 is not listed, so the ?? falls back
                            // to the first size the printer lists. The Count check above keeps
                            // ElementAt(0) from throwing on an empty list.
                            MediaSizeId = printerCapabilites.MediaSizesSupported?.Find(size => size == _supportedMediaSizes.Photo4X6.IppIdentifier) ?? printerCapabilites.MediaSizesSupported?.ElementAt(0);
                        }
                        if (printerCapabilites?.MediaTypesSupported != null && printerCapabilites.MediaTypesSupported?.Count > 0)
                        {
                            // Glossy photo paper is preferred. If the printer does not list it,
                            // the first listed type is used.
                            MediaTypeId = (printerCapabilites?.MediaTypesSupported?.Find(mtype => mtype == _supportedMediaTypes.PhotoGlossy.IppIdentifier) ?? printerCapabilites?.MediaTypesSupported?.ElementAt(0));
                        }
                        PrintQuality = _pqMapping.High;
                        PrintQualityId = PrintQualitySupported.High;
                        // Photo jobs default to landscape and high quality whatever the printer
                        // reports.
                        OrientationId = OrientationSupported.LandScape;
                        break;
                    case PrintingJobType.Document:
                        if (printerCapabilites?.MediaSizesSupported != null && printerCapabilites.MediaSizesSupported?.Count > 0)
                        {
                            // Document jobs prefer Letter, then the first size the printer lists.
                            MediaSizeId = printerCapabilites.MediaSizesSupported?.Find(size => size == _supportedMediaSizes.Letter.IppIdentifier) ?? printerCapabilites.MediaSizesSupported?.ElementAt(0);
                        }
                        if (printerCapabilites?.MediaTypesSupported != null && printerCapabilites.MediaTypesSupported?.Count > 0)
                        {
                            // Stationery is preferred for documents, then the first listed type.
                            MediaTypeId = (printerCapabilites?.MediaTypesSupported?.Find(mtype => mtype == _supportedMediaTypes.Stationery.IppIdentifier) ?? printerCapabilites?.MediaTypesSupported?.ElementAt(0));
                        }
                        PrintQuality = _pqMapping.Normal;
                        PrintQualityId = PrintQualitySupported.Normal;
                        OrientationId = OrientationSupported.Portrait;
                        break;
                    // Any other job type keeps the size, type, quality and orientation set by
                    // ResourceInstance.
                    default:
                        break;
                }
                // Resolution is set only when nothing in the try block threw.
                Resolution = 300;
            }
            catch (NullReferenceException e)
            {
                _logger.LogException("Error accesing printer capabilities", e);
            }
        }

        /// <summary>
        /// ToString override
        /// </summary>
        /// <returns>returns a display form of object</returns>
        public override string ToString()
        {
            // Copies, orientation and resolution are not included in this text.
            return "PrinterSettings" + " =  pq:" + this.PrintQualityId.ToString() + " cm:" +
               this.ColorModeId + " size:" + this.MediaSizeId + " type:" +
               this.MediaTypeId + " source:" + this.MediaSourceId;
        }


        /// <summary>
        /// Resets the settings to the default values of the given job type.
        /// </summary>
        /// <param name="jobType">one of Print types <see cref="PrintingJobType"/></param>
        public void Reset(PrintingJobType jobType)
        {
            // Fresh mappings are built from the stored resource instance rather than reusing the
            // fields. The locals named _colorModeMapping and _pqMapping hide the fields of the
            // same name.
            var supportedMediaSources = new SupportedMediaSources(_resourceInstance);
            var supportedMediaSizes = new SupportedMediaSizes(_resourceInstance);
            var supportedMediaTypes = new SupportedMediaTypes(_resourceInstance);
            var _colorModeMapping = new ColorModeMapping(_resourceInstance);
            var _pqMapping = new PrintQualityMapping(_resourceInstance);

            // Copies, colour mode and source always go back to their automatic values. Orientation
            // is not touched by this reset.
            Copies = 1;
            ColorModeId = "auto"; //Auto Mode Identifier            
            ColorMode = _colorModeMapping.Auto;
            MediaSourceId = supportedMediaSources.Auto.IppIdentifier; //Value for Auto Paper Source
            switch (jobType)
            {
                case PrintingJobType.Photo:
                    MediaSizeId = supportedMediaSizes.Photo4X6.IppIdentifier; // Value for 4x6 Paper size
                    MediaTypeId = supportedMediaTypes.PhotoGlossy.IppIdentifier; //Value for Photo Glossy Paper type
                    PrintQuality = _pqMapping.High;
                    PrintQualityId = PrintQualitySupported.High;//Value for High Print Quality
                    break;
                case PrintingJobType.Document:
                    MediaSizeId = supportedMediaSizes.Letter.IppIdentifier; // Value for Letter Paper size
                    MediaTypeId = supportedMediaTypes.Stationery.IppIdentifier; //Value for Plain Paper type
                    PrintQuality = _pqMapping.Normal;
                    PrintQualityId = PrintQualitySupported.Normal;//Value for Normal Print Quality
                    break;
                // Any other job type leaves size, type and quality as they were.
                default:
                    break;
            };
            Resolution = 300;
        }

        /// <summary>
        /// Resets the settings for the given job type, preferring the values the printer supports.
        /// </summary>
        /// <param name="jobType">one of Print types <see cref="PrintingJobType"/></param>
        /// <param name="printerCapabilites">Printer capabilities <see cref="PrinterCapabilites"/></param>
        public void Reset(PrintingJobType jobType, PrinterCapabilites printerCapabilites)
        {
            //Reset with class default values first then apply printer capabilites if no default capability is available.
            var supportedMediaSources = new SupportedMediaSources(_resourceInstance);
            // These mappings are local copies built from the stored resource instance; the fields
            // are left unchanged.
            var supportedMediaSizes = new SupportedMediaSizes(_resourceInstance);
            var supportedMediaTypes = new SupportedMediaTypes(_resourceInstance);
            var _pqMapping = new PrintQualityMapping(_resourceInstance);
            var _colorModeMapping = new ColorModeMapping(_resourceInstance);
            try
            {
                Copies = 1;
                ColorModeId = "auto"; //Auto Mode Identifier            
                ColorMode = _colorModeMapping.Auto;
                // The source changes only when the printer lists at least one; otherwise
                // MediaSourceId keeps its current value and is not set back to automatic.
                if (printerCapabilites?.MediaSourcesSupported != null && printerCapabilites.MediaSourcesSupported?.Count > 0)
                {
                    MediaSourceId = printerCapabilites.MediaSourcesSupported?.ElementAt(0);
                }
                switch (jobType)
                {
                    case PrintingJobType.Photo:
                        if (printerCapabilites?.MediaSizesSupported != null && printerCapabilites.MediaSizesSupported?.Count > 0)
                        {
                            // The printer's 4x6 entry is used when listed, else its first size. If
                            // the printer lists no sizes, MediaSizeId keeps its current value.
                            MediaSizeId = printerCapabilites?.MediaSizesSupported?.Find(size => size == supportedMediaSizes.Photo4X6.IppIdentifier) ?? printerCapabilites?.MediaSizesSupported?.ElementAt(0); // Value for 4x6 Paper size
                        }
                        if (printerCapabilites?.MediaTypesSupported != null && printerCapabilites.MediaTypesSupported?.Count > 0)
                        {
                            // Glossy is used when listed, else the first listed type. With no
                            // listed types, MediaTypeId keeps its current value.
                            MediaTypeId = printerCapabilites?.MediaTypesSupported?.Find(mtype => mtype == supportedMediaTypes.PhotoGlossy.IppIdentifier) ?? printerCapabilites?.MediaTypesSupported?.ElementAt(0); //Value for Photo Glossy Paper type
                        }
                        PrintQuality = _pqMapping.High;
                        PrintQualityId = PrintQualitySupported.High;//Value for High Print Quality
                        // Unlike the constructor, this reset leaves OrientationId unchanged for
                        // photo jobs.
                        break;
                    case PrintingJobType.Document:
                        if (printerCapabilites?.MediaSizesSupported != null && printerCapabilites.MediaSizesSupported?.Count > 0)
                        {
                            // Letter is used when listed, else the first listed size. With no
                            // listed sizes, the current size stays.
                            MediaSizeId = printerCapabilites.MediaSizesSupported?.Find(size => size == supportedMediaSizes.Letter.IppIdentifier) ?? printerCapabilites.MediaSizesSupported?.ElementAt(0); // Value for Letter Paper size
                        }
                        if (printerCapabilites?.MediaTypesSupported != null && printerCapabilites.MediaTypesSupported?.Count > 0)
                        {
                            // Stationery is used when listed, else the first listed type. With no
                            // listed types, the current type stays.
                            MediaTypeId = printerCapabilites?.MediaTypesSupported?.Find(mtype => mtype == supportedMediaTypes.Stationery.IppIdentifier) ?? printerCapabilites?.MediaTypesSupported?.ElementAt(0); // Value for plain Paper type
                        }
                        PrintQuality = _pqMapping.Normal;
                        PrintQualityId = PrintQualitySupported.Normal;//Value for Normal Print Quality
                        break;
                    default:
                        break;
                }
                // Resolution is reached only when nothing in the try block threw.
                Resolution = 300;
            }
            catch (NullReferenceException e)
            {
                // On a caught NullReferenceException, assignments made before the throw are kept
                // and the rest are skipped.
                _logger.LogException("Error accesing printer capabilities", e);
            };
        }

        /// <summary>
        /// This always returns true and does not look at jobType or printerCapabilites. The logger
        /// may be null here when the default constructor was used.
        /// </summary>
        public bool VerifyDefaults(PrintingJobType jobType, PrinterCapabilites printerCapabilites)
        {
            _logger?.LogEnter();
            return true;
        }
    }
}
