using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace PdfMnS
{
    /// <summary>
    /// The PDF work of the window: opening files (repairing broken ones through PdfRepair).
    /// </summary>
    internal static class PdfWork
    {
        /// <summary>
        /// Opens a PDF for import; a file PDFsharp can't read is retried once with a rebuilt xref
        /// table, and when that can't be made the first error stands.
        /// </summary>
        public static PdfDocument Open(string path)
        {
            try { return PdfReader.Open(path, PdfDocumentOpenMode.Import); }
            catch
            {
                byte[] fixedPdf = PdfRepair.RebuildXref(File.ReadAllBytes(path));
                if (fixedPdf == null) throw;
                return PdfReader.Open(new MemoryStream(fixedPdf), PdfDocumentOpenMode.Import);
            }
        }
    }
}
