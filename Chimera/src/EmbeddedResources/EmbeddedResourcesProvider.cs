/*
 * Exposes four resources embedded in this assembly, three images as streams and a license as text.
 * Each lookup uses a fixed manifest name made of the namespace plus the file name.
 */
using System.IO;
using System.Reflection;

namespace EmbeddedResources
{
    /// <summary>
    /// Embedded resources provider.
    /// Provide access to application resources through streams.
    /// </summary>
    public class EmbeddedResourcesProvider
    {
        /// <summary>
        /// GetManifestResourceStream returns null when no resource has the given name, and the
        /// stream loaders pass that null on. Callers own the returned streams and should dispose
        /// them.
        /// </summary>
        const string ScanResourceName = "EmbeddedResources.scan.jpg";
        const string CameraResourceName = "EmbeddedResources.camera.jpg";
        const string BlankImage = "EmbeddedResources.Blank.jpg";
        const string LicenseFile = "EmbeddedResources.License.txt";

        /// <summary>
        /// Loads the embedded scan image.
        /// </summary>
        /// <returns>The embedded scan image.</returns>
        public static Stream LoadEmbeddedScanImage()
        {
            var assembly = typeof(EmbeddedResourcesProvider).GetTypeInfo().Assembly;
            return assembly.GetManifestResourceStream(ScanResourceName);
        }

        public static Stream LoadEmbeddedCameraImage()
        {
            var assembly = typeof(EmbeddedResourcesProvider).GetTypeInfo().Assembly;
            return assembly.GetManifestResourceStream(CameraResourceName);
        }

        public static Stream LoadBlankImage()
        {
            var assembly = typeof(EmbeddedResourcesProvider).GetTypeInfo().Assembly;
            return assembly.GetManifestResourceStream(BlankImage);
        }

        /// <summary>
        /// Reads the whole license into a string and disposes the stream and reader before
        /// returning.
        /// </summary>
        public static string LoadLicenseFile()
        {
            var assembly = typeof(EmbeddedResourcesProvider).GetTypeInfo().Assembly;
            string text;

            using (var stream = assembly.GetManifestResourceStream(LicenseFile))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            return text;
        }
    }
}
