/*
 * Wraps a RemoteJobRec built from one integer argument; the parameterless constructor leaves
 * RemoteJobData null.
 */
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;

namespace IXVEVO.ExtensionsVm.RemotePrintAC
{
	public class ActivityRec
	{
		public RemoteJobRec RemoteJobData { get; }

		public ActivityRec()
		{	// For deserializer only.
		}

		public ActivityRec(int RefIDOrNegIndex)
		{
			RemoteJobData = new RemoteJobRec(RefIDOrNegIndex);
		}
	}
}
