using System;

namespace RevitFileInfoExample
{
    /// <summary>
    /// Part 003's example: prints what RevitFileInfo.Extract reads from the file given.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The exit code is 2 for wrong usage, 1 when the file cannot be read, and 0 on
            // success.
            if (args.Length != 1)
            {
                Console.WriteLine("usage: RevitFileInfo.exe <file>");
                return 2;
            }

            try
            {
                var info = Autodesk.Revit.IO.RevitFileInfo.Extract(args[0]);
                if (info == null)
                {
                    Console.WriteLine("The file's basic file information could not be read.");
                    return 1;
                }

                // Every public property is printed through reflection, so properties added later
                // show up without a change here.
                foreach (var property in info.GetType().GetProperties())
                    Console.WriteLine("{0}: {1}", property.Name, property.GetValue(info, null));
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}: {1}", ex.GetType().Name, ex.Message);
                return 1;
            }
        }
    }
}
