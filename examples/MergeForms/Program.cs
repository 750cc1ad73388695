/*
 * Turns command-line arguments into calls on the PDFWorker COM object: the first argument names
 * the merged output, and every later argument either queues a source file or queues a field value,
 * optionally with a new field name. The merge runs once, after all arguments are queued. It
 * returns 0 and prints the output's full path on success, and returns 1 on a usage error or on any
 * exception.
 */
using System;
using System.IO;
using Microsoft.VisualBasic;

namespace MergeForms
{
    // Plays the part of an automation script: creates PDFWorker by its ProgId and calls it late bound.
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: MergeForms.exe <destination.pdf> <source.pdf>... [Field=Value[=NewName]]...");
                return 1;
            }
            try
            {
                dynamic worker = Interaction.CreateObject("PDFWorker.PDFWorker");
                for (int i = 1; i < args.Length; i++)
                {
                    // A limit of 3 keeps later '=' in the new name, so "A=B=C=D" gives "A", "B"
                    // and "C=D". An argument with no '=' is taken as a file path, and "Field="
                    // sets an empty value.
                    string[] parts = args[i].Split(new[] { '=' }, 3);
                    if (parts.Length == 1)
                    {
                        worker.PDFListAddFile(args[i]);
                    }
                    else if (parts.Length == 2)
                    {
                        worker.PDFFieldsAdd(parts[0], parts[1]);
                    }
                    else
                    {
                        worker.PDFFieldsAdd(parts[0], parts[1], parts[2]);
                    }
                }
                // This runs only after every source and field is queued, and it writes to args[0].
                worker.SetFieldValuesAndMergeFiles(args[0]);
                Console.WriteLine(Path.GetFullPath(args[0]));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
