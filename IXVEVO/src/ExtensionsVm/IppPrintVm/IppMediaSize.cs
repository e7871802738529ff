/*
 * Holds one media size entry: a localized display name, an IPP identifier string, and a width and
 * height in thousandths of an inch.
 */
using System;

using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
	public class IppMediaSize : IIppMediaSize
	{
		string _localizedName;
		string _ippIdentifier;
		float _widthInThousandthInches;
		float _heightInThousandthInches;


		public IppMediaSize()
		{
		}

		public IppMediaSize(string name, string id, float width, float height)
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

		public string IppIdentifier
		{
			get { return _ippIdentifier; }
			set { _ippIdentifier = value; }
		}

		/// <summary>
		/// Each get builds a new RectSizeF from the two floats, so changing the returned value
		/// leaves this entry unchanged. Set copies Width and Height back through Convert.ToSingle.
		/// </summary>
		public RectSizeF MediaSize
		{
			get { return new RectSizeF(_widthInThousandthInches, _heightInThousandthInches); }
			set
			{
				RectSizeF abstractMediaSize = value;
				_widthInThousandthInches = Convert.ToSingle(abstractMediaSize.Width);
				_heightInThousandthInches = Convert.ToSingle(abstractMediaSize.Height);
			}
		}
	}
}
