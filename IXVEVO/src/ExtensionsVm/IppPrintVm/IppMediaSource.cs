/*
 * Pairs an IPP media source identifier with its localized display name. Both stay null until set
 * when the parameterless constructor is used.
 */
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
	public class IppMediaSource : IIppMediaSource
	{
		string _ippIdentifier;
		string _localizedName;


		public IppMediaSource()
		{
		}

		public IppMediaSource(string id, string name)
		{
			_localizedName = name;
			_ippIdentifier = id;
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
	}
}
