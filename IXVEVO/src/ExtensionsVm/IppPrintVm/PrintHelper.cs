/*
 * Turns page range text such as "1-3, 5" into sorted, distinct page numbers and checks such text
 * against a page count. Both public methods test the same pattern first. The parse helpers throw
 * on a bad piece, so GetPagesFromRange can drop the whole result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
	public static class PrintHelper 
	{
		/// <summary>
		/// Gives an empty list when the pattern fails or any piece throws. For example "3,1-2,2"
		/// collects 3, 1, 2, 2, and sorting and then Distinct give 1, 2, 3. "1-2-3" passes the
		/// pattern but splits into three parts in parsePageRange, so its result is empty.
		/// </summary>
		public static List<int> GetPagesFromRange(string range)
		{
			List<int> pageNumbers = new List<int>();
			string rangePattern = "^[0-9]+(?:(?:\\s*,\\s*|-)[0-9]+)*$";
			Regex rangeRegex = new Regex(rangePattern);
			if (rangeRegex.IsMatch(range))
			{
				try
				{
					string[] groups = range.Split(',');
					if (groups != null)
					{
						foreach (string pageNo in groups)
						{
							if (pageNo.Contains("-"))
							{
								parsePageRange(pageNumbers, pageNo);
							}
							else
							{
								pageNumbers.Add(parsePageNumber(pageNo));
							}	
						}
					}
					pageNumbers.Sort();
					return pageNumbers.Distinct().ToList();
				}
				catch (Exception )
				{
					pageNumbers.Clear();
				}
			}
			return pageNumbers;
		}

		

		/// <summary>
		/// Null or empty text counts as valid. With pageCount 0 only the pattern is checked;
		/// otherwise the text must yield at least one page and none above pageCount, so "2-9" fails
		/// for a 5-page document.
		/// </summary>
		public static bool ValidateRange(string range, int pageCount = 0)
		{
			if (string.IsNullOrEmpty(range))
			{
				return true;
			}
			string rangePattern = "^[0-9]+(?:(?:\\s*,\\s*|-)[0-9]+)*$";
			Regex rangeRegex = new Regex(rangePattern);
			if (rangeRegex.IsMatch(range))
			{
				if (pageCount != 0)
				{
					var pageNumbers = GetPagesFromRange(range);
					if (pageNumbers.Count == 0 || pageNumbers.FindAll(obj => obj > pageCount).Count != 0)
						return false;
				}
				return true;
			}
			return false;
		}
		static int parsePageNumber(string pageString)
		{
			int pageNumber;
			if (!int.TryParse(pageString, out pageNumber))
			{
				throw new InvalidOperationException(string.Format("Page number '{0}' is not valid.", pageString));
			}
			return pageNumber;
		}

		static void parsePageRange(List<int> pageNumbers, string pageNo)
		{
			string[] range = pageNo.Split('-');
			if (range.Length != 2)
			{
				throw new InvalidOperationException(string.Format("Page range '{0}' is not valid.", pageNo));
			}

			int start = parsePageNumber(range[0]);
			int end = parsePageNumber(range[1]);
			if (start > end)
			{
				throw new InvalidOperationException(
					string.Format("Page number {0} is greater than page number {1} in page range '{2}'", start, end, pageNo));
			}
			//add each page number to the list
			pageNumbers.AddRange(Enumerable.Range(start, end - start + 1));
		}
	}
}
