/*
 * Holds an action record's creation and acknowledgement times, priority and kind, and sets them to
 * defaults through an overridable reset that the constructor runs.
 */
using System;

namespace IXVEVO.ExtensionsVm.ActionCenter
{
	public class ActionRecBase
	{
		#region properties
		public DateTime Created { get; set; }
		public DateTime Acknowledged { get; set; }
		public int      Priority { get; set; }
		public KindEnum Classification { get; set; }
		#endregion

		#region reset method
		protected virtual void Reset()
		{
			Created        = DateTime.Now;
			// MinValue sorts before any real acknowledgement time.
			Acknowledged   = DateTime.MinValue;
			Classification = KindEnum.eUnknown;
			Priority       = int.MaxValue;
		}
		#endregion

		#region e n u m s

		/// <summary>
		/// Kinds of kinda action records
		/// </summary>
		public enum KindEnum
		{
			eUnknown = 0,
			eAdvisment,
			eOffer,
			eWarning,
			eError,
			eWhimsy,
		}

		#endregion

		#region constructor/destructor
		public ActionRecBase()
		{
			// A derived override of Reset runs here, before the derived constructor body.
			Reset();
		}
		#endregion
	}
}
