/*
 * Registers the doc source under the "FileSystemDocSource" name and makes instances bound to the
 * shared internal doc-set manager.
 */
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.Jarvis.DocProvider.FileSystem
{
	public class FileSystemDocSourceService : Service
	{
		public FileSystemDocSourceService(string serviceId = null) : base(serviceId, "FileSystemDocSource")
		{

		}

		public override ServiceInstance Create() => new FileSystemDocSourceServiceInstance (this, DocSetManager.InternalInstance);
	}
}
