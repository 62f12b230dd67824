// Stand-in for the Argotic syndication library (not served here): the plain members an RSS import needs, over System.ServiceModel.Syndication.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Syndication;
using System.Xml;
using System.Xml.Linq;
using Argotic.Common;
using Argotic.Extensions.Core;
using Argotic.Syndication.Specialized;

namespace Argotic.Syndication
{
    /// <summary>
    /// A feed read from a URL or stream: RSS 2.0 (also 0.9x) or Atom 1.0, each given as a channel
    /// with items.
    /// </summary>
    public class RssFeed
    {
        public RssFeed()
        {
            this.Channel = new RssChannel();
        }

        public RssChannel Channel { get; private set; }

        /// <summary>The feed read from the URL (http, https or file).</summary>
        public static RssFeed Create(Uri source)
        {
            return Create(source, null);
        }

        public static RssFeed Create(Uri source, SyndicationResourceLoadSettings settings)
        {
            var feed = new RssFeed();
            feed.Load(source, settings);
            return feed;
        }

        public void Load(Uri source, SyndicationResourceLoadSettings settings)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            settings = settings ?? new SyndicationResourceLoadSettings();
            WebRequest request = WebRequest.Create(source);
            request.Timeout = (int)settings.Timeout.TotalMilliseconds;
            var http = request as HttpWebRequest;
            if (http != null)
            {
                http.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                http.UserAgent = "Mozilla/5.0 (compatible; feed reader)";
            }

            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                this.Load(stream, settings);
            }
        }

        public void Load(Stream stream)
        {
            this.Load(stream, null);
        }

        public void Load(Stream stream, SyndicationResourceLoadSettings settings)
        {
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(stream, readerSettings))
            {
                this.Load(reader, settings);
            }
        }

        public void Load(XmlReader reader, SyndicationResourceLoadSettings settings)
        {
            settings = settings ?? new SyndicationResourceLoadSettings();
            XDocument document = XDocument.Load(reader);
            try
            {
                this.Channel = ReadChannel(document, settings);
            }
            catch (XmlException)
            {
                // The formatter rejects the feed for one date it cannot read (a wrong day name,
                // "PDT"...): such dates are rewritten, or dropped when unreadable, and the feed is
                // read again.
                NormaliseRssDates(document);
                this.Channel = ReadChannel(document, settings);
            }
        }

        private static RssChannel ReadChannel(XDocument document, SyndicationResourceLoadSettings settings)
        {
            // Read back from text: the formatter takes whitespace from an XNodeReader for content.
            SyndicationFeed source;
            using (XmlReader reader = XmlReader.Create(new StringReader(document.ToString(SaveOptions.DisableFormatting)), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                source = SyndicationFeed.Load(reader);
            }

            var channel = new RssChannel
            {
                Title = TextOf(source.Title),
                Description = TextOf(source.Description),
                Link = AlternateLink(source.Links),
                LastBuildDate = source.LastUpdatedTime == DateTimeOffset.MinValue ? DateTime.MinValue : source.LastUpdatedTime.UtcDateTime
            };
            foreach (SyndicationItem item in source.Items)
            {
                if (settings.RetrievalLimit > 0 && channel.Items.Count >= settings.RetrievalLimit)
                {
                    break;
                }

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

            var item = new RssItem
            {
                Title = TextOf(source.Title),
                Description = description,
                Link = AlternateLink(source.Links),
                PublicationDate = published == DateTimeOffset.MinValue ? DateTime.MinValue : published.UtcDateTime,
                Guid = string.IsNullOrEmpty(source.Id) ? null : new RssGuid(source.Id)
            };
            foreach (SyndicationLink link in source.Links.Where(l => l.RelationshipType == "enclosure"))
            {
                item.Enclosures.Add(new RssEnclosure(link.Length, link.MediaType ?? string.Empty, link.Uri));
            }

            YahooMediaSyndicationExtension media = YahooMediaReader.Read(source);
            if (media != null)
            {
                item.Extensions.Add(media);
            }

            return item;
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

        private static Uri AlternateLink(Collection<SyndicationLink> links)
        {
            SyndicationLink link = links.FirstOrDefault(l => string.IsNullOrEmpty(l.RelationshipType) || l.RelationshipType == "alternate");
            return link == null ? null : link.Uri;
        }
    }

    public class RssChannel
    {
        public RssChannel()
        {
            this.Title = string.Empty;
            this.Description = string.Empty;
            this.Items = new Collection<RssItem>();
        }

        public string Title { get; set; }

        public string Description { get; set; }

        public Uri Link { get; set; }

        /// <summary>UTC; DateTime.MinValue when the feed gives none.</summary>
        public DateTime LastBuildDate { get; set; }

        public Collection<RssItem> Items { get; private set; }
    }

    public class RssItem
    {
        public RssItem()
        {
            this.Title = string.Empty;
            this.Description = string.Empty;
            this.Enclosures = new Collection<RssEnclosure>();
            this.Extensions = new Collection<ISyndicationExtension>();
        }

        public string Title { get; set; }

        /// <summary>The description (Atom: the summary, else the text content), usually HTML.</summary>
        public string Description { get; set; }

        public Uri Link { get; set; }

        /// <summary>pubDate in UTC (Atom: published, else updated); DateTime.MinValue when the item has none.</summary>
        public DateTime PublicationDate { get; set; }

        /// <summary>null when the item has no guid (Atom: id).</summary>
        public RssGuid Guid { get; set; }

        public Collection<RssEnclosure> Enclosures { get; private set; }

        public Collection<ISyndicationExtension> Extensions { get; private set; }

        /// <summary>The first extension of type T (e.g. YahooMediaSyndicationExtension), or null.</summary>
        public T FindExtension<T>() where T : class, ISyndicationExtension
        {
            return this.Extensions.OfType<T>().FirstOrDefault();
        }
    }

    public class RssGuid
    {
        public RssGuid(string value)
        {
            this.Value = value;
        }

        public string Value { get; set; }

        public override string ToString()
        {
            return this.Value;
        }
    }

    public class RssEnclosure
    {
        public RssEnclosure(long length, string contentType, Uri url)
        {
            this.Length = length;
            this.ContentType = contentType;
            this.Url = url;
        }

        public Uri Url { get; set; }

        /// <summary>MIME type, e.g. "image/jpeg".</summary>
        public string ContentType { get; set; }

        /// <summary>Size in bytes; 0 when the feed does not give it.</summary>
        public long Length { get; set; }
    }
}
