// Stand-in for the Argotic syndication library (not served here): the plain members an RSS import needs, over System.ServiceModel.Syndication.
using System;
using System.Globalization;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
using System.Xml.Linq;
using Argotic.Extensions.Core;
using Argotic.Xml;

namespace Argotic.Syndication.Specialized
{
    /// <summary>Reads the Media RSS elements of a feed item.</summary>
    public static class YahooMediaReader
    {
        /// <summary>The item's media:* data, or null when it has none.</summary>
        public static YahooMediaSyndicationExtension Read(SyndicationItem item)
        {
            YahooMediaSyndicationExtension extension = null;
            foreach (SyndicationElementExtension element in item.ElementExtensions)
            {
                if (element.OuterNamespace != SyndicationNamespaces.Media)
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

                Add(extension, xml);
            }

            return extension;
        }

        private static void Add(YahooMediaSyndicationExtension extension, XElement xml)
        {
            XNamespace media = SyndicationNamespaces.Media;
            if (xml.Name == media + "thumbnail")
            {
                Uri url = ToUri((string)xml.Attribute("url"));
                if (url != null)
                {
                    extension.Thumbnails.Add(new YahooMediaThumbnail { Url = url, Width = ToInt((string)xml.Attribute("width")), Height = ToInt((string)xml.Attribute("height")) });
                }
            }
            else if (xml.Name == media + "content")
            {
                Uri url = ToUri((string)xml.Attribute("url"));
                if (url != null)
                {
                    long size;
                    long.TryParse((string)xml.Attribute("fileSize"), NumberStyles.Integer, CultureInfo.InvariantCulture, out size);
                    extension.Contents.Add(new YahooMediaContent
                    {
                        Url = url,
                        ContentType = (string)xml.Attribute("type") ?? string.Empty,
                        Medium = (string)xml.Attribute("medium") ?? string.Empty,
                        FileSize = size,
                        Width = ToInt((string)xml.Attribute("width")),
                        Height = ToInt((string)xml.Attribute("height"))
                    });
                }

                // A media:content may hold its own thumbnails.
                foreach (XElement child in xml.Elements(media + "thumbnail"))
                {
                    Add(extension, child);
                }
            }
            else if (xml.Name == media + "group")
            {
                foreach (XElement child in xml.Elements().Where(e => e.Name.Namespace == media))
                {
                    Add(extension, child);
                }
            }
        }

        private static Uri ToUri(string value)
        {
            Uri url;
            return !string.IsNullOrWhiteSpace(value) && Uri.TryCreate(value.Trim(), UriKind.RelativeOrAbsolute, out url) ? url : null;
        }

        private static int ToInt(string value)
        {
            int number;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : 0;
        }
    }
}
