/*
 * Drives PDFWorker through its COM interface the way a script would, then reopens each result with
 * the iTextSharp reader to check field names and values. xUnit builds a new instance for each
 * test, so every test gets its own random temp folder, which Dispose deletes with its contents.
 * The sample forms are read from the Data folder beside the test binaries.
 */
using System;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using Microsoft.VisualBasic;
using Xunit;

namespace SelnoVex.Tests
{
    // The tests of one class run one after another, so the temp folder holds only their files.
    public class PDFWorkerTests : IDisposable
    {
        private static readonly string FormA = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "FormA.pdf");
        private static readonly string FormB = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "FormB.pdf");
        /// <summary>
        /// This runs once per test instance, because it is a field initializer.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // As a script does: CreateObject("PDFWorker.PDFWorker"), then calls through the COM interface.
        private static _PDFWorkerCom CreateWorker()
        {
            return (_PDFWorkerCom)Interaction.CreateObject("PDFWorker.PDFWorker");
        }

        private static string[] FieldNames(AcroFields fields)
        {
            // Sorting makes the comparisons independent of the dictionary's key order.
            return fields.Fields.Keys.OrderBy(name => name).ToArray();
        }

        [Fact]
        public void FillOneFormSetsValuesSkipsAbsentNamesThenRenames()
        {
            var worker = CreateWorker();
            worker.PDFFieldsAdd("Name", "Ada");
            worker.PDFFieldsAdd("City", "London", "Town");
            worker.PDFFieldsAdd("Missing", "x", "Other");

            // The filled copy goes to the system temp folder, and the test must delete it itself.
            string output = worker.SetFieldValuesAndName(FormA);
            try
            {
                Assert.StartsWith(Path.GetTempPath(), output);
                var fields = new PdfReader(output).AcroFields;
                Assert.Equal(new[] { "Name", "Town" }, FieldNames(fields));
                Assert.Equal("Ada", fields.GetField("Name"));
                Assert.Equal("London", fields.GetField("Town"));
            }
            finally
            {
                File.Delete(output);
            }
        }

        [Fact]
        public void MergeFillsEverySourceAndLeavesNoTempFile()
        {
            string destination = Path.Combine(folder, "merged.pdf");
            var tempFilesBefore = Directory.GetFiles(Path.GetTempPath(), "*.pdf");
            var worker = CreateWorker();
            worker.PDFFieldsAdd("Name", "Ada");
            worker.PDFFieldsAdd("Email", "ada@example.org");
            worker.PDFListAddFile(FormA);
            worker.PDFListAddFile(FormB);

            worker.SetFieldValuesAndMergeFiles(destination);

            var fields = new PdfReader(destination).AcroFields;
            // The merged document holds the fields of both sources, with each name appearing once.
            Assert.Equal(new[] { "City", "Email", "Name" }, FieldNames(fields));
            Assert.Equal("Ada", fields.GetField("Name"));
            Assert.Equal("ada@example.org", fields.GetField("Email"));
            Assert.Equal(tempFilesBefore, Directory.GetFiles(Path.GetTempPath(), "*.pdf"));
        }

        [Fact]
        public void MergeWithMissingSourceThrowsAndRemovesOldDestination()
        {
            string destination = Path.Combine(folder, "merged.pdf");
            // This placeholder lets the test show that a failed merge deletes an existing
            // destination rather than leaving it.
            File.WriteAllText(destination, "old");
            var worker = CreateWorker();
            worker.PDFListAddFile(FormA);
            worker.PDFListAddFile(Path.Combine(folder, "absent.pdf"));

            // Assert.Throws matches the exact type, so the worker must throw Exception itself and
            // not a subclass.
            var error = Assert.Throws<Exception>(() => worker.SetFieldValuesAndMergeFiles(destination));

            Assert.StartsWith("File not found", error.Message);
            Assert.False(File.Exists(destination));
        }

        [Fact]
        public void DuplicateFieldThrowsUntilClearedAndClearEmptiesBothLists()
        {
            string destination = Path.Combine(folder, "merged.pdf");
            var worker = CreateWorker();
            worker.PDFFieldsAdd("Name", "Ada", "Person");
            // Adding a name that is already queued throws, even when the value differs.
            Assert.Throws<ArgumentException>(() => worker.PDFFieldsAdd("Name", "Bob"));
            worker.PDFListAddFile(Path.Combine(folder, "absent.pdf"));

            worker.PDFFieldsClear();
            worker.PDFListClear();
            worker.PDFFieldsAdd("City", "London");
            worker.PDFListAddFile(FormA);
            worker.SetFieldValuesAndMergeFiles(destination);

            var fields = new PdfReader(destination).AcroFields;
            // Name keeps its name and stays empty, which shows that clearing removed both the
            // value "Ada" and the rename to "Person".
            Assert.Equal("", fields.GetField("Name"));
            Assert.Equal("London", fields.GetField("City"));
        }
    }
}
