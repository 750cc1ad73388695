/*
 * Fills AcroForm fields in a list of PDF files and merges the results into one PDF, exposed to COM
 * clients through an IDispatch interface. A caller first registers field values, optional new
 * field names and source files. These live on the instance and persist across calls until the
 * clear methods empty them. SetFieldValuesAndMergeFiles then passes each source to
 * SetFieldValuesAndName, which writes a filled copy to the temp folder. It collects those copies,
 * merges them in order into the destination and deletes the copies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using iTextSharp.text.pdf;

namespace SelnoVex {
    /// <summary>
    /// Late-bound COM clients call through this dispatch interface, and the DispId values fix each
    /// member's dispatch number.
    /// </summary>
    [Guid("19620310-1111-4301-8356-D680E174F135")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _PDFWorkerCom
    {
        [DispId(1)]
        void PDFFieldsAdd(string FieldName, string FieldValue, string FieldNewName = null);
    
        [DispId(2)]
        void PDFFieldsClear();
        
        [DispId(3)]
        void PDFListAddFile(string PDFFile);
        
        [DispId(4)]
        void PDFListClear();
        
        [DispId(5)]
        void SetFieldValuesAndMergeFiles(string destinationfile);
        
        [DispId(6)]
        string SetFieldValuesAndName(string inputFile);
    }

    /// <summary>
    /// With ClassInterfaceType.None, COM sees only the members of _PDFWorkerCom, and the ProgId is
    /// the name clients use to create the object.
    /// </summary>
    [Guid("19620310-1111-4301-8356-D680E174F136")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("PDFWorker.PDFWorker")]
    public class PDFWorker : _PDFWorkerCom
    {
        /// <summary>
        /// Paths to fill and merge, kept in insertion order, which becomes the document order of
        /// the merged file.
        /// </summary>
        private List<string> sourceFiles;
        /// <summary>
        /// Maps an original field name to the value written into it.
        /// </summary>
        private Dictionary<string, string> fieldsToChangeVals;
        /// <summary>
        /// Maps an original field name to its new name; every key here is also in
        /// fieldsToChangeVals, because PDFFieldsAdd adds here only after that Add succeeds and
        /// PDFFieldsClear empties both.
        /// </summary>
        private Dictionary<string, string> fieldsToChangeName;

        public PDFWorker()
        {
            sourceFiles = new List<string>();
            fieldsToChangeVals = new Dictionary<string, string>();
            fieldsToChangeName = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns the folder from Path.GetTempPath, where filled copies are written.
        /// </summary>
        private string GetSystemTempPath()
        {
            return Path.GetTempPath();
        }

        public void PDFFieldsAdd(string FieldName, string FieldValue, string FieldNewName = null)
        {
            try
            {
                // A duplicate or null FieldName makes Add throw before anything is stored, so each
                // field can be registered once until PDFFieldsClear runs.
                fieldsToChangeVals.Add(FieldName, FieldValue);
                if (FieldNewName != null)
                {
                    fieldsToChangeName.Add(FieldName, FieldNewName);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void PDFFieldsClear()
        {
            try
            {
                fieldsToChangeVals.Clear();
                fieldsToChangeName.Clear();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void PDFListAddFile(string PDFFile)
        {
            try
            {
                sourceFiles.Add(PDFFile);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void PDFListClear()
        {
            try
            {
                sourceFiles.Clear();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SetFieldValuesAndMergeFiles(string destinationfile)
        {
            List<string> outputFiles = new List<string>();
            try
            {
                // The old destination is removed before any work, so if a later step throws, no
                // file remains at that path.
                if (File.Exists(destinationfile))
                {
                    File.Delete(destinationfile);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                foreach (string inputFile in sourceFiles)
                {
                    // A missing source throws here and stops the whole run; the finally block
                    // still removes the copies made so far.
                    string outputFile = SetFieldValuesAndName(inputFile);
                    if (File.Exists(outputFile))
                    {
                        outputFiles.Add(outputFile);
                    }
                }
                // Copies are merged in the order of sourceFiles.
                MergeFiles(destinationfile, outputFiles);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The temp files are deleted whether the merge succeeded or failed.
                foreach (string outputFile in outputFiles)
                {
                    // A temp file that cannot be deleted is left behind rather than failing the
                    // merge or hiding the error that stopped it.
                    try
                    {
                        File.Delete(outputFile);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public string SetFieldValuesAndName(string inputFile)
        {
            string result = null;
            FileStream outputStream = null;
            try
            {
                if (!File.Exists(inputFile))
                {
                    throw new Exception("File not found: \r\n" + inputFile);
                }
                PdfReader pdfReader = new PdfReader(inputFile);
                // GetRandomFileName returns a name such as x1y2z3ab.c4d; dropping its extension
                // and adding .pdf gives x1y2z3ab.pdf in the temp folder.
                string outputFile = Path.Combine(GetSystemTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".pdf");
                // The stamper owns this FileStream and closes it on Close(); if an exception is
                // thrown before Close, the catch below closes the stream and deletes the temp file.
                outputStream = new FileStream(outputFile, FileMode.Create);
                PdfStamper pdfStamper = new PdfStamper(pdfReader, outputStream);
                var fieldsCollection = pdfStamper.AcroFields;
                // Values are set while fields still have their original names, before the renames
                // below. Names with no positions in this PDF are skipped, so one field list can
                // serve forms that differ.
                foreach (var fieldToChangeVal in fieldsToChangeVals)
                {
                    IList<AcroFields.FieldPosition> fieldPositions =
                        fieldsCollection.GetFieldPositions(fieldToChangeVal.Key);
                    if ((fieldPositions != null) && (fieldPositions.Count > 0))
                    {
                        fieldsCollection.SetField(fieldToChangeVal.Key, fieldToChangeVal.Value);
                    }
                }
                foreach (var fieldToChangeName in fieldsToChangeName)
                {
                    IList<AcroFields.FieldPosition> fieldPositions =
                        fieldsCollection.GetFieldPositions(fieldToChangeName.Key);
                    if ((fieldPositions != null) && (fieldPositions.Count > 0))
                    {
                        fieldsCollection.RenameField(fieldToChangeName.Key, fieldToChangeName.Value);
                    }
                }
                // Closing the stamper writes the filled PDF and closes outputStream; only after
                // this is the file a complete document.
                pdfStamper.Close();
                // A COM caller of this method owns the returned temp file and must delete it,
                // while SetFieldValuesAndMergeFiles deletes its copies itself.
                result = outputFile;
            }
            catch (Exception ex)
            {
                // The reader has read the whole input and holds no file open.
                if (outputStream != null)
                {
                    outputStream.Close();
                    File.Delete(outputStream.Name);
                }
                throw ex;
            }
            return result;
        }

        private void MergeFiles(string destinationFile, List<string> sourceFiles)
        {
            byte[] content;
            using (MemoryStream stream = new MemoryStream())
            {
                PdfCopyFields copy = new PdfCopyFields(stream);
                foreach (var f in sourceFiles)
                {
                    // Each file is read into a byte array, so no handle stays open on it and the
                    // temp copies can be deleted afterwards.
                    copy.AddDocument(new PdfReader(File.ReadAllBytes(f)));
                }
                copy.Close();
                // The merged PDF is built in memory, and the destination is written only after
                // every document has been added.
                content = stream.ToArray();
            }
            File.WriteAllBytes(destinationFile, content);
        }

        /// <summary>
        /// Prints the field count and each field's name and current value to the debug output;
        /// Debug.Print calls are dropped from builds without the DEBUG symbol.
        /// </summary>
        private void ListPdfFieldsIText(string file)
        {
            PdfReader reader = new PdfReader(file);
            Debug.Print("List PDF Field Collection of: " + file);
            Debug.Print("Field Count: " + reader.AcroFields.Fields.Count);
            foreach (var entry in reader.AcroFields.Fields)
            {
                Debug.Print(entry.Key + ": " + reader.AcroFields.GetField(entry.Key));
            }
        }
    }
}
