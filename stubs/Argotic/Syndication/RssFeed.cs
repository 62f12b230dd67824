// Stand-in for the Argotic syndication library (not served here): the plain members an RSS import needs, over System.ServiceModel.Syndication.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
using System.Xml.Linq;
using Argotic.Extensions.Core;

namespace Argotic.Syndication
{
    /// <summary>
    /// A feed read from a stream: RSS 2.0 (also 0.9x) or Atom 1.0, each given as a channel
    /// with items.
    /// </summary>
    public class RssFeed
    {
        /// <summary>Media RSS (media:thumbnail, media:content, media:group).</summary>
        private const string MediaNamespace = "http://search.yahoo.com/mrss/";

        public RssFeed()
        {
            this.Channel = new RssChannel();
        }

        public RssChannel Channel { get; private set; }

        public void Load(Stream stream)
        {
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            XDocument document;
            using (XmlReader reader = XmlReader.Create(stream, readerSettings))
            {
                document = XDocument.Load(reader);
            }

            try
            {
                this.Channel = ReadChannel(document);
            }
            catch (XmlException)
            {
                // The formatter rejects the feed for one date it cannot read (a wrong day name,
                // "PDT"...): such dates are rewritten, or dropped when unreadable, and the feed is
                // read again.
                NormaliseRssDates(document);
                this.Channel = ReadChannel(document);
            }
        }

        private static RssChannel ReadChannel(XDocument document)
        {
            // Read back from text: the formatter takes whitespace from an XNodeReader for content.
            SyndicationFeed source;
            using (XmlReader reader = XmlReader.Create(new StringReader(document.ToString(SaveOptions.DisableFormatting)), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                source = SyndicationFeed.Load(reader);
            }

            // Only the items are copied into the channel. Argotic's RssChannel also gives the
            // channel's title, link and description, which this stub's channel does not have.
            var channel = new RssChannel();
            foreach (SyndicationItem item in source.Items)
            {
                channel.Items.Add(ToItem(item));
            }

            return channel;
        }

        private static RssItem ToItem(SyndicationItem source)
        {
            DateTimeOffset published = source.PublishDate != DateTimeOffset.MinValue ? source.PublishDate : source.LastUpdatedTime;
            string description = TextOf(source.Summary);
            if (string.IsNullOrEmpty(description))
            {
                description = TextOf(source.Content as TextSyndicationContent);
            }

            SyndicationLink alternate = source.Links.FirstOrDefault(l => string.IsNullOrEmpty(l.RelationshipType) || l.RelationshipType == "alternate");
            var item = new RssItem
            {
                Title = TextOf(source.Title),
                Description = description,
                Link = alternate == null ? null : alternate.Uri,
                PublicationDate = published == DateTimeOffset.MinValue ? DateTime.MinValue : published.UtcDateTime,
                Media = ReadMedia(source)
            };
            foreach (SyndicationLink link in source.Links.Where(l => l.RelationshipType == "enclosure"))
            {
                item.Enclosures.Add(new RssEnclosure { Url = link.Uri, ContentType = link.MediaType ?? string.Empty });
            }

            return item;
        }

        /// <summary>The item's media:* data, or null when it has none.</summary>
        private static YahooMediaSyndicationExtension ReadMedia(SyndicationItem item)
        {
            YahooMediaSyndicationExtension extension = null;
            foreach (SyndicationElementExtension element in item.ElementExtensions)
            {
                if (element.OuterNamespace != MediaNamespace)
                {
                    continue;
                }

                XElement xml;
                using (XmlReader reader = element.GetReader())
                {
                    // Read just the element: the reader given here need not end where the element does.
                    reader.MoveToContent();
                    xml = (XElement)XNode.ReadFrom(reader);
                }

                if (extension == null)
                {
                    extension = new YahooMediaSyndicationExtension();
                }

                AddMedia(extension, xml);
            }

            return extension;
        }

        private static void AddMedia(YahooMediaSyndicationExtension extension, XElement xml)
        {
            XNamespace media = MediaNamespace;
            if (xml.Name == media + "thumbnail")
            {
                Uri url = ToUri((string)xml.Attribute("url"));
                if (url != null)
                {
                    extension.Thumbnails.Add(new YahooMediaThumbnail { Url = url });
                }
            }
            else if (xml.Name == media + "content")
            {
                Uri url = ToUri((string)xml.Attribute("url"));
                if (url != null)
                {
                    extension.Contents.Add(new YahooMediaContent
                    {
                        Url = url,
                        ContentType = (string)xml.Attribute("type") ?? string.Empty,
                        Medium = (string)xml.Attribute("medium") ?? string.Empty
                    });
                }

                // A media:content may hold its own thumbnails.
                foreach (XElement child in xml.Elements(media + "thumbnail"))
                {
                    AddMedia(extension, child);
                }
            }
            else if (xml.Name == media + "group")
            {
                foreach (XElement child in xml.Elements().Where(e => e.Name.Namespace == media))
                {
                    AddMedia(extension, child);
                }
            }
        }

        private static Uri ToUri(string value)
        {
            Uri url;
            return !string.IsNullOrWhiteSpace(value) && Uri.TryCreate(value.Trim(), UriKind.RelativeOrAbsolute, out url) ? url : null;
        }

        private static void NormaliseRssDates(XDocument document)
        {
            var zones = new Dictionary<string, string>
            {
                { "GMT", "+0000" }, { "UT", "+0000" }, { "UTC", "+0000" }, { "Z", "+0000" },
                { "EST", "-0500" }, { "EDT", "-0400" }, { "CST", "-0600" }, { "CDT", "-0500" },
                { "MST", "-0700" }, { "MDT", "-0600" }, { "PST", "-0800" }, { "PDT", "-0700" }
            };
            foreach (XElement element in document.Descendants().Where(e => e.Name == "pubDate" || e.Name == "lastBuildDate").ToList())
            {
                string text = element.Value.Trim();
                int comma = text.IndexOf(',');
                if (comma >= 0 && comma <= 9)
                {
                    text = text.Substring(comma + 1).Trim();
                }

                string[] parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string zone;
                if (parts.Length > 0 && zones.TryGetValue(parts[parts.Length - 1].ToUpperInvariant(), out zone))
                {
                    parts[parts.Length - 1] = zone;
                }

                DateTimeOffset date;
                if (DateTimeOffset.TryParse(string.Join(" ", parts), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date))
                {
                    element.Value = date.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture);
                }
                else
                {
                    element.Remove();
                }
            }
        }

        private static string TextOf(TextSyndicationContent content)
        {
            return content == null ? string.Empty : content.Text ?? string.Empty;
        }
    }

    public class RssChannel
    {
        public RssChannel()
        {
            this.Items = new Collection<RssItem>();
        }

        public Collection<RssItem> Items { get; private set; }
    }

    public class RssItem
    {
        public RssItem()
        {
            this.Enclosures = new Collection<RssEnclosure>();
        }

        public string Title { get; internal set; }

        /// <summary>The description (Atom: the summary, else the text content), usually HTML.</summary>
        public string Description { get; internal set; }

        public Uri Link { get; internal set; }

        /// <summary>pubDate in UTC (Atom: published, else updated); DateTime.MinValue when the item has none.</summary>
        public DateTime PublicationDate { get; internal set; }

        public Collection<RssEnclosure> Enclosures { get; private set; }

        /// <summary>The item's Media RSS data, or null.</summary>
        internal YahooMediaSyndicationExtension Media { get; set; }

        /// <summary>The extension of type T (here YahooMediaSyndicationExtension), or null.</summary>
        public T FindExtension<T>() where T : class
        {
            // The stub keeps only the Media RSS data, so any T other than
            // YahooMediaSyndicationExtension gives null. Argotic's FindExtension instead searches
            // all of an item's loaded extensions with a match predicate.
            return this.Media as T;
        }
    }

    public class RssEnclosure
    {
        public Uri Url { get; internal set; }

        /// <summary>MIME type, e.g. "image/jpeg".</summary>
        public string ContentType { get; internal set; }
    }
}
