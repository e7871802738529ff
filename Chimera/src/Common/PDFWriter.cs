/*
 * Builds a PDF with one JPEG image per page by streaming the image bytes into the file. StartFile
 * opens the target and writes the header. Each InsertImage call copies an image as a DCT-encoded
 * XObject, then EndPage adds a content stream and a page object for it. EndFile writes the page
 * tree, catalog, info dictionary, cross-reference table and trailer, then closes the file. AddObj
 * records the byte offset of every object, so calls must run in the order StartFile, InsertImage
 * one or more times, then EndFile.
 */
#region -using-

using System;
using System.IO;
using PCLStorage;
using System.Globalization;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

#endregion

#region -aliases-

using FileAccess = PCLStorage.FileAccess;
#endregion

namespace Common
{
    /// <summary>
    /// Programmatic generation of PDF files.
    /// </summary>
    public class PDFWriter
    {
        #region Constants

        /// <summary>
        /// Body of an image object, whose "N 0 obj" line AddObj writes first. The file bytes are
        /// copied unchanged as the stream data.
        /// </summary>
        private const string PDF_IMAGE_HEADER =
            "<</Type /XObject " +
            "/Subtype /Image " +
            "/Name /Im{0} " +
            "/Width {1} " +
            "/Height {2} " +
            "/Length {3} " +
            "/ColorSpace {4} " +
            "/BitsPerComponent 8 " +
            "/Filter [ /DCTDecode ] " +
            ">> stream\r";

        private const string PDF_IMAGE_FOOTER_1 = "<< /Length {0} \r>>\rstream\r{1}endstream\rendobj\r";

        /// <summary>
        /// First half of a page object, with the MediaBox in points. The rest is written once the
        /// page tree's object number is known.
        /// </summary>
        private const string PDF_IMAGE_FOOTER_2 =
            "<<\r" +
            "/Type /Page\r" +
            "/MediaBox [0 0 {0} {1}]\r";

        private const string PDF_IMAGE_FOOTER_3 =
            "/Parent {0} 0 R \r" +
            "/Rotate 0 /Resources <<\r" +
            "/ProcSet [/PDF /ImageC /ImageB /ImageI]\r" +
            "/XObject <<\r" +
            "/Im{1} {2} 0 R\r" +
            " >>\r" +
            " >>\r" +
            "/Contents [ {3} 0 R\r" +
            "]\r" +
            ">>\r" +
            "endobj\r";

        private const string PDF_ENDFILE_1 =
            "{0} 0 obj\r" +
            "<<\r" +
            "/Type /Pages\r" +
            "/Kids [{1}]\r" +
            "/Count {2}\r" +
            ">>\r" +
            "endobj\r";

        private const string PDF_ENDFILE_2 =
            "<<\r" +
            "/Type /Catalog\r" +
            "/Pages {0} 0 R  \r" +
            ">>\r" +
            "endobj\r";

        private const string PDF_ENDFILE_3 =
            "<< /Creator ()\r" +
            "/CreationDate ()\r" +
            "/Author ()\r" +
            "/Producer ()\r" +
            "/Title ()\r" +
            "/Subject ()\r" +
            ">>\r" +
            "endobj\r";

        /// <summary>
        /// Each offset line put into {1} is exactly 20 bytes, and entry 0 is the required free
        /// entry, so the sizes passed in are the object count plus one.
        /// </summary>
        private const string PDF_ENDFILE_4 =
            "xref\r" +
            "0 {0}\r" +
            "0000000000 65535 f \r" +
            "{1}" +
            "trailer\r" +
            "<<\r" +
            "/Size {2}\r" +
            "/Root {3} 0 R\r" +
            "/Info {4} 0 R\r" +
            ">>\r" +
            "startxref\r" +
            "{5}\r" +
            "%%EOF\r";

        #endregion

        #region Properties

        /// <summary>
        /// Raw image bytes go here directly while text goes through m_writer, so the writer must be
        /// flushed before raw writes to keep the two in order.
        /// </summary>
        protected Stream m_fp;
        private StreamWriter m_writer;
        /// <summary>
        /// Byte offsets of objects, where index i holds object i+1. A placeholder 0 is later
        /// patched for the page tree.
        /// </summary>
        protected List<ulong> m_ObjList;
        protected uint m_width;
        protected uint m_height;
        /// <summary>
        /// Object number of the latest image XObject (m_obj) and of the page tree (m_pages_obj, 0
        /// until the first page ends).
        /// </summary>
        protected int m_obj;
        protected int m_pages_obj;
        protected string m_pageList;
        /// <summary>
        /// Counts the images in the current file; it names each XObject /ImN and becomes the page
        /// count.
        /// </summary>
        protected int m_imageNumber;
        protected PCLStorage.IFile _doc;

        #endregion

        #region Construction & Destruction

        /// <summary>
        /// Initialize the PDF image object.
        /// </summary>
        public PDFWriter()
        {
            m_fp = null;
            m_ObjList = null;
            m_height = 0;
            m_obj = 0;
            m_width = 0;
            m_pageList = null;
            m_pages_obj = 0;
            m_imageNumber = 0;
            m_writer = null;
        }

        #endregion

        #region Internal Excution

        /// <summary>
        /// Get the current position in the PDF stream.
        /// </summary>
        protected async Task<ulong> CurrentStreamPosition()
        {
            // Flush in current position
            await m_writer.FlushAsync();
            // Flushing first makes the position include text still buffered in the writer, which
            // an xref offset needs.
            return (ulong)m_fp.Position;
        }

        /// <summary>
        /// A null m_fp is how the other methods tell that no file is open.
        /// </summary>
        protected async Task Save()
        {
            if (m_fp != null)
            {
                await m_writer.FlushAsync();
                m_writer.Dispose();
                m_fp.Dispose();
                m_fp = null;
            }
        }

        #endregion

        #region Creating a PDF file

        /// <summary>
        /// Begin a new PDF file.
        /// </summary>
        /// <param name="file">File.</param>
        public async Task StartFile(IFile file)
        {
            // A file left open by an earlier call is closed without a page tree or trailer.
            if (m_fp != null)
            {
                await Save();
            }

            _doc = file;
            m_ObjList = null;
            m_obj = 0;
            m_pages_obj = 0;
            m_pageList = null;
            m_imageNumber = 0;

            m_fp = await file.OpenAsync(FileAccess.ReadAndWrite);
            m_writer = new StreamWriter(m_fp);

            await m_writer.WriteAsync("%PDF-1.7\r");
        }

        /// <summary>
        /// Add an object to the object list.
        /// </summary>
        protected async Task<int> AddObj(int gen_num)
        {
            // Assigns the next object number and writes its header at the current offset; with
            // three objects recorded, this writes "4 0 obj" and returns 4.
            if (m_ObjList == null)
            {
                m_ObjList = new List<ulong>();
            }

            m_ObjList.Add(await CurrentStreamPosition());
            string str = m_ObjList.Count.ToString() + " " + gen_num.ToString() + " obj\r";
            await m_writer.WriteAsync(str);

            return m_ObjList.Count;
        }

        /// <summary>
        /// Insert an image in the current PDF document.
        /// </summary>
        /// <param name="file">Image file.</param>
        public async Task<bool> InsertImage(PCLStorage.IFile file, ImageParams iparams)
        {
            bool succeed = false;

            try
            {
                using (Stream pImageStream = await file.OpenAsync(FileAccess.Read))
                {
                    int dpi = iparams.dpi;
                    uint width = iparams.width;
                    uint height = iparams.height;

                    if (this.m_fp != null)
                    {
                        m_width = width;
                        m_height = height;
                        // Count the number of entries belonging to this pdf

                        m_imageNumber++;

                        long ImageLength = pImageStream.Length;

                        // Insert the image in the PDF output
                        // Seeks image temporary storage to beginning
                        pImageStream.Seek(0, SeekOrigin.Begin);

                        byte[] buffer = new byte[1024];
                        MemoryStream memstrm = new MemoryStream();
                        bool insertedIntoPdf = false;
                        long bytesReadTotal = 0;
                        // Auto-flush pushes each writer call into m_fp at once, because the loop
                        // mixes writer text with raw m_fp writes.
                        m_writer.AutoFlush = true;

                        // The image is copied in 1024-byte chunks. The object header is written
                        // when the first chunk arrives, because the color space depends on bytes
                        // in that chunk.
                        while(bytesReadTotal < ImageLength)
                        {
                            // Read chunk of image from tempfile
                            int numBytesToRead = 1024;
                            int numBytesRead = pImageStream.Read(buffer, 0, numBytesToRead);
                            bytesReadTotal += numBytesRead;

                            if (numBytesRead == 0)
                            {
                                break;
                            }

                            if (insertedIntoPdf == true)
                            {
                                m_fp.Write(buffer, 0, numBytesRead);
                            }
                            else
                            {
                                memstrm.Write(buffer, 0, numBytesRead);
                                // Only the first chunk is inspected, so a frame header past byte
                                // 1024 yields 0 and /DeviceRGB; a result of 8 means one component
                                // and gives /DeviceGray.
                                int bitDepth = this.FindBitDepth(memstrm.ToArray());

                                this.m_obj = await AddObj(0);

                                string header = string.Format(PDF_IMAGE_HEADER,
                                                              m_imageNumber.ToString(),
                                                              m_width.ToString(),
                                                              m_height.ToString(),
                                                              ImageLength.ToString(),
                                                              (bitDepth == 8 ? "/DeviceGray" : "/DeviceRGB"));
                                
                                await m_writer.WriteAsync(header);

                                m_fp.Write(buffer, 0, numBytesRead);

                                memstrm.Dispose();
                                insertedIntoPdf = true;
                            }
                        }

                        await m_writer.WriteAsync("endstream\rendobj\r");

                        succeed = await this.EndPage(dpi);
                    }

                }
            }
            catch (System.Exception ex)
            {
                IXVEVO.Jarvis.Logger.Logging.WriteException(ex);
            }

            // On any failure the document is closed and deleted, so later inserts fail until
            // StartFile runs again. Errors from the delete are ignored.
            if (!succeed)
            {
                await Save();
                try
                {
                    await _doc.DeleteAsync();
                }
                catch (Exception)
                {
                }
            }

            return succeed;
        }

        #endregion

        /// <summary>
        /// Walks JPEG segments after the 0xFFD8 start marker looking for the 0xFFC0 start-of-frame
        /// marker. It returns the component count times 8, 0 if the buffer ends first, or -1 if the
        /// data is not a JPEG or a segment lacks its 0xFF.
        /// </summary>
        private int FindBitDepth(byte[] buff)
        {
            // Is this a jpeg file
            if (buff.Length > 11 && buff[0] == 255 && buff[1] == 216)
            {
                // This looks like a jpeg file
                int skipBytes = buff[4] * 256 + buff[5];

                // Index 4 is the first segment's length, which counts its own two bytes, so adding
                // it lands on the next marker.
                int i = 4;

                while (i < buff.Length)
                {
                    i = i + skipBytes;

                    // The bound leaves room to read the byte at i+9.
                    if (i + 9 >= buff.Length) // last index is byte counter -1
                    {
                        // Did not find the portion we need in the jpeg
                        return 0;
                    }
                    
                    if (buff[i] != 255)
                    {
                        // error occured
                        return -1;
                    }

                    // In a start-of-frame segment, the byte 9 past the marker holds the number of
                    // components.
                    if (buff[i + 1] == 192)
                    {
                        // We found the 0xFFC0 at position i
                        // +9 is the number of bits per pixel.
                        return (buff[i + 9] * 8);
                    }

                    // This is not the interesting portion so move along
                    i = i + 2;
                    skipBytes = buff[i] * 256 + buff[i + 1];
                } // while the Start Of Frame(0xFFC0) is not found
            }

            return -1;
        }

        /// <summary>
        /// Returns false if no image object has been written for this file yet.
        /// </summary>
        private async Task<bool> EndPage(double dpi)
        {
            bool pageEnded = false;

            // Pixels become points at 72 per inch; 2550 by 3300 pixels at 300 dpi give a 612 by
            // 792 page.
            double width = m_width * 72.0 / dpi;
            double height = m_height * 72.0 / dpi;

            // The content stream scales the unit-square image to the full page with the cm matrix
            // and paints it with Do. Its /Length is the character count, which equals the byte
            // count for this ASCII text.
            if (this.m_obj > 0)
            {
                // Add IMAGE FOOTER OBJECT
                string mTemp = "q " + width.ToString("F2", CultureInfo.InvariantCulture) + " 0 0 " + height.ToString("F2", CultureInfo.InvariantCulture) + " 0.00 0.00 cm 1 g /Im" + m_imageNumber.ToString() + " Do Q\r";

                int image_obj = await AddObj(0);
                await m_writer.WriteAsync(string.Format(PDF_IMAGE_FOOTER_1, mTemp.Length, mTemp));

                // Add PAGE OBJECT
                int page_obj = await AddObj(0);
                await m_writer.WriteAsync(string.Format(PDF_IMAGE_FOOTER_2, Math.Ceiling(width).ToString(), Math.Ceiling(height).ToString()));

                // The page tree gets its number on the first page through a 0-offset placeholder
                // with no text written, so every page can name it as /Parent.
                if (this.m_pages_obj == 0)
                {
                    // Add PAGES OBJECT
                    this.m_ObjList.Add(0);
                    this.m_pages_obj = this.m_ObjList.Count;
                }

                this.m_pageList = this.m_pageList + " " + (page_obj).ToString() + " 0 R";

                await m_writer.WriteAsync(string.Format(PDF_IMAGE_FOOTER_3,
                                   this.m_pages_obj.ToString(),
                                   this.m_imageNumber.ToString(),
                                   this.m_obj.ToString(),
                                   image_obj.ToString()));

                pageEnded = true;
            }

            return pageEnded;
        }

        /// <summary>
        /// With no pages recorded, this only closes the file, which then holds just the header.
        /// </summary>
        public async Task EndFile()
        {
            //Add PAGES OBJECT
            if (this.m_pages_obj > 0)
            {
                int numPages = m_imageNumber;
                // The page tree is written now, and its real offset replaces the placeholder from
                // EndPage.
                m_ObjList[this.m_pages_obj - 1] = await CurrentStreamPosition(); //Have to go back to page and change the obj offset.
                await m_writer.WriteAsync(string.Format(PDF_ENDFILE_1,
                                                        this.m_pages_obj.ToString(),
                                                        this.m_pageList,
                                                        numPages.ToString()));


                int cat_obj = await this.AddObj(0);
                await m_writer.WriteAsync(string.Format(PDF_ENDFILE_2,
                                                        this.m_pages_obj.ToString()));


                int info_obj = await this.AddObj(0);
                await m_writer.WriteAsync(PDF_ENDFILE_3);

                ulong saveEnd = await CurrentStreamPosition();
                // The null seed works because null concatenated with a string yields that string.
                // Offsets come out in object-number order.
                string strOffsets = m_ObjList.Aggregate<UInt64, string>(null, (current, val) => current + val.ToString("0000000000", CultureInfo.InvariantCulture) + " 00000 n \r");
                await m_writer.WriteAsync(string.Format(PDF_ENDFILE_4, (m_ObjList.Count + 1).ToString(), strOffsets, (m_ObjList.Count + 1).ToString(), cat_obj.ToString(), info_obj.ToString(), saveEnd.ToString()));
            }

            await this.Save();
        }
    }
}
