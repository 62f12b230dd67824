// Stand-in for the Argotic syndication library (not served here): the plain members an RSS import needs, over System.ServiceModel.Syndication.
using System;
using System.Collections.ObjectModel;
using Argotic.Common;
using Argotic.Xml;

namespace Argotic.Extensions.Core
{
    /// <summary>The Media RSS elements of one item: media:thumbnail and media:content, also inside media:group.</summary>
    public class YahooMediaSyndicationExtension : ISyndicationExtension
    {
        public YahooMediaSyndicationExtension()
        {
            this.Thumbnails = new Collection<YahooMediaThumbnail>();
            this.Contents = new Collection<YahooMediaContent>();
        }

        public string XmlNamespace
        {
            get { return SyndicationNamespaces.Media; }
        }

        public Collection<YahooMediaThumbnail> Thumbnails { get; private set; }

        public Collection<YahooMediaContent> Contents { get; private set; }
    }

    /// <summary>media:thumbnail.</summary>
    public class YahooMediaThumbnail
    {
        public Uri Url { get; set; }

        /// <summary>0 when not given.</summary>
        public int Width { get; set; }

        /// <summary>0 when not given.</summary>
        public int Height { get; set; }
    }

    /// <summary>media:content.</summary>
    public class YahooMediaContent
    {
        public Uri Url { get; set; }

        /// <summary>MIME type, e.g. "image/jpeg"; empty when not given.</summary>
        public string ContentType { get; set; }

        /// <summary>"image", "video", "audio"...; empty when not given.</summary>
        public string Medium { get; set; }

        /// <summary>Size in bytes; 0 when not given.</summary>
        public long FileSize { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
