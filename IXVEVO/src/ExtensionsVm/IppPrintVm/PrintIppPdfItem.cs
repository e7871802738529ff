/*
 * Carries one PDF file for the IPP print view model, together with its page count, password flag
 * and image objects, which callers set after construction. CurrentSelectedFile returns the file
 * given to the constructor.
 */
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Logger;

using IXVEVO.Jarvis.HpSysUtils;
using Microsoft.CSharp;
using IXVEVO.Jarvis.EventService.Dto;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
	public class PrintIppPdfItem
	{
		IXVEVO.Jarvis.Storage.IHPFile _file;
		IXVEVO.Jarvis.Logger.ILogHelper _logger;
		PrintIppViewModel _ippPrintViewModel;
		public PrintIppPdfItem(IXVEVO.Jarvis.Storage.IHPFile file, IXVEVO.Jarvis.Logger.ILogHelper logger, PrintIppViewModel ippPrintViewModel)
		{
			_file = file;
			_logger = logger;
			_ippPrintViewModel = ippPrintViewModel;
		}

		public uint PageCount { get; set; }

		public IPrintImageItem PrintImageItem { get; set; }

		public bool RequiresPassword { get; set; }

		public object BmpImageSource
		{
			get;
			set;
		}
		

		public IXVEVO.Jarvis.Storage.IHPFile CurrentSelectedFile => _file;
		
	}
}
