// Stand-in for the native OCR engine and language assets that RalmeZo binds. The engine is not
// here: a job's pages go into the output document (PDF pages of the images; text and JSON with the
// page sizes and no recognised text), and the listener hears how it ended. Language assets are
// files kept per language and version; downloading reaches no network and reports a network error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Foundation;
using LibObjc;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;

namespace RalmeZoNative
{
    // Values of the binding's enums (RalmeZo/src/StructsAndEnums.cs).
    internal enum Format : long { None, Pdf, Docx, Text, Json }
    internal enum Status : long { Success, Failed, Cancelled, UnsupportedFormat }
    internal enum Validation : long { Valid, NoFiles, FileNotFound, InvalidConfig }
    internal enum AssetStatus : long { Pass, Fail, NotFound, NetworkError, Cancelled }

    [ObjCClass("OCRConfig")]
    internal class OCRConfig
    {
        internal long Format;
        internal string Lang, SaveFilePath;
        internal int Resolution = 300;

        [ObjCSelector("validateConfig")]
        internal bool ValidateConfig() => !string.IsNullOrEmpty(Lang) && !string.IsNullOrEmpty(SaveFilePath) && Resolution > 0
            && Enum.IsDefined(typeof(Format), Format) && Format != (long)RalmeZoNative.Format.None;

        [ObjCSelector("ocrFormat")] private long OcrFormat() => Format;
        [ObjCSelector("setOcrFormat:")] private void SetOcrFormat(long value) => Format = value;
        [ObjCSelector("ocrLang")] private NSString OcrLang() => Lang == null ? null : new NSString(Lang);
        [ObjCSelector("setOcrLang:")] private void SetOcrLang(NSString value) => Lang = value?.ToString();
        [ObjCSelector("ocrSaveFilePath")] private NSString OcrSaveFilePath() => SaveFilePath == null ? null : new NSString(SaveFilePath);
        [ObjCSelector("setOcrSaveFilePath:")] private void SetOcrSaveFilePath(NSString value) => SaveFilePath = value?.ToString();
        [ObjCSelector("resolution")] private int GetResolution() => Resolution;
        [ObjCSelector("setResolution:")] private void SetResolution(int value) => Resolution = value;
    }

    [ObjCClass("OCRJob")]
    internal class OCRJob
    {
        internal OCRConfig Config;
        internal List<string> Files = new List<string>();
    }

    [ObjCClass("OCRJobBuilder")]
    internal class OCRJobBuilder
    {
        private OCRConfig _config;
        private readonly List<string> _files = new List<string>();

        [ObjCSelector("initWithConfig:")]
        private bool Init(NSObject config)
        {
            _config = config == null ? null : Runtime.GetNative<OCRConfig>(config.Handle);
            return _config != null;
        }

        [ObjCSelector("addFile:")] private void AddFile(NSString path) => _files.Add(path.ToString());
        [ObjCSelector("addFiles:")] private void AddFiles(NSArray paths) => _files.AddRange(paths.Select(p => p.ToString()));

        [ObjCSelector("build")]
        private NSObject Build() => Runtime.Create<NSObject>(new OCRJob { Config = _config, Files = _files.ToList() }, "OCRJob");
    }

    [ObjCClass("OCRHandler")]
    internal class OCRHandler
    {
        private NSObject _listener;
        private int _progress;
        private CancellationTokenSource _cancel = new CancellationTokenSource();

        [ObjCSelector("setDelegate:")] private void SetDelegate(NSObject listener) => _listener = listener;
        [ObjCSelector("getOCRProgress")] private int GetOCRProgress() => _progress;
        [ObjCSelector("cancelOCR")] private void CancelOCR() => _cancel.Cancel();

        [ObjCSelector("validateOCRJob:")]
        private long ValidateOCRJob(NSObject job) => (long)Validate(job == null ? null : Runtime.GetNative<OCRJob>(job.Handle));

        private static Validation Validate(OCRJob job)
        {
            if (job?.Config == null || !job.Config.ValidateConfig())
                return Validation.InvalidConfig;
            if (job.Files.Count == 0)
                return Validation.NoFiles;
            return job.Files.All(File.Exists) ? Validation.Valid : Validation.FileNotFound;
        }

        /// <summary>Pages whose image can be read count as upright.</summary>
        [ObjCSelector("doOCRAutoOrient:")]
        private long DoOCRAutoOrient(NSObject job)
        {
            var native = job == null ? null : Runtime.GetNative<OCRJob>(job.Handle);
            try
            {
                return native != null && native.Files.Count > 0 && native.Files.All(f => Image.Identify(f) != null) ? 0 : 1;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>Runs the job in the background and tells the listener how it ended.</summary>
        [ObjCSelector("doOCR:")]
        private void DoOCR(NSObject job)
        {
            var native = job == null ? null : Runtime.GetNative<OCRJob>(job.Handle);
            _cancel = new CancellationTokenSource();
            var cancel = _cancel.Token;
            _progress = 0;
            Task.Run(() =>
            {
                Status status;
                try
                {
                    status = Validate(native) != Validation.Valid ? Status.Failed : Write(native, cancel);
                }
                catch (Exception)
                {
                    status = Status.Failed;
                }
                if (_listener != null)
                    Runtime.SendManaged(_listener, "didFinishOCROperation:", (long)status);
            });
        }

        private Status Write(OCRJob job, CancellationToken cancel)
        {
            var pages = new List<(int Width, int Height, byte[] Jpeg)>();
            foreach (var file in job.Files)
            {
                if (cancel.IsCancellationRequested)
                    return Status.Cancelled;
                using (var image = Image.Load<Rgba32>(file))
                using (var ms = new MemoryStream())
                {
                    image.SaveAsJpeg(ms, new JpegEncoder { Quality = 90 });
                    pages.Add((image.Width, image.Height, ms.ToArray()));
                }
                _progress = pages.Count * 100 / job.Files.Count;
            }
            switch ((Format)job.Config.Format)
            {
                case Format.Pdf:
                    File.WriteAllBytes(job.Config.SaveFilePath, Pdf(pages, job.Config.Resolution));
                    return Status.Success;
                case Format.Text:
                    File.WriteAllText(job.Config.SaveFilePath, string.Empty);
                    return Status.Success;
                case Format.Json:
                    File.WriteAllText(job.Config.SaveFilePath, "{\"language\":\"" + job.Config.Lang + "\",\"pages\":[" +
                        string.Join(",", pages.Select(p => $"{{\"width\":{p.Width},\"height\":{p.Height},\"text\":\"\"}}")) + "]}");
                    return Status.Success;
                default:
                    return Status.UnsupportedFormat;
            }
        }

        /// <summary>A PDF with one page a JPEG image, sized from the resolution.</summary>
        private static byte[] Pdf(List<(int Width, int Height, byte[] Jpeg)> pages, int resolution)
        {
            var ms = new MemoryStream();
            var offsets = new List<long>();
            void Text(string s) { var b = Encoding.ASCII.GetBytes(s); ms.Write(b, 0, b.Length); }
            void Object(string body, byte[] stream = null)
            {
                offsets.Add(ms.Position);
                Text($"{offsets.Count} 0 obj\n{body}");
                if (stream != null)
                {
                    Text("stream\n");
                    ms.Write(stream, 0, stream.Length);
                    Text("\nendstream");
                }
                Text("\nendobj\n");
            }
            Text("%PDF-1.4\n");
            Object("<< /Type /Catalog /Pages 2 0 R >>");
            Object("<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => $"{3 + i * 3} 0 R")) + $"] /Count {pages.Count} >>");
            for (var i = 0; i < pages.Count; i++)
            {
                var (w, h, jpeg) = pages[i];
                double pw = w * 72.0 / resolution, ph = h * 72.0 / resolution;
                var size = FormattableString.Invariant($"{pw:0.##} {ph:0.##}");
                var draw = Encoding.ASCII.GetBytes($"q {size.Split(' ')[0]} 0 0 {size.Split(' ')[1]} 0 0 cm /Im0 Do Q");
                Object($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {size}] /Resources << /XObject << /Im0 {5 + i * 3} 0 R >> >> /Contents {4 + i * 3} 0 R >>");
                Object($"<< /Length {draw.Length} >>\n", draw);
                Object($"<< /Type /XObject /Subtype /Image /Width {w} /Height {h} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length {jpeg.Length} >>\n", jpeg);
            }
            var xref = ms.Position;
            Text($"xref\n0 {offsets.Count + 1}\n0000000000 65535 f \n" + string.Concat(offsets.Select(o => $"{o:D10} 00000 n \n")));
            Text($"trailer\n<< /Size {offsets.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return ms.ToArray();
        }

        [ObjCSelector("getMessageFromStatusCode:")]
        private NSString GetMessageFromStatusCode(long status) => new NSString(((Status)status).ToString());
    }

    [ObjCClass("OCRAsset")]
    internal class OCRAsset
    {
        private static readonly string Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RalmeZo", "OCRLanguages");

        private string _defaultVersion = "1.0";
        private NSObject _listener;

        [ObjCSelector("setDelegate:")] private void SetDelegate(NSObject listener) => _listener = listener;
        [ObjCSelector("defaultVersion")] private NSString DefaultVersion() => new NSString(_defaultVersion);
        [ObjCSelector("setDefaultVersion:")] private void SetDefaultVersion(NSString value) => _defaultVersion = value?.ToString();
        [ObjCSelector("cancelLanguageDownload")] private void CancelLanguageDownload() { }
        [ObjCSelector("getMessageFromStatusCode:")] private NSString GetMessageFromStatusCode(long status) => new NSString(((AssetStatus)status).ToString());

        private static string Folder(string lang, string version) => Path.Combine(Root, lang, version ?? string.Empty);

        /// <summary>Copies the asset file into the language's folder.</summary>
        [ObjCSelector("installLanguage:::")]
        private long InstallLanguage(NSString lang, NSString version, NSString assetPath)
        {
            var source = assetPath?.ToString();
            if (lang == null || source == null || !File.Exists(source))
                return (long)AssetStatus.NotFound;
            try
            {
                var folder = Folder(lang.ToString(), version?.ToString());
                Directory.CreateDirectory(folder);
                File.Copy(source, Path.Combine(folder, Path.GetFileName(source)), true);
                return (long)AssetStatus.Pass;
            }
            catch (Exception)
            {
                return (long)AssetStatus.Fail;
            }
        }

        [ObjCSelector("isLanguageAvailable::")]
        private bool IsLanguageAvailable(NSString lang, NSString version)
        {
            var folder = lang == null ? null : Folder(lang.ToString(), version?.ToString());
            return folder != null && Directory.Exists(folder) && Directory.EnumerateFiles(folder).Any();
        }

        /// <summary>One [language, version] array for each installed version.</summary>
        [ObjCSelector("getInstalledLanguageList")]
        private NSArray GetInstalledLanguageList()
        {
            if (!Directory.Exists(Root))
                return new NSArray();
            return NSArray.FromNSObjects(Directory.GetDirectories(Root).SelectMany(l => Directory.GetDirectories(l)
                .Where(v => Directory.EnumerateFiles(v).Any())
                .Select(v => (NSObject)NSArray.FromStrings(Path.GetFileName(l), Path.GetFileName(v)))).ToArray());
        }

        [ObjCSelector("downloadAndInstallLanguage::::")]
        private void DownloadAndInstallLanguage(NSString lang, NSString version, NSString authToken, long stack)
        {
            var listener = _listener;
            if (listener != null)
                Task.Run(() => Runtime.SendManaged(listener, "didFinishDownloadOperation:", (long)AssetStatus.NetworkError));
        }

        [ObjCSelector("getLatestLanguageVersion::::")]
        private unsafe NSString GetLatestLanguageVersion(NSString lang, NSString authToken, long stack, IntPtr outStatus)
        {
            *(long*)outStatus = (long)AssetStatus.NetworkError;
            return null;
        }
    }
}
