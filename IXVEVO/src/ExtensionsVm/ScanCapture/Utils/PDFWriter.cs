/*
 * Writes a multi-page PDF by hand into a storage file, with one JPEG image per page. StartFile
 * opens the target and writes the header. Each InsertImage or InsertImageStream call copies one
 * JPEG as a DCTDecode image object, then adds its content stream and page object. EndFile writes
 * the Pages tree, catalog, info object, cross-reference table and trailer, then saves. The
 * instance carries state across these calls: the byte offset of every object, the running list of
 * page references and the reserved Pages object number. A failed insert closes and deletes the
 * whole file, so later inserts return false until StartFile is called again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Foundation;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using System.Threading.Tasks;
using CoreGraphics;
using Newtonsoft.Json;
using ImageIO;
using CoreFoundation;

namespace IXVEVO.ExtensionsVm.ScanCapture.Utils
{
    public class PDFWriter
    {
        /// <summary>
        /// Image XObject dictionary. {3} is the whole JPEG byte length because the file bytes are
        /// copied unchanged, and {4} is chosen from the JPEG component count.
        /// </summary>
        private const string PDF_IMAGE_HEADER = "<</Type /XObject /Subtype /Image /Name /Im{0} /Width {1} /Height {2} /Length {3} /ColorSpace {4} /BitsPerComponent 8 /Filter [ /DCTDecode ] >> stream\r";
        private const string PDF_IMAGE_FOOTER_1 = "<< /Length {0} \r>>\rstream\r{1}endstream\rendobj\r";
        private const string PDF_IMAGE_FOOTER_2 = "<<\r/Type /Page\r/MediaBox [0 0 {0} {1}]\r";
        private const string PDF_IMAGE_FOOTER_3 = "/Parent {0} 0 R \r/Rotate 0 /Resources <<\r/ProcSet [/PDF /ImageC /ImageB /ImageI]\r/XObject <<\r/Im{1} {2} 0 R\r >>\r >>\r/Contents [ {3} 0 R\r]\r>>\rendobj\r";
        /// <summary>
        /// Writes its own object header because the Pages object number is reserved in EndPage
        /// rather than taken through AddObj.
        /// </summary>
        private const string PDF_ENDFILE_1 = "{0} 0 obj\r<<\r/Type /Pages\r/Kids [{1}]\r/Count {2}\r>>\rendobj\r";
        private const string PDF_ENDFILE_2 = "<<\r/Type /Catalog\r/Pages {0} 0 R  \r>>\rendobj\r";
        private const string PDF_ENDFILE_3 = "<< /Creator ()\r/CreationDate ()\r/Author ()\r/Producer ()\r/Title ()\r/Subject ()\r>>\rendobj\r";
        /// <summary>
        /// Cross-reference table and trailer. The count includes the free entry for object 0, {1}
        /// holds one line per recorded offset, and {5} is the offset of the xref keyword.
        /// </summary>
        private const string PDF_ENDFILE_4 = "xref\r0 {0}\r0000000000 65535 f \r{1}trailer\r<<\r/Size {2}\r/Root {3} 0 R\r/Info {4} 0 R\r>>\rstartxref\r{5}\r%%EOF\r";

        /// <summary>
        /// Byte offset of each object in order, so object number N sits at index N - 1. A 0 entry
        /// marks the Pages object until EndFile fills it in.
        /// </summary>
        protected List<ulong> m_ObjList = null;
        protected uint m_width = 0;
        protected uint m_height = 0;
        /// <summary>
        /// Number of the current image's XObject, which the page object references.
        /// </summary>
        protected int m_obj = 0;
        /// <summary>
        /// Number reserved for the single Pages object, or 0 before the first page.
        /// </summary>
        protected int m_pages_obj = 0;
        /// <summary>
        /// Kids entries collected so far, such as " 3 0 R 7 0 R".
        /// </summary>
        protected string m_pageList = null;
        /// <summary>
        /// Counts the pages added and names each image /Im1, /Im2 and so on.
        /// </summary>
        protected int m_imageNumber = 0;
        protected IHPFile _doc = null;
        private ILogHelper _logger = null;
        private Stream _fileStream = null;

        public PDFWriter(ILogHelper logger)
        {
            _logger = logger;
        }

        protected byte[] ToBuffer(string s) => System.Text.Encoding.UTF8.GetBytes(s);

        protected async Task<ulong> CurrentStreamPosition()
        {
            return await _doc.CurrentStreamPosition();
        }

        /// <summary>
        /// Truncates the file at the current write position so that no bytes of an older, longer
        /// file survive. It then closes the file and clears _doc. With no open file it does
        /// nothing.
        /// </summary>
        protected async Task Save()
        {
            if (_doc != null)
            {
                ulong pos = await CurrentStreamPosition();
                _fileStream.SetLength((long)pos);

                // clos storage file
                await _doc.CloseAsync();

                _doc = null;
            }
        }

        /// <summary>
        /// Closes any file still open and resets all object bookkeeping so numbering restarts at 1.
        /// It then writes the PDF header at the start of the new file.
        /// </summary>
        public async Task StartFile(IHPFile file)
        {
            // Save current pdf file
            await Save();

            // create a new one
            _doc = file;
            m_ObjList = null;
            m_obj = 0;
            m_pages_obj = 0;
            m_pageList = null;
            m_imageNumber = 0;

            var fileStream = await _doc.OpenAsync(JStorageFileAccess.Write);
            _fileStream = fileStream;
            _fileStream.Seek(0, SeekOrigin.Begin);

            _doc.WriteBuffer(ToBuffer("%PDF-1.7\r"), 0);
        }

        /// <summary>
        /// Records the offset before writing the "N G obj" line, so the xref entry points at the
        /// object header. The returned number is the new list count, so numbering starts at 1.
        /// </summary>
        protected async Task<int> AddObj(int gen_num)
        {
            if (m_ObjList == null)
            {
                m_ObjList = new List<ulong>();
            }
            m_ObjList.Add(await CurrentStreamPosition());
            string tmp = m_ObjList.Count.ToString() + " " + gen_num.ToString() + " obj\r";
            _doc.WriteBuffer(ToBuffer(tmp));

            return m_ObjList.Count;
        }

        /// <summary>
        /// Disposes the stream it is given. A null stream, a false result or any exception leaves
        /// bSucceed false, and that closes and deletes the PDF.
        /// </summary>
        public async Task<bool> InsertImageStream(System.IO.Stream pImageStream)
        {
            bool bSucceed = false;
            try
            {
                if (null != pImageStream)
                {
                    using (pImageStream)
                    {
                        bSucceed = await AddImageToDoc(pImageStream);
                        if (!bSucceed)
                        {
                            _logger.LogError("InsertImageStream: Faild to add image into the pdf doc");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.LogException(nameof(InsertImageStream), ex);
            }

            if (!bSucceed)
            {
                try
                {
                    // Kept before Save because Save sets _doc to null.
                    var doc = _doc;
                    // Save pdf file if failed
                    await Save();
                    // delete pdf file
                    if (doc != null) await doc.DeleteAsync();
                }
                catch (Exception ex)
                {
                    _logger?.LogException(nameof(InsertImageStream), ex);
                }
            }
            return bSucceed;
        }

        /// <summary>
        /// Fills m_width, m_height and dpi from the image, then writes the image object. The header
        /// needs the bit depth, so it is written only after the first chunk is read, and each later
        /// chunk is copied as is.
        /// </summary>
        private async Task<bool> AddImageToDoc(Stream pImageStream)
        {
            bool bSucceed = false;

            if (_doc != null)
            {
                int iBitDepth;

                // Image handle to serach image propertys
                int dpi = 0;

                // get image's property.
                await ImageObjectUtils.GetImageProperties(pImageStream,
                    (width) =>
                    {
                        m_width = (uint)width;
                    },
                    (height) =>
                    {
                        m_height = (uint)height;
                    },
                    (resolution) =>
                    {
                        dpi = resolution;
                    }
                );

                // Incremented before writing, so the first image becomes /Im1.
                m_imageNumber++;

                long lImageLength = pImageStream.Length;
                pImageStream.Seek(0, System.IO.SeekOrigin.Begin);
                byte[] abyBuffer = new byte[1024];
                MemoryStream memstrm = new MemoryStream();

                // Write the contents of jpg file to this stream. 
                // Search for the FF C0 Block in the jpeg buffer after writing each buffer(1024 bytes).
                // Once FF C0 block is we will get the BitDepth for the image data.
                // Write PDF Image header and image data.
                // Write ending. 
                // One Blcok will consist of one page of jpg.

                bool bHeaderWritten = false;
                long lTotalBytesRead = 0;
                while (lTotalBytesRead < lImageLength)
                {
                    int iBytesRead = pImageStream.Read(abyBuffer, 0, 1024);
                    lTotalBytesRead += iBytesRead;
                    if (iBytesRead == 0)
                    {
                        break;
                    }

                    if (bHeaderWritten)
                    {
                        _doc.WriteBuffer(abyBuffer, 0, iBytesRead);
                        continue;
                    }

                    memstrm.Write(abyBuffer, 0, iBytesRead);
                    // Only the first chunk, at most 1024 bytes, reaches FindBitDepth, because the
                    // header is written in this same pass. A result of 8 selects /DeviceGray and
                    // any other result selects /DeviceRGB.
                    iBitDepth = FindBitDepth(memstrm.ToArray());

                    m_obj = await AddObj(0);
                    _doc.WriteBuffer(ToBuffer(String.Format(PDF_IMAGE_HEADER,
                        m_imageNumber.ToString(),
                        m_width.ToString(),
                        m_height.ToString(),
                        lImageLength.ToString(),
                        ((8 == iBitDepth) ? "/DeviceGray" : "/DeviceRGB"))
                    ), 0);

                    _doc.WriteBuffer(abyBuffer, 0, iBytesRead);
                    memstrm.Dispose();
                    bHeaderWritten = true;
                }

                _doc.WriteBuffer(ToBuffer("endstream\rendobj\r"));

                bSucceed = await EndPage(dpi);
            }

            return bSucceed;
        }

        /// <summary>
        /// Reads the JPEG from a storage file and closes that file. Failure handling matches
        /// InsertImageStream.
        /// </summary>
        public async Task<bool> InsertImage(IHPFile file)
        {
            bool bSucceed = false;

            try
            {
                using (var pImageStream = await file.OpenAsync(JStorageFileAccess.Read))
                {
                    bSucceed = await AddImageToDoc(pImageStream);
                    if (!bSucceed)
                    {
                        _logger.LogError("InsertImage: Faild to add image into the pdf doc");
                    }
                    await file.CloseAsync();
                }
            }
            catch (Exception ex)
            {
                _logger?.LogException(nameof(InsertImage), ex);
            }

            if (!bSucceed)
            {
                try
                {
                    var doc = _doc;
                    // Save pdf file if failed
                    await Save();
                    // delete pdf file
                    if (doc != null) await doc.DeleteAsync();
                }
                catch (Exception ex)
                {
                    _logger?.LogException(nameof(InsertImage), ex);
                }
            }
            return bSucceed;
        }

        /// <summary>
        /// Walks the JPEG marker segments after SOI, using each 2-byte big-endian length to jump to
        /// the next marker. At an SOF0 marker (FF C0), the byte 9 past FF is the component count,
        /// so 1 component gives 8 (gray) and 3 give 24. Returns 0 when the buffer ends first, and
        /// -1 when the data is not a JPEG or an expected FF is missing.
        /// </summary>
        private int FindBitDepth(byte[] buff)
        {
            if (buff.Length > 11 && buff[0] == 0xFF && buff[1] == 0xD8)
            {
                // buff[2..3] is the marker after SOI and buff[4..5] is that segment's length. The
                // length counts its own two bytes, so position 4 plus the length lands on the next
                // FF.
                int iSOIMarkerLen = ((buff[4] << 8) + buff[5]);
                int iArrayPosition = 4;

                // sizeof (SOI Marker Length)
                while (iArrayPosition < buff.Length)
                {
                    // go to the next block. 
                    iArrayPosition += iSOIMarkerLen;

                    // check for end of the buffer.
                    if ((iArrayPosition + 9) >= buff.Length)
                        return 0;

                    // check for next block starting marker.
                    if (buff[iArrayPosition] != 0xFF)
                        return -1;

                    // check for FF C0 and return the bit depth, Baseline, " C0 FF " and " FF C0 " is the same marker. So checking either of them..
                    if (buff[iArrayPosition + 1] == 0xC0)
                        return buff[iArrayPosition + 9] * 8;

                    // increment the buffer pointer
                    iArrayPosition += 2;

                    iSOIMarkerLen = ((buff[iArrayPosition] << 8) + buff[iArrayPosition + 1]);

                }


            }
            return -1;
        }

        /// <summary>
        /// Sizes the page in points from pixels and resolution: 2550 x 3300 pixels at 300 dpi give
        /// 612.00 x 792.00. Writes the content stream that scales the image to that box, then the
        /// page object, which points at the Pages object, the image and the content.
        /// </summary>
        private async Task<bool> EndPage(double dpi)
        {
            bool bSucceed = false;
            double width = (m_width * 72) / dpi;
            double height = (m_height * 72) / dpi;
            if (m_obj > 0)
            {
                // /Length is the character count, which equals the byte count because this text is
                // ASCII.
                string tmp = "q " +
                    width.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + " 0 0 " +
                    height.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + " 0.00 0.00 cm 1 g /Im" +
                    m_imageNumber.ToString() + " Do Q\r";

                int image_obj = await AddObj(0);

                _doc.WriteBuffer(ToBuffer(String.Format(PDF_IMAGE_FOOTER_1,
                    tmp.Length,
                    tmp)));


                int pg_obj = await AddObj(0);

                _doc.WriteBuffer(ToBuffer(String.Format(PDF_IMAGE_FOOTER_2,
                    Math.Ceiling(width),
                    Math.Ceiling(height))));

                // The first page reserves the Pages object number with a placeholder offset, so it
                // follows that page's objects: image 1, content 2, page 3, Pages 4. EndFile later
                // writes the object and replaces the 0.
                if (m_pages_obj == 0)
                {
                    m_ObjList.Add(0);
                    m_pages_obj = m_ObjList.Count;
                }
                m_pageList = m_pageList + " " + pg_obj.ToString() + " 0 R";

                _doc.WriteBuffer(ToBuffer(String.Format(PDF_IMAGE_FOOTER_3,
                        m_pages_obj.ToString(),
                        m_imageNumber.ToString(),
                        m_obj.ToString(),
                        image_obj.ToString())));

                bSucceed = true;
            }
            return bSucceed;
        }

        /// <summary>
        /// With no page added, it only saves. Otherwise it writes the Pages object at its reserved
        /// number, then the catalog and an empty info object through AddObj, and finally the xref
        /// table and trailer built from every recorded offset.
        /// </summary>
        public async Task EndFile()
        {
            if (m_pages_obj > 0)
            {
                // /Count uses the image number, which equals the number of pages added.
                var numPages = this.m_imageNumber;
                m_ObjList[m_pages_obj - 1] = await CurrentStreamPosition();
                _doc.WriteBuffer(ToBuffer(String.Format(PDF_ENDFILE_1,
                    m_pages_obj.ToString(),
                    m_pageList,
                    numPages.ToString())));

                int cat_obj = await AddObj(0);

                _doc.WriteBuffer(ToBuffer(String.Format(PDF_ENDFILE_2,
                    m_pages_obj.ToString())));


                int info_obj = await AddObj(0);
                _doc.WriteBuffer(ToBuffer(PDF_ENDFILE_3));


                ulong xref_pos = await CurrentStreamPosition();
                // Each offset becomes a 10-digit entry such as "0000001234 00000 n ", one per
                // object in number order.
                string xref = m_ObjList.Aggregate<ulong, string>(null, (current, val) => current + val.ToString("0000000000", System.Globalization.CultureInfo.InvariantCulture) + " 00000 n \r");

                _doc.WriteBuffer(ToBuffer(String.Format(PDF_ENDFILE_4,
                    (m_ObjList.Count + 1).ToString(),
                    xref,
                    (m_ObjList.Count + 1).ToString(),
                    cat_obj.ToString(),
                    info_obj.ToString(),
                    xref_pos.ToString())));
            }
            await Save();
        }
    }
}
