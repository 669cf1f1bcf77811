using System;
using System.IO;

namespace Podcaster
{
    /// <summary>
    /// Starts Podcaster: opens the feed file named first, or makes a new show, and writes the
    /// show's feed to the file named second, or to the console.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            clsPodcast podcast;
            if (args.Length > 0)
            {
                podcast = new clsPodcast(File.ReadAllText(args[0]));
            }
            else
            {
                podcast = new clsPodcast();
            }
            if (args.Length > 1)
            {
                File.WriteAllText(args[1], podcast.ExportXML());
            }
            else
            {
                Console.WriteLine(podcast.ExportXML());
            }
        }
    }
}
