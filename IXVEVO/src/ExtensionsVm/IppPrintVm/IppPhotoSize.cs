/*
 * Holds one photo size entry in the same way as IppMediaSize, but its identifier is a
 * PrintServicePhotoSize value rather than a string. Its width and height, in thousandths of an
 * inch, come back through PhotoSize.
 */
using System;

using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
	public class IppPhotoSize : IIppPhotoSize
	{
		string _localizedName;
		PrintServicePhotoSize _ippIdentifier;
		float _widthInThousandthInches;
		float _heightInThousandthInches;


		public IppPhotoSize()
		{
		}

		public IppPhotoSize(string name, PrintServicePhotoSize id, float width, float height)
		{
			_localizedName = name;
			_ippIdentifier = id;
			_widthInThousandthInches = width;
			_heightInThousandthInches = height;
		}

		public string LocalizedName
		{
			get { return _localizedName; }
			set { _localizedName = value; }
		}

		public PrintServicePhotoSize IppIdentifier
		{
			get { return _ippIdentifier; }
			set { _ippIdentifier = value; }
		}

		/// <summary>
		/// Each get builds a new RectSizeF. A width and height of zero marks the full-page entry
		/// that SupportedPhotoSizes creates.
		/// </summary>
		public RectSizeF PhotoSize
		{
			get { return new RectSizeF(_widthInThousandthInches, _heightInThousandthInches); }
			set
			{
				RectSizeF abstractPhotoSize = value;
				_widthInThousandthInches = Convert.ToSingle(abstractPhotoSize.Width);
				_heightInThousandthInches = Convert.ToSingle(abstractPhotoSize.Height);
			}
		}
	}
}
