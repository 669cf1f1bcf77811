/*
 * Keeps a podcast feed's channel settings and its list of clsItem episodes, and converts them to
 * and from an iTunes-style RSS 2.0 document. ImportXML walks the XML node by node, filling channel
 * fields and building one clsItem per item element, then strips the selfURL prefix from stored
 * paths. ExportXML builds the feed text by string concatenation and puts that prefix back before
 * each path. Both constructors leave a placeholder episode titled "New Episode" at the end of
 * items, and ExportXML skips every episode with that title. Episodes are written from the highest
 * order down, so the order field, not list position, sets their sequence in the feed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace Podcaster
{
    class clsPodcast
    {
        /// <summary>
        /// Stored with no trailing slash, so ExportXML can join it to a path with exactly one "/".
        /// </summary>
        private string selfurl = "";
        /// <summary>
        /// Do not include file name
        /// </summary>
        public string selfURL
        {
            get
            {
                return selfurl;
            }
            set
            {
                // Allow people to paste in the whole thing
                if (value.EndsWith("/"))
                {
                    selfurl = value.TrimEnd('/');
                }
                else
                {
                    selfurl = value;
                }
            }
        }

        /// <summary>
        /// Name of podcast
        /// </summary>
        public string title = "";
        /// <summary>
        /// Website to associate with podcast (two different?)
        /// </summary>
        public string link = "";
        /// <summary>
        /// Language of podcast
        /// </summary>
        public string language = "en-us";
        /// <summary>
        /// Copyright notice
        /// </summary>
        public string copyright = "(c) 2011 " + Application.CompanyName;
        /// <summary>
        /// This is used for the description (4000 character max)
        /// </summary>
        public string subtitle = "Feed";
        /// <summary>
        /// Artist
        /// </summary>
        public string author = Application.CompanyName;
        /// <summary>
        /// Synonymous with description (4000 character max)
        /// </summary>
        public string summary = "";
        /// <summary>
        /// Podcast top level description (4000 character max)
        /// </summary>
        public string description = "";
        /// <summary>
        /// Written as "yes" or "no". ImportXML sets it true only when the text is "yes", in any
        /// letter case.
        /// </summary>
        public bool itunesExplicit;
        /// <summary>
        /// Owner name of podcast
        /// </summary>
        public string ownerName = Application.CompanyName;
        /// <summary>
        /// Owner email for iTunes support
        /// </summary>
        public string ownerEmail = "";
        /// <summary>
        /// Top level image (must be at least 1400x1400)
        /// </summary>
        public string image = "";
        /// <summary>
        /// Filled in by _category
        /// </summary>
        public string category
        {
            get
            {
                // Returns the stored text with each "&amp;" turned back into "&", so callers see
                // the plain form while _category keeps the escaped one.
                return _category.Replace("&amp;", "&");
            }
            // Stores the value with "&" escaped as "&amp;" because ExportXML writes _category
            // straight into an attribute. For example, "Arts & Crafts" is stored as "Arts &amp;
            // Crafts".
            set
            {
                _category = value;
                if (_category.Contains("&"))
                {
                    _category = _category.Replace("&", "&amp;");
                }
            }
        }
        /// <summary>
        /// Holds the escaped form, and ExportXML writes it as is. Assigning it directly skips the
        /// escaping that the category setter does.
        /// </summary>
        public string _category = "";
        /// <summary>
        /// List of all episode items
        /// </summary>
        public List<clsItem> items = new List<clsItem>();
        /// <summary>
        /// Check for changes
        /// </summary>
        public bool saved = true;

        /// <summary>
        /// A new podcast starts with one placeholder episode at order 0, which ExportXML leaves out
        /// because of its title.
        /// </summary>
        public clsPodcast()
        {
            clsItem item = new clsItem();
            item.title = "New Episode";
            items.Add(item);
        }

        /// <summary>
        /// Add another episode
        /// </summary>
        public int AddBlank()
        {
            clsItem item = new clsItem();
            item.title = "New Episode";

            // cleanup the item order
            int highestOrder = 0;
            // Gives the new episode an order one above the current highest, so ExportXML writes it
            // first. With orders 2 and 5 the new one gets 6. Because the search starts at 0, a
            // list holding only zero or negative orders gives 1.
            foreach (clsItem episode in items)
            {
                if(episode.order > highestOrder)
                {
                    highestOrder = episode.order;
                }
            }
            item.order = highestOrder + 1;

            items.Add(item);
            // The new episode's index, which is the last one because Add appends.
            return items.Count - 1;
        }

        /// <summary>
        /// Add a copy of an existing episode
        /// </summary>
        public int ReplicateItem(int copyfrom)
        {
            // Copies the source field by field into a new clsItem, so later edits to the copy
            // leave the original unchanged. An index outside items throws from the list indexer
            // before anything is added.
            clsItem item = new clsItem();
            item.title = items[copyfrom].title;
            item.pubDate = items[copyfrom].pubDate;
            item.author = items[copyfrom].author;
            item.block = items[copyfrom].block;
            item.image = items[copyfrom].image;
            item.duration = items[copyfrom].duration;
            item.itunesExplicit = items[copyfrom].itunesExplicit;
            // The copy keeps the same order value. Within that order's pass ExportXML writes the
            // original first and the copy after it, since the copy sits later in the list.
            item.order = items[copyfrom].order;
            item.keywords = items[copyfrom].keywords;
            item.subtitle = items[copyfrom].subtitle;
            item.summary = items[copyfrom].summary;
            item.media = items[copyfrom].media;
            item.length = items[copyfrom].length;
            item.mediatype = items[copyfrom].mediatype;
            item.timeZone = items[copyfrom].timeZone;
            // dateTitle and saved are not copied, so the copy keeps clsItem's defaults for them.
            item.guid = items[copyfrom].guid;
            items.Add(item);
            // find for return purposes
            for(int n = 0; n < items.Count; n++)
            {
                if (items[n] == item)
                {
                    return n;
                }
            }
            return -1;
        }

        /// <summary>
        /// Feed items are appended to an empty list, because this constructor does not run the
        /// parameterless one. AddBlank then adds the placeholder with an order one above the
        /// highest imported order.
        /// </summary>
        public clsPodcast(string xml)
        {
            ImportXML(xml);
            AddBlank();
        }

        /// <summary>
        /// Escapes "&amp;", "&lt;" and "&gt;" in a value that ExportXML writes, so text read from a
        /// feed is written back as well-formed XML. A null value is written as nothing.
        /// </summary>
        private static string Escape(string value)
        {
            // "&" is replaced first, because doing it after "<" would turn the new "&lt;" into
            // "&amp;lt;". For example, "Q&A <live>" becomes "Q&amp;A &lt;live&gt;".
            return (value ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Add/edit tags based on the contents of this object
        /// </summary>
        public string ExportXML()
        {
            // Paths are written under selfURL and one "/", or whole when selfURL is empty, as
            // ImportXML keeps them when a feed has no atom:link.
            string root = selfURL == "" ? "" : selfURL + "/";
            string xml = "<?xml version=" + '"' + "1.0" + '"' + " encoding=" + '"' + "UTF-8" + '"' + "?>" + Environment.NewLine;
            xml += "<rss version=" + '"' + "2.0" + '"' + " xmlns:itunes=" + '"' + "http://www.itunes.com/dtds/podcast-1.0.dtd" + '"' + " xmlns:atom=" + '"' + "http://www.w3.org/2005/Atom" + '"' + ">" + Environment.NewLine + Environment.NewLine;
            xml += "<channel>" + Environment.NewLine;
            // atom:link carries selfURL itself, and ImportXML reads it back to recover the prefix
            // that it strips from paths.
            xml += "<atom:link href=" + '"' + Escape(selfURL) + '"' + " rel=" + '"' + "self" + '"' + " type=" + '"' + "application/rss+xml" + '"' + " />" + Environment.NewLine + Environment.NewLine;
            xml += "  <title>" + Escape(title) + "</title>" + Environment.NewLine;
            xml += "  <link>" + Escape(link) + "</link>" + Environment.NewLine;
            xml += "  <language>" + Escape(language) + "</language>" + Environment.NewLine;
            xml += "  <copyright>" + Escape(copyright) + "</copyright>" + Environment.NewLine;
            xml += "  <itunes:subtitle>" + Escape(subtitle) + "</itunes:subtitle>" + Environment.NewLine;
            xml += "  <itunes:author>" + Escape(author) + "</itunes:author>" + Environment.NewLine;
            xml += "  <itunes:summary>" + Escape(summary) + "</itunes:summary>" + Environment.NewLine;
            xml += "  <description>" + Escape(description) + "</description>" + Environment.NewLine;
            xml += "  <itunes:explicit>" + (itunesExplicit ? "yes" : "no") + "</itunes:explicit>" + Environment.NewLine + Environment.NewLine;
            xml += "  <itunes:owner>" + Environment.NewLine;
            xml += "    <itunes:name>" + Escape(ownerName) + "</itunes:name>" + Environment.NewLine;
            xml += "    <itunes:email>" + Escape(ownerEmail) + "</itunes:email>" + Environment.NewLine;
            xml += "  </itunes:owner>" + Environment.NewLine + Environment.NewLine;
            xml += "  <itunes:image href=" + '"' + Escape(root + image) + '"' + " />" + Environment.NewLine;
            // _category is not passed through Escape, because the category setter already turned
            // each "&" into "&amp;". Escaping it again would write "&amp;amp;".
            xml += "  <itunes:category text=" + '"' + _category + '"' + " />" + Environment.NewLine + Environment.NewLine + Environment.NewLine;
            // create each episode node entry
            int loorder = 999999999, horder = 0;
            // Finds the lowest and highest order among all items, the placeholder included. With
            // no items, loorder stays 999999999 and horder stays 0, so the loop below writes no
            // item.
            foreach (clsItem episode in items)
            {
                if (episode.order < loorder)
                {
                    loorder = episode.order;
                }
                if (episode.order > horder)
                {
                    horder = episode.order;
                }
            }
            // Steps through every integer from the highest order down to the lowest and scans the
            // whole list on each step. Orders 3, 1, 2 come out as 3, 2, 1, and items that share an
            // order keep their list sequence. The number of passes grows with the gap between the
            // lowest and highest order, not with the item count.
            for(int order = horder; order >= loorder; order--)
            {
                foreach (clsItem episode in items)
                {
                    // The placeholder is recognised by its title alone, so any episode given the
                    // title "New Episode" is also left out.
                    if (episode.title == "New Episode")
                    {
                        continue;
                    }
                    if (episode.order == order)
                    {
                        xml += "  <item>" + Environment.NewLine;
                        xml += "    <title>" + Escape(episode.title) + "</title>" + Environment.NewLine;
                        // Joins pubDate and timeZone with one space, which reverses the split done
                        // in ImportXML.
                        xml += "    <pubDate>" + Escape(episode.pubDate + " " + episode.timeZone) + "</pubDate>" + Environment.NewLine;
                        xml += "    <itunes:author>" + Escape(episode.author) + "</itunes:author>" + Environment.NewLine;
                        xml += "    <itunes:block>" + (episode.block ? "yes" : "no") + "</itunes:block>" + Environment.NewLine;
                        xml += "    <itunes:image href=" + '"' + Escape(root + episode.image) + '"' + " />" + Environment.NewLine;
                        xml += "    <itunes:duration>" + Escape(episode.duration) + "</itunes:duration>" + Environment.NewLine;
                        xml += "    <itunes:explicit>" + (episode.itunesExplicit ? "yes" : "no") + "</itunes:explicit>" + Environment.NewLine;
                        // order is an int and needs no escaping. ImportXML reads it back with
                        // int.Parse.
                        xml += "    <itunes:order>" + episode.order + "</itunes:order>" + Environment.NewLine;
                        xml += "    <itunes:keywords>" + Escape(episode.keywords) + "</itunes:keywords>" + Environment.NewLine;
                        xml += "    <itunes:subtitle>" + Escape(episode.subtitle) + "</itunes:subtitle>" + Environment.NewLine;
                        xml += "    <itunes:summary>" + Escape(episode.summary) + "</itunes:summary>" + Environment.NewLine;
                        // length is written as a plain number, and media gets the same root prefix
                        // as the images.
                        xml += "    <enclosure url=" + '"' + Escape(root + episode.media) + '"' + " length=" + '"' + episode.length + '"' + " type=" + '"' + Escape(episode.mediatype) + '"' + " />" + Environment.NewLine;
                        // guid gets the root prefix too. When selfURL is set, an empty guid, as
                        // ImportXML leaves it when it matched media, is written as selfURL
                        // followed by "/".
                        xml += "    <guid>" + Escape(root + episode.guid) + "</guid>" + Environment.NewLine;
                        xml += "  </item>" + Environment.NewLine;
                    }
                }
            }
            xml += Environment.NewLine + "</channel>" + Environment.NewLine;
            xml += "</rss>";
            return xml;
        }

        /// <summary>
        /// Read tags from XML that come from RSS
        /// </summary>
        public void ImportXML(string xml)
        {
            // Reads the string forward only, as a flat stream of nodes. Nesting is tracked by the
            // channel, owner and item flags and by lastTagName rather than by a tree.
            XmlTextReader txr = new XmlTextReader(new StringReader(xml));
            // With no resolver, external resources such as a referenced DTD are not fetched.
            txr.XmlResolver = null;
            // This Read consumes the first node before the loop starts, which in feeds written by
            // ExportXML is the XML declaration.
            txr.Read();
            bool channel = false;
            bool owner = false;
            bool item = false;
            clsItem n = null;
            // lastTagName holds the lowercased name of the most recent element start and is
            // cleared at each end tag, so a Text node is matched to the element that contains it.
            // Self-closing elements such as itunes:image produce no end node, so their name stays
            // until the next element starts.
            string lastTagName = "";
            while (txr.Read())
            {
                XmlNodeType nType = txr.NodeType;
                // Text inside a CDATA section is read the same as plain text.
                if (nType == XmlNodeType.CDATA)
                {
                    nType = XmlNodeType.Text;
                }
                if (nType == XmlNodeType.Element && txr.Name.ToLower() == "channel")
                {
                    channel = true;
                }
                // Everything before the opening channel element, such as the rss element, is
                // ignored.
                if (channel)
                {
                    // remember tag name
                    if (nType == XmlNodeType.Element)
                    {
                        // Names are lowercased, so a "pubDate" tag is matched below as "pubdate".
                        lastTagName = txr.Name.ToLower();
                    }
                    // Channel fields are read only outside an item, so an item's title or
                    // itunes:author does not overwrite the podcast's.
                    if (!item)
                    {
                        if (lastTagName == "atom:link" && nType == XmlNodeType.Element)
                        {
                            // Read on the element node itself, because the value is the href
                            // attribute. The selfURL setter trims any trailing slashes.
                            selfURL = txr.GetAttribute("href");
                        }
                        if (lastTagName == "title" && nType == XmlNodeType.Text)
                        {
                            title = txr.Value;
                        }
                        if (lastTagName == "link" && nType == XmlNodeType.Text)
                        {
                            link = txr.Value;
                        }
                        if (lastTagName == "language" && nType == XmlNodeType.Text)
                        {
                            language = txr.Value;
                        }
                        if (lastTagName == "copyright" && nType == XmlNodeType.Text)
                        {
                            copyright = txr.Value;
                        }
                        if (lastTagName == "itunes:subtitle" && nType == XmlNodeType.Text)
                        {
                            subtitle = txr.Value;
                        }
                        if (lastTagName == "itunes:author" && nType == XmlNodeType.Text)
                        {
                            author = txr.Value;
                        }
                        if (lastTagName == "itunes:summary" && nType == XmlNodeType.Text)
                        {
                            summary = txr.Value;
                        }
                        if (lastTagName == "description" && nType == XmlNodeType.Text)
                        {
                            description = txr.Value;
                        }
                        if (lastTagName == "itunes:explicit" && nType == XmlNodeType.Text)
                        {
                            itunesExplicit = txr.Value.ToLower() == "yes";
                        }
                        // owner group
                        if (nType == XmlNodeType.Element && txr.Name.ToLower() == "itunes:owner")
                        {
                            // owner stays true until the itunes:owner end tag, which limits the
                            // name and email matches to that block.
                            owner = true;
                        }
                        if (owner)
                        {
                            if (lastTagName == "itunes:name" && nType == XmlNodeType.Text)
                            {
                                ownerName = txr.Value;
                            }
                            if (lastTagName == "itunes:email" && nType == XmlNodeType.Text)
                            {
                                ownerEmail = txr.Value;
                            }
                        }
                        if (nType == XmlNodeType.EndElement && txr.Name.ToLower() == "itunes:owner")
                        {
                            owner = false;
                        }

                        if (lastTagName == "itunes:image" && nType == XmlNodeType.Element)
                        {
                            image = txr.GetAttribute("href");
                        }
                        if (lastTagName == "itunes:category" && nType == XmlNodeType.Element)
                        {
                            // Goes through the category setter, so the attribute text, which the
                            // reader returns with "&amp;" already decoded to "&", is escaped again
                            // for storage.
                            category = txr.GetAttribute("text");
                        }
                    }

                    // item group
                    if (nType == XmlNodeType.Element && txr.Name.ToLower() == "item")
                    {
                        item = true;
                        // A new clsItem is started at each item element, and every matching tag up
                        // to the item end tag fills this one object.
                        n = new clsItem();
                    }
                    if (item)
                    {
                        if (lastTagName == "title" && nType == XmlNodeType.Text)
                        {
                            n.title = txr.Value;
                        }
                        // The text after the last space is taken as the zone. For example, "Tue, 01
                        // Mar 2011 10:00:00 CST" gives timeZone "CST" and pubDate "Tue, 01 Mar
                        // 2011 10:00:00", and "+0000" is taken whole the same way.
                        if (lastTagName == "pubdate" && nType == XmlNodeType.Text)
                        {
                            n.pubDate = txr.Value;
                            // If the text has no space, LastIndexOf gives -1, so timeZone becomes
                            // the whole text. The Replace then finds nothing and pubDate keeps the
                            // whole text as well.
                            n.timeZone = n.pubDate.Substring(n.pubDate.LastIndexOf(' ') + 1);
                            n.pubDate = n.pubDate.Replace(" " + n.timeZone, "");
                        }
                        if (lastTagName == "itunes:author" && nType == XmlNodeType.Text)
                        {
                            n.author = txr.Value;
                        }
                        if (lastTagName == "itunes:block" && nType == XmlNodeType.Text)
                        {
                            n.block = (txr.Value.ToLower() == "yes");
                        }
                        if (lastTagName == "itunes:image" && nType == XmlNodeType.Element)
                        {
                            n.image = txr.GetAttribute("href");
                        }
                        if (lastTagName == "itunes:duration" && nType == XmlNodeType.Text)
                        {
                            n.duration = txr.Value;
                        }
                        if (lastTagName == "itunes:explicit" && nType == XmlNodeType.Text)
                        {
                            n.itunesExplicit = txr.Value.ToLower() == "yes";
                        }
                        if (lastTagName == "itunes:order" && nType == XmlNodeType.Text)
                        {
                            // int.Parse throws a FormatException on text that is not a whole
                            // number, and the exception ends the import.
                            n.order = int.Parse(txr.Value);
                        }
                        if (lastTagName == "itunes:keywords" && nType == XmlNodeType.Text)
                        {
                            n.keywords = txr.Value;
                        }
                        if (lastTagName == "itunes:subtitle" && nType == XmlNodeType.Text)
                        {
                            n.subtitle = txr.Value;
                        }
                        if (lastTagName == "itunes:summary" && nType == XmlNodeType.Text)
                        {
                            n.summary = txr.Value;
                        }
                        if (lastTagName == "enclosure" && nType == XmlNodeType.Element)
                        {
                            n.media = txr.GetAttribute("url");
                            // A missing length attribute gives null, and int.Parse(null) throws an
                            // ArgumentNullException. Non-numeric text throws as it does for order.
                            n.length = int.Parse(txr.GetAttribute("length"));
                            n.mediatype = txr.GetAttribute("type");
                        }
                        if (lastTagName == "guid" && nType == XmlNodeType.Text)
                        {
                            n.guid = txr.Value;
                        }
                    }
                    // The episode is added to items only at its end tag and is marked saved.
                    if (nType == XmlNodeType.EndElement && txr.Name == "item")
                    {
                        n.saved = true;
                        this.items.Add(n);
                        n = null;
                        item = false;
                    }
                    if (nType == XmlNodeType.EndElement)
                    {
                        // Clearing the name at every end tag stops text that follows a closing tag
                        // from being taken as that tag's value.
                        lastTagName = "";
                    }
                }
                if (nType == XmlNodeType.EndElement && txr.Name == "channel")
                {
                    channel = false;
                    // Reading stops at the first channel end tag, and nothing after it in the
                    // document is read.
                    break;
                }
            }
            // just make a few last changes to make things easier on us. A feed without atom:link
            // leaves selfURL empty, and then the paths are kept whole.
            if (selfURL != "")
            {
                image = image.Replace(selfURL + "/", "");
            }
            foreach (clsItem epi in this.items)
            {
                if (selfURL != "")
                {
                    epi.image = epi.image.Replace(selfURL + "/", "");
                    epi.media = epi.media.Replace(selfURL + "/", "");
                    epi.guid = epi.guid.Replace(selfURL + "/", "");
                }
                if (epi.media == epi.guid)
                {
                    epi.guid = "";
                }
            }
        }
    }
}
