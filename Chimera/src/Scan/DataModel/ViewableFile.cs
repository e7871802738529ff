/*
 * Holds what a scan view binds to: ViewableFile carries a file name, dimensions and the rendering
 * to show, and serves the shared working image from the image-processing model, while
 * ViewableXforms groups per-image adjustment settings. Width and Height changes only mark a
 * pending flag, and the notifications go out when OPC is called. Copying hands that pending flag
 * from the source to the copy.
 */
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using Chimera.Scan.DataModel;

namespace Chimera.Scan.DataModel
{
	public class ViewableXforms
	{
		public bool _FileBaseCreated;
		public bool _BitmapBaseCreated;
        public double _Angle;
        public int _Rotation;
        public bool _Inverted;
        public int _Brightness;
        public int _Contrast;
        public int _Midtone;
        public bool _AutoOrient;
        public ImageProcessing.Rect _CropRect;

        public ViewableXforms()
        {
            // The defaults describe an untransformed image: no angle, rotation, inversion or tonal
            // shift, and an empty crop rectangle.
            _FileBaseCreated = false;
            _BitmapBaseCreated = false;
            _AutoOrient = false;
            _Angle = 0f;
            _Rotation = 0;
            _Inverted = false;
            _Brightness = 0;
            _Contrast = 0;
            _Midtone = 0;
            _Midtone = 0;
            _CropRect = new ImageProcessing.Rect();
        }
    }

    public class ViewableFile : Common.BindableBase
	{
		private string _filename;
        /// <summary>
        /// True while Width and Height notifications are still owed; OPC sends them and clears it.
        /// </summary>
        private bool _fireDimension;
		private CapturedImage.ImageRendering _imageRendering;
		private int _width = 1;
		private int _height = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Chimera.Scan.DataModel.ViewableFile"/> class.
		/// Minimal-dimension constructor primarily for use in building the administratively applied set of thumbnails.
        /// </summary>
        public ViewableFile()
		{
			// The flag stays false here, so OPC raises no dimension notifications until Width or
			// Height changes.
			_filename = "";
			_width = 1;
			_height = 1;              
		}

		public ViewableFile(string name, int width, int height, CapturedImage.ImageRendering imageRendering)
		{
			_filename = name;
			_width = width;
			_height = height;
			_imageRendering = imageRendering;
            // A new instance announces its dimensions on its first OPC call.
            _fireDimension = true;
		}

		public ViewableFile(ViewableFile f)
		{
            _filename = f._filename;
			_width = f._width;
			_height = f.Height;
			_imageRendering = f._imageRendering;
            _fireDimension = f._fireDimension;
			// Clearing the source's flag moves the pending notification, so only the copy's OPC
			// raises Width and Height.
			if (_fireDimension)
			{
				f._fireDimension = false;
			}
		}

		/// <summary>
		/// Replaces every field without raising notifications and moves the pending flag the same
		/// way as the copy constructor.
		/// </summary>
		public void Copy(ViewableFile f)
		{
			_filename = f._filename;
			_width = f._width;
			_height = f._height;
			_imageRendering = f._imageRendering;
			_fireDimension = f._fireDimension;
			if (_fireDimension)
			{
				f._fireDimension = false;
			}
		}

		public int Width
		{
			get { return _width; }
			set
			{
				// Setting the current value leaves the flag untouched, so OPC sends nothing for
				// it.
				if (value != _width)
				{
					_width = value;
                    _fireDimension = true;
				}
			}
		}

		public int Height
		{
			get { return _height; }
			set
			{
				if (value != _height)
				{
					_height = value;
                    _fireDimension = true;
                }
			}
		}

        public CapturedImage.ImageRendering ImageRendering
        {
            get { return _imageRendering; }
            set { _imageRendering = value; }
        }

		public string Filename
		{
			get { return _filename; }
			set { _filename = value; }
		}

		public Chimera.ImageProcessing.WorkingImage Image
		{
			get
			{
				// Any rendering other than Display reads the original image, and both come from
				// the shared model rather than from Filename.
				switch (_imageRendering)
				{
                    case CapturedImage.ImageRendering.Display:
						Logging.Write("%%% Reading DisplayImage");
						return ImageProcessing.ImageProcessingModel.Instance.DisplayImage;
					case CapturedImage.ImageRendering.Original:
					default:
						Logging.Write("%%% Reading OriginalImage");
						return ImageProcessing.ImageProcessingModel.Instance.OriginalImage;
				}
			}
		}

        /// <summary>
        /// True raises Image and false raises Filename, then any pending Width and Height
        /// notifications follow once.
        /// </summary>
        public void OPC(bool image)
        {
            if (image)
            {
                Logging.Write("%%% Image OPC");
                OnPropertyChanged("Image");
            }
            else
            {
                Logging.Write("%%% File OPC {0}", _filename);
                OnPropertyChanged("Filename");
            }
            if (_fireDimension)
            {
                _fireDimension = false;
                OnPropertyChanged("Width");
                OnPropertyChanged("Height");
            }
		}
    }
}
