/*
 * Builds a fixed catalogue of IppMediaSize entries with localized names. CreateCollection copies
 * entries into an observable collection, either all of them or only those whose IPP identifiers a
 * caller lists. GetUserFriendlyName and GetMediaSize look entries up by identifier. For
 * identifiers outside the catalogue, GetMediaSizeCalc reads the dimensions from the identifier
 * text, in thousandths of an inch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using HPResourceInstance.Abstractions;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
	public class SupportedMediaSizes
	{
		readonly IResourceInstance _resourceInstance;

		public readonly IppMediaSize Letter;
		public readonly IppMediaSize Legal;
		public readonly IppMediaSize IsoA4;
		public readonly IppMediaSize Photo5X7;
		public readonly IppMediaSize Photo4X6;
		public readonly IppMediaSize IsoA3;
		public readonly IppMediaSize LedgerB;
		public readonly IppMediaSize IsoB4;
		public readonly IppMediaSize IsoC3;
		public readonly IppMediaSize IsoC4;
		public readonly IppMediaSize JISB4;
		public readonly IppMediaSize ArchA;
		public readonly IppMediaSize ArchB;
		public readonly IppMediaSize SuperB;
		public readonly IppMediaSize Photo3_5x5;
		public readonly IppMediaSize NaEdp;
		public readonly IppMediaSize Photo4X12;
		public readonly IppMediaSize Photo5X5;

		/// <summary>
		/// Holds every size field except LedgerB, in the order CreateCollection uses when it adds
		/// all entries. Lookups never find LedgerB, but its identifier still parses to 11000 by
		/// 17000 in GetMediaSizeCalc.
		/// </summary>
		public readonly List<IIppMediaSize> SupportedMediaSizeList;

		/// <summary>
		/// Adds without clearing the target, so calling it twice doubles the entries. Entries
		/// follow sizeList order. Identifiers not in the catalogue are skipped, and a repeated
		/// identifier is added again. A null sizeList adds the whole catalogue, and a null target
		/// does nothing.
		/// </summary>
		public void CreateCollection(ObservableCollection<IIppMediaSize> ippMediaSizes, List<string> sizeList)
		{
			if (ippMediaSizes != null)
			{
				if (sizeList != null)
				{
					foreach (var item in sizeList)
					{
						IEnumerable<IIppMediaSize> matchingMediaSize = SupportedMediaSizeList.Where(
							delegate (IIppMediaSize ippMediaSize)
							{
								return (ippMediaSize.IppIdentifier == item);
							});
						foreach (var i in matchingMediaSize)
						{
							ippMediaSizes.Add(i);
						}                     
					}
				}
				else
				{
					foreach (var mediaSize in SupportedMediaSizeList)
					{
						ippMediaSizes.Add(mediaSize);
					}
				}
			}
		}

		public List<string> ToStringList()
		{
			return SupportedMediaSizeList.Select(element => element.IppIdentifier).ToList();
		}

		/// <summary>
		/// An identifier with no entry yields an empty string.
		/// </summary>
		public string GetUserFriendlyName(string mediaSizeId)
		{
			if (SupportedMediaSizeList != null)
			{
				foreach (var mediaSize in SupportedMediaSizeList)
				{
					if (mediaSizeId == mediaSize.IppIdentifier)
					{
						return mediaSize.LocalizedName;
					}
				}
			}
			return "";
		}

		/// <summary>
		/// A catalogue entry returns its stored size unchanged. Null or empty text is treated as
		/// letter and parsed to 8500 by 11000. Any other identifier is parsed, so "na_foo_4x6in"
		/// gives 4000 by 6000.
		/// </summary>
		public RectSizeF GetMediaSize(string mediaSize)
		{
			if (SupportedMediaSizeList != null)
			{
				foreach (var i in SupportedMediaSizeList)
				{					
					if (mediaSize == i.IppIdentifier)
					{
						return i.MediaSize;
					}
				}
			}
			return GetMediaSizeCalc(String.IsNullOrEmpty(mediaSize)?"na_letter_8.5x11in":mediaSize);
		}

		public RectSizeF GetMediaSizeCalc(string mediasizeName)
		{
			// Lazily skips to the first underscore, then to the first "width x height" pair
			// followed by two letters from m, i and n. Groups 2 and 4 take the numbers and group 5
			// takes the unit. For example "iso_a5_148x210mm" gives 148000 / 25.4 = 5826.8, which
			// Convert.ToInt32 rounds to 5827, and 8267.7, which rounds to 8268.
			string pattern = @".*?(_).*?(\d+(?:\.\d+)?)(x)(\d+(?:\.\d+)?)([min]{2})";
			Match match = new Regex(pattern, RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase | RegexOptions.Singleline).Match(mediasizeName);
			if (match.Success)
			{
				string widthText = match.Groups[2].ToString();
				string heightText = match.Groups[4].ToString();
				string unit = match.Groups[5].ToString();
				int dims1 = 0; int dims2 = 0;
				// The pattern ignores case but this switch does not, so a unit such as "IN", "mi"
				// or "nn" matches yet leaves both dimensions at 0.
				switch (unit)
				{
					case "in":
						dims1 = Convert.ToInt32(Convert.ToDouble(widthText, CultureInfo.InvariantCulture) * 1000);
						dims2 = Convert.ToInt32(Convert.ToDouble(heightText, CultureInfo.InvariantCulture) * 1000);
						break;
					case "mm":
						dims1 = Convert.ToInt32((Convert.ToDouble(widthText, CultureInfo.InvariantCulture) * 1000) / 25.4);
						dims2 = Convert.ToInt32((Convert.ToDouble(heightText, CultureInfo.InvariantCulture) * 1000) / 25.4);
						break;
				}
				return new RectSizeF(dims1, dims2);
			}
			else
			{
				// Text with no readable size falls back to letter, 8500 by 11000.
				return new RectSizeF(8500, 11000);
			}
		}

		/// <summary>
		/// These stored sizes take precedence over parsing. For example, A4 returns 8270 by 11690,
		/// while GetMediaSizeCalc on its identifier would give 8268 by 11693.
		/// </summary>
		public SupportedMediaSizes(IResourceInstance resourceInstance)
		{
			_resourceInstance = resourceInstance;
			Letter = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_Letter"), "na_letter_8.5x11in", 8500, 11000);
			Legal = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_Legal"), "na_legal_8.5x14in", 8500, 14000);
			IsoA4 = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_A4"), "iso_a4_210x297mm", 8270, 11690);
			Photo5X7 = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_5x7"), "na_5x7_5x7in", 5000, 7000);
			Photo4X6 = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_SmallPhoto"), "na_index-4x6_4x6in", 4000, 6000);
			IsoA3 = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_A3"), "iso_a3_297x420mm", 11690, 16540);
			LedgerB = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_LedgerB"), "na_ledger_11x17in", 11000, 17000);
			NaEdp = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_na_edp"), "na_edp_11x14in", 11000, 14000);
			IsoB4 = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_B4"), "iso_b4_250x353mm", 9840, 13900);
			IsoC3 = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_C3"), "iso_c3_324x458mm", 12750, 18030);
			IsoC4 = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_C4"), "iso_c4_229x324mm", 9020, 12760);
			JISB4 = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_JISB4"), "jis_b4_257x364mm", 10116, 14331);
			ArchA = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_ArchA"), "na_arch-a_9x12in", 9000, 12000);
			ArchB = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_ArchB"), "na_arch-b_12x18in", 12000, 18000);
			SuperB = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_SuperB"), "na_super-b_13x19in", 13000, 19000);
			Photo3_5x5 = new IppMediaSize(_resourceInstance.GetString("IppMediaSize_Photo3_5x5"), "oe_photo-l_3.5x5in", 3500, 5000);
			Photo4X12 = new IppMediaSize(_resourceInstance.GetString("IppPrint_4x12"), "oe_photo_4x12in", 4000, 12000);
			Photo5X5 = new IppMediaSize(_resourceInstance.GetString("IppPrint_5x5"), "oe_photo_5x5in", 5000, 5000);

			SupportedMediaSizeList = new List<IIppMediaSize>
				{				
					Photo4X6,
					Letter,
					IsoA4,
					Legal,
					Photo5X7,
					IsoA3,
					IsoB4,
					IsoC3,
					IsoC4,
					JISB4,
					ArchA,
					ArchB,
					SuperB,
					Photo3_5x5,
					Photo4X12,
					Photo5X5,
					NaEdp
				};
		}
	}
}
