/*
 * Builds five IppPhotoSize entries keyed by PrintServicePhotoSize values, with sizes in
 * thousandths of an inch. CreateCollection appends all of them to an observable collection without
 * clearing it. The lookups return the name or size of the entry with a given identifier.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using HPResourceInstance.Abstractions;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
	public class SupportedPhotoSizes
	{
		readonly IResourceInstance _resourceInstance;


		public readonly IppPhotoSize FullPage;
		public readonly IppPhotoSize Photo3x5;
		public readonly IppPhotoSize Photo4x6;
		public readonly IppPhotoSize Photo5x7;
		public readonly IppPhotoSize Photo8x10;

		readonly List<IIppPhotoSize> SupportedPhotoSizeList;
		
		public void CreateCollection(ObservableCollection<IIppPhotoSize> ippPhotoSizes)
		{
			if (ippPhotoSizes != null)
			{
				foreach (var photoSize in SupportedPhotoSizeList)
				{
					ippPhotoSizes.Add(photoSize);
				}
			}
		}

		/// <summary>
		/// An identifier with no entry yields an empty string.
		/// </summary>
		public string GetUserFriendlyName(PrintServicePhotoSize photoSizeId)
		{
			if (SupportedPhotoSizeList != null)
			{
				foreach (var photoSize in SupportedPhotoSizeList)
				{
					if (photoSizeId == photoSize.IppIdentifier)
					{
						return photoSize.LocalizedName;
					}
				}
			}
			return "";
		}

		/// <summary>
		/// An unknown identifier falls back, through a second call, to the full-page entry, whose
		/// size is 0 by 0. The list must keep a psFullPage entry, or that call repeats until the
		/// stack overflows.
		/// </summary>
		public RectSizeF GetPhotoSize(PrintServicePhotoSize photoSize)
		{
			if (SupportedPhotoSizeList != null)
			{
				foreach (var i in SupportedPhotoSizeList)
				{
					if (photoSize == i.IppIdentifier)
					{
						return i.PhotoSize;
					}
				}
			}
			return GetPhotoSize(PrintServicePhotoSize.psFullPage);
		}

		public SupportedPhotoSizes(IResourceInstance resourceInstance)
		{
			_resourceInstance = resourceInstance;

			FullPage = new IppPhotoSize(_resourceInstance.GetString("IppPhotoSize_FullPage"),
				PrintServicePhotoSize.psFullPage, 0, 0);
			Photo3x5 = new IppPhotoSize(_resourceInstance.GetString("IppPhotoSize_Photo3x5"), PrintServicePhotoSize.ps3x5,
				3000, 5000);
			Photo4x6 = new IppPhotoSize(_resourceInstance.GetString("IppPhotoSize_Photo4x6"), PrintServicePhotoSize.ps4x6,
				4000, 6000);
			Photo5x7 = new IppPhotoSize(_resourceInstance.GetString("IppPhotoSize_Photo5x7"), PrintServicePhotoSize.ps5x7,
				5000, 7000);
			Photo8x10 = new IppPhotoSize(_resourceInstance.GetString("IppPhotoSize_Photo8x10"), PrintServicePhotoSize.ps8x10,
				8000, 10000);

			SupportedPhotoSizeList = new List<IIppPhotoSize>
				{
					FullPage,
					Photo3x5,
					Photo4x6,
					Photo5x7,
					Photo8x10
				};
		}
	}
}
