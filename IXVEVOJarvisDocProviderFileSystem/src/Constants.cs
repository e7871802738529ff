/*
 * Holds the launch-option key that carries file paths into the file-system doc source.
 */
namespace IXVEVO.Jarvis.DocProvider.FileSystem
{
	public static class Constants
	{
		public const string Files = "jarvisDocProviderFiles";
	}
}
