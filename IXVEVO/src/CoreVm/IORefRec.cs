/*
 * Declares button flags nested in the partial IORefRec class; every nonzero member is a distinct
 * power of two, so several buttons can be combined into one value with bitwise OR.
 */
using Newtonsoft.Json;

namespace IXVEVO.CoreVm
{
	public partial class IORefRec
	{
		public enum availButtons
		{
			/// <summary>
			/// eNone is zero, so a bitwise AND with it is always zero; compare for equality to test
			/// for no buttons.
			/// </summary>
			eNone = 0,
			eOKBtn = 1,
			eCancelBtn = 2,
			eCloseBtn = 4,
			eSendInkNowBtn = 8,
			eShopForSuppliesBtn = 16,
			eEstInkLevelsBtn = 32,
			eBuyNowBtn = 64,
			eNoThankYouBtn = 128,
			eClaimMyRewardBtn = 256,
			eHelpBtn = 512,
			eYesBtn = 1024,
			eNoBtn = 2048,
			eUseBlackOnlyBtn = 4096,
			eUseColorOnlyBtn = 8192,
			eContinueBtn = 16384,
			eAlignBtn = 32768,
			eGetSuppliesBtn = 65536,
			eViewInformationBtn = 131072,
			eNextBtn = 262144,
			eYesAlignBtn = 524288,
			eNoSkipBtn = 1048576,
			eFixBtn = 2097152,
			eNoLaterBtn = 4194304,
			eYesRetryBtn = 8388608,
		}
	}
}
