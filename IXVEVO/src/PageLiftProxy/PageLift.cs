/*
 * Holds the path of the native library that every PageLift interop declaration binds to.
 */
namespace IXVEVO.PageLiftProxy
{
	public sealed partial class PageLift
	{
		private const string LibraryPath = "HPPageLift.framework/Versions/1.0/HPPageLift";
	}
}
