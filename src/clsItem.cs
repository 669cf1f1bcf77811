/*
 * Holds one podcast episode as public fields that clsPodcast reads from and writes to RSS item
 * tags; timeZone is kept apart from pubDate and joined back with a space on export.
 */
namespace Podcaster
{
    class clsItem
    {
        public string title = "";
        public string pubDate = "";
        public string author = "";
        public bool block;
        public string image = "";
        public string duration = "";
        public bool itunesExplicit;
        public int order;
        public string keywords = "";
        public string subtitle = "";
        public string summary = "";

        public string timeZone = "CST";
        public string dateTitle = "";
        public bool saved = true;

        public string media = "";
        public int length;
        public string mediatype = "";
        public string guid = "";
    }
}
