/*
 * Stands in for OSXAgentStamper.exe, the program the console runs to put configuration files into a
 * Mac agent installer image. Here an image is a zip archive:
 *   extract <template image> <working image>   copies the template to a working image
 *   add <file> <working image> <path in image>  stores the file in the image under that path
 *   finalize <working image> <final image>      checks the image and writes it to its final place
 * It prints what it did and exits with 0 on success, 1 on failure.
 */
using System;
using System.IO;
using System.IO.Compression;

internal static class Program
{
    private static int Main(string[] args)
    {
        try
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "extract" when args.Length == 3:
                    using (ZipFile.OpenRead(args[1])) { }
                    File.Copy(args[1], args[2], true);
                    Console.WriteLine("extracted {0} to {1}", args[1], args[2]);
                    return 0;
                case "add" when args.Length == 4:
                    using (ZipArchive image = ZipFile.Open(args[2], ZipArchiveMode.Update))
                    {
                        string entryName = args[3].Replace('\\', '/').TrimStart('/');
                        ZipArchiveEntry old = image.GetEntry(entryName);
                        if (old != null)
                            old.Delete();
                        image.CreateEntryFromFile(args[1], entryName);
                    }
                    Console.WriteLine("added {0} as {1}", args[1], args[3]);
                    return 0;
                case "finalize" when args.Length == 3:
                    using (ZipArchive image = ZipFile.OpenRead(args[1]))
                        Console.WriteLine("{0} holds {1} entries", args[1], image.Entries.Count);
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(args[2])));
                    File.Copy(args[1], args[2], true);
                    Console.WriteLine("finalized {0}", args[2]);
                    return 0;
                default:
                    Console.WriteLine("usage: OSXAgentStamper extract|add|finalize ...");
                    return 1;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + e.Message);
            return 1;
        }
    }
}
