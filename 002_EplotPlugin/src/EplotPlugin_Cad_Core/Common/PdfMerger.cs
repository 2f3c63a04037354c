/*
 * Concatenates the pages of the given PDF files, in list order, into one new PDF and saves it to
 * the output path. The async variant runs the same merge on a thread-pool thread.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace EplotPlugin_Cad_Core.Common
{
    public class PdfMerger
    {
        public void MergeFiles(List<string> sourceFiles, string outputPath)
        {
            using (PdfDocument output = new PdfDocument())
            {
                foreach (string file in sourceFiles)
                {
                    // Pages can only be copied into another document with AddPage when their
                    // source was opened in Import mode.
                    using (PdfDocument input = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                    {
                        foreach (PdfPage page in input.Pages)
                        {
                            output.AddPage(page);
                        }
                    }
                }
                // GetFullPath first so a bare file name still yields a directory. This runs only
                // after every input has been read, so a failing input means no output file is
                // saved.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath)));
                output.Save(outputPath);
            }
        }

        public Task MergeFilesAsync(List<string> sourceFiles, string outputPath)
        {
            return Task.Run(() => MergeFiles(sourceFiles, outputPath));
        }
    }
}
