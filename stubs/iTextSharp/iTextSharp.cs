// Replacement for iTextSharp 5, which no registry serves here: the members that PDFWorker.cs
// calls, and no others, in iTextSharp 5's shape. The PDF work is handed on to the package
// iTextSharp.LGPLv2.Core (a port of iTextSharp 4.1.6), whose types stand under the alias lgpl.
extern alias lgpl;

using System.Collections.Generic;
using System.IO;

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        internal readonly lgpl::iTextSharp.text.pdf.PdfReader Reader;

        public PdfReader(string filename)
        {
            Reader = new lgpl::iTextSharp.text.pdf.PdfReader(filename);
        }

        public PdfReader(byte[] pdfIn)
        {
            Reader = new lgpl::iTextSharp.text.pdf.PdfReader(pdfIn);
        }

        public AcroFields AcroFields
        {
            get { return new AcroFields(Reader.AcroFields); }
        }
    }

    public class PdfStamper
    {
        private readonly lgpl::iTextSharp.text.pdf.PdfStamper stamper;

        public PdfStamper(PdfReader reader, Stream os)
        {
            stamper = new lgpl::iTextSharp.text.pdf.PdfStamper(reader.Reader, os);
            AcroFields = new AcroFields(stamper.AcroFields);
        }

        public AcroFields AcroFields { get; private set; }

        public void Close()
        {
            stamper.Close();
        }
    }

    public class AcroFields
    {
        /// <summary>One place on a page where a field is shown.</summary>
        public class FieldPosition
        {
        }

        /// <summary>One field of the form, keyed by its name in <see cref="Fields"/>.</summary>
        public class Item
        {
        }

        private readonly lgpl::iTextSharp.text.pdf.AcroFields fields;

        internal AcroFields(lgpl::iTextSharp.text.pdf.AcroFields fields)
        {
            this.fields = fields;
        }

        public IDictionary<string, Item> Fields
        {
            get
            {
                var result = new Dictionary<string, Item>();
                foreach (string name in fields.Fields.Keys)
                {
                    result.Add(name, new Item());
                }
                return result;
            }
        }

        /// <summary>The positions of a field, or null when the form lacks the name.</summary>
        public IList<FieldPosition> GetFieldPositions(string name)
        {
            // The port gives five numbers a position: page, llx, lly, urx, ury.
            float[] positions = fields.GetFieldPositions(name);
            if (positions == null)
            {
                return null;
            }
            var result = new List<FieldPosition>();
            for (int i = 0; i + 5 <= positions.Length; i += 5)
            {
                result.Add(new FieldPosition());
            }
            return result;
        }

        public string GetField(string name)
        {
            return fields.GetField(name);
        }

        public bool SetField(string name, string value)
        {
            return fields.SetField(name, value);
        }

        public bool RenameField(string oldName, string newName)
        {
            return fields.RenameField(oldName, newName);
        }
    }

    public class PdfCopyFields
    {
        private readonly lgpl::iTextSharp.text.pdf.PdfCopyFields copy;

        public PdfCopyFields(Stream os)
        {
            copy = new lgpl::iTextSharp.text.pdf.PdfCopyFields(os);
        }

        public void AddDocument(PdfReader reader)
        {
            copy.AddDocument(reader.Reader);
        }

        public void Close()
        {
            copy.Close();
        }
    }
}
