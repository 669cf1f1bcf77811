/*
 * Tests clsPodcast the way Program drives it: build it empty or from feed text, edit its public
 * item list and fields, then call ExportXML and inspect the returned string. The shared Feed
 * constant serves the import, copy and export tests, and FeedWithItem wraps one item's inner XML
 * in a minimal channel for cases that need a single element. The checks use string containment and
 * the relative IndexOf positions of titles, so they depend on the exact spacing, attribute order
 * and line breaks that export produces.
 */
using System;
using System.Reflection;
using Xunit;

namespace Podcaster.Tests
{
    /// <summary>
    /// Each job of clsPodcast, used as Program uses it: built new or from feed text, then exported.
    /// </summary>
    public class clsPodcastTests
    {
        /// <summary>
        /// A small feed shared by the import, copy and export tests.
        /// </summary>
        const string Feed =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<rss version=\"2.0\" xmlns:itunes=\"http://www.itunes.com/dtds/podcast-1.0.dtd\" xmlns:atom=\"http://www.w3.org/2005/Atom\">\n" +
            "<channel>\n" +
            "  <atom:link href=\"http://media.example.org/garden/\" rel=\"self\" type=\"application/rss+xml\" />\n" +
            "  <title>Garden Hour</title>\n" +
            "  <link>http://example.org/garden</link>\n" +
            "  <language>en-gb</language>\n" +
            "  <copyright>(c) 2012 Green</copyright>\n" +
            "  <itunes:subtitle>Soil talk</itunes:subtitle>\n" +
            "  <itunes:author>Green</itunes:author>\n" +
            "  <itunes:summary>All about soil</itunes:summary>\n" +
            "  <description><![CDATA[Weekly <b>Q&A</b>]]></description>\n" +
            "  <itunes:explicit>YES</itunes:explicit>\n" +
            "  <itunes:owner>\n" +
            "    <itunes:name>Pat</itunes:name>\n" +
            "    <itunes:email>pat@example.org</itunes:email>\n" +
            "  </itunes:owner>\n" +
            "  <itunes:image href=\"http://media.example.org/garden/cover.jpg\" />\n" +
            "  <itunes:category text=\"Home &amp; Garden\" />\n" +
            "  <item>\n" +
            "    <title>Compost</title>\n" +
            "    <pubDate>Tue, 01 Mar 2011 10:00:00 EST</pubDate>\n" +
            "    <itunes:author>Sam</itunes:author>\n" +
            "    <itunes:block>Yes</itunes:block>\n" +
            "    <itunes:image href=\"http://media.example.org/garden/compost.jpg\" />\n" +
            "    <itunes:duration>12:30</itunes:duration>\n" +
            "    <itunes:explicit>yes</itunes:explicit>\n" +
            "    <itunes:order>1</itunes:order>\n" +
            "    <itunes:keywords>soil</itunes:keywords>\n" +
            "    <itunes:subtitle>Heaps</itunes:subtitle>\n" +
            "    <itunes:summary>How to compost</itunes:summary>\n" +
            "    <enclosure url=\"http://media.example.org/garden/compost.mp3\" length=\"1234\" type=\"audio/mpeg\" />\n" +
            "    <guid>http://media.example.org/garden/episodes/compost</guid>\n" +
            "  </item>\n" +
            "  <item>\n" +
            "    <title>Seeds</title>\n" +
            "    <pubDate>Tue, 08 Mar 2011 10:00:00 +0000</pubDate>\n" +
            "    <itunes:order>2</itunes:order>\n" +
            "    <enclosure url=\"http://media.example.org/garden/seeds.mp3\" length=\"99\" type=\"audio/mp4\" />\n" +
            "    <guid>http://media.example.org/garden/seeds.mp3</guid>\n" +
            "  </item>\n" +
            "</channel>\n" +
            "</rss>";

        [Fact]
        public void NewShowHasOnePlaceholderAndWritesChannelDefaultsWithNoItem()
        {
            // A new show starts with exactly one placeholder item, titled "New Episode", and its
            // export carries default channel values but no item element.
            clsPodcast podcast = new clsPodcast();
            Assert.Single(podcast.items);
            Assert.Equal("New Episode", podcast.items[0].title);

            // Under Mono's test runner there is no entry assembly, so Application.CompanyName is
            // read from the assembly that calls it: Podcaster.
            string company = typeof(clsPodcast).Assembly.GetCustomAttribute<AssemblyCompanyAttribute>().Company;
            string xml = podcast.ExportXML();
            Assert.Contains("<language>en-us</language>", xml);
            Assert.Contains("<itunes:subtitle>Feed</itunes:subtitle>", xml);
            Assert.Contains("<itunes:author>" + company + "</itunes:author>", xml);
            Assert.Contains("<itunes:name>" + company + "</itunes:name>", xml);
            Assert.Contains("<copyright>(c) 2011 " + company + "</copyright>", xml);
            // The constructor's placeholder is left out of the export, so this feed has no item at
            // all.
            Assert.DoesNotContain("<item>", xml);
        }

        [Fact]
        public void AddBlankGivesHighestOrderPlusOneAndPlaceholdersStayOutOfTheFeed()
        {
            // Once the placeholder is given a title and order 5, it counts as a real episode and
            // is exported.
            clsPodcast podcast = new clsPodcast();
            podcast.items[0].title = "Kept";
            podcast.items[0].order = 5;

            // AddBlank returns the new item's list position, 1 here, and gives it the highest
            // existing order plus one: 5 + 1 = 6.
            Assert.Equal(1, podcast.AddBlank());
            Assert.Equal(6, podcast.items[1].order);
            string xml = podcast.ExportXML();
            Assert.Contains("<title>Kept</title>", xml);
            // The new blank item still has the placeholder title, so it stays out of the feed
            // while the edited one is written.
            Assert.DoesNotContain("New Episode", xml);
        }

        [Fact]
        public void ReplicateItemReturnsTheCopyWithTheSourcesFields()
        {
            clsPodcast podcast = new clsPodcast(Feed);
            clsItem source = podcast.items[0];

            // The copy is appended, so the returned index is the last position: 3 here, after two
            // imported items and the placeholder.
            int index = podcast.ReplicateItem(0);
            Assert.Equal(podcast.items.Count - 1, index);
            clsItem copy = podcast.items[index];
            Assert.NotSame(source, copy);
            // The loop below compares public fields only, so the time zone is asserted on its own
            // as well.
            Assert.Equal("EST", copy.timeZone);
            foreach (FieldInfo field in typeof(clsItem).GetFields())
            {
                // dateTitle and saved are allowed to differ between the source and the copy; every
                // other public field must compare equal.
                if (field.Name != "dateTitle" && field.Name != "saved")
                {
                    Assert.Equal(field.GetValue(source), field.GetValue(copy));
                }
            }
        }

        [Fact]
        public void ImportReadsChannelOwnerAndItemsAndStripsSelfUrl()
        {
            clsPodcast podcast = new clsPodcast(Feed);
            // The trailing slash of the atom:link href is dropped when it becomes selfURL.
            Assert.Equal("http://media.example.org/garden", podcast.selfURL);
            Assert.Equal("Garden Hour", podcast.title);
            Assert.Equal("http://example.org/garden", podcast.link);
            Assert.Equal("en-gb", podcast.language);
            Assert.Equal("(c) 2012 Green", podcast.copyright);
            Assert.Equal("Soil talk", podcast.subtitle);
            Assert.Equal("Green", podcast.author);
            Assert.Equal("All about soil", podcast.summary);
            // CDATA content comes back as raw text, markup included.
            Assert.Equal("Weekly <b>Q&A</b>", podcast.description);
            // Upper-case "YES" still reads as explicit.
            Assert.True(podcast.itunesExplicit);
            Assert.Equal("Pat", podcast.ownerName);
            Assert.Equal("pat@example.org", podcast.ownerEmail);
            // Paths under selfURL are stored relative to it, so the cover keeps only its file
            // name.
            Assert.Equal("cover.jpg", podcast.image);
            Assert.Equal("Home & Garden", podcast.category);

            // Two items come from the feed, and a placeholder is appended after them at index 2.
            Assert.Equal(3, podcast.items.Count);
            clsItem compost = podcast.items[0];
            Assert.Equal("Compost", compost.title);
            Assert.Equal("Tue, 01 Mar 2011 10:00:00", compost.pubDate);
            // The last word of pubDate is split off as the time zone, and the rest is kept as the
            // date.
            Assert.Equal("EST", compost.timeZone);
            Assert.Equal("Sam", compost.author);
            Assert.True(compost.block);
            Assert.Equal("compost.jpg", compost.image);
            Assert.Equal("12:30", compost.duration);
            Assert.True(compost.itunesExplicit);
            Assert.Equal(1, compost.order);
            Assert.Equal("soil", compost.keywords);
            Assert.Equal("Heaps", compost.subtitle);
            Assert.Equal("How to compost", compost.summary);
            Assert.Equal("compost.mp3", compost.media);
            Assert.Equal(1234, compost.length);
            Assert.Equal("audio/mpeg", compost.mediatype);
            // A guid under selfURL keeps only the remainder after it.
            Assert.Equal("episodes/compost", compost.guid);

            clsItem seeds = podcast.items[1];
            Assert.Equal("Tue, 08 Mar 2011 10:00:00", seeds.pubDate);
            Assert.Equal("+0000", seeds.timeZone);
            // Missing block and explicit elements read as false.
            Assert.False(seeds.block);
            Assert.False(seeds.itunesExplicit);
            Assert.Equal("seeds.mp3", seeds.media);
            // A guid equal to the item's own enclosure URL is stored as empty.
            Assert.Equal("", seeds.guid);
            Assert.Equal("New Episode", podcast.items[2].title);
        }

        [Fact]
        public void ExportWritesHighestOrderFirstAndRoundTrips()
        {
            clsPodcast podcast = new clsPodcast(Feed);
            podcast.items[2].title = "Weeds";
            // The placeholder becomes a real item whose order ties with Compost's order of 1.
            podcast.items[2].order = 1;
            // The doubled trailing slash tests that joins still come out with a single slash.
            podcast.selfURL = "http://cdn.example.org/show//";

            string xml = podcast.ExportXML();
            int seeds = xml.IndexOf("<title>Seeds</title>");
            int compost = xml.IndexOf("<title>Compost</title>");
            int weeds = xml.IndexOf("<title>Weeds</title>");
            // Items are written highest order first: Seeds (2), then Compost and Weeds (both 1),
            // with the tie expected to keep list order.
            Assert.True(seeds > 0 && seeds < compost && compost < weeds);
            Assert.Contains("<itunes:image href=\"http://cdn.example.org/show/cover.jpg\" />", xml);
            Assert.Contains("<enclosure url=\"http://cdn.example.org/show/compost.mp3\" length=\"1234\" type=\"audio/mpeg\" />", xml);
            Assert.Contains("<guid>http://cdn.example.org/show/episodes/compost</guid>", xml);
            Assert.Contains("<itunes:category text=\"Home &amp; Garden\" />", xml);
            // Explicit is written in lower case on the line after description, with the platform
            // line break and a two-space indent.
            Assert.Contains("</description>" + Environment.NewLine + "  <itunes:explicit>yes</itunes:explicit>", xml);
            Assert.Contains("<itunes:block>yes</itunes:block>", xml);
            // On export the description is escaped with entities rather than wrapped in CDATA.
            Assert.Contains("<description>Weekly &lt;b&gt;Q&amp;A&lt;/b&gt;</description>", xml);

            // Read back and written again, the flags, the guid and the escaped text come out as they
            // went in.
            Assert.Equal(xml, new clsPodcast(xml).ExportXML());

            // Without atom:link there is no selfURL, and a path is read and written whole.
            string bare = new clsPodcast(FeedWithItem("<enclosure url=\"http://a.org/e.mp3\" length=\"1\" type=\"audio/mpeg\" />")).ExportXML();
            // With no selfURL, the enclosure URL is read and written unchanged.
            Assert.Contains("<enclosure url=\"http://a.org/e.mp3\"", bare);
        }

        [Fact]
        public void ImportThrowsOnTheValuesTheCommentsName()
        {
            // A non-numeric order is expected to fail with FormatException.
            Assert.Throws<FormatException>(() => new clsPodcast(FeedWithItem("<itunes:order>first</itunes:order>")));
            // An enclosure without a length attribute is expected to fail with
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new clsPodcast(FeedWithItem("<enclosure url=\"a.mp3\" type=\"audio/mpeg\" />")));
        }

        /// <summary>
        /// Builds a minimal feed that declares only the itunes namespace, with no atom:link and a
        /// single item around the given markup.
        /// </summary>
        static string FeedWithItem(string inner)
        {
            return "<?xml version=\"1.0\"?><rss xmlns:itunes=\"http://www.itunes.com/dtds/podcast-1.0.dtd\"><channel><item>" + inner + "</item></channel></rss>";
        }
    }
}
