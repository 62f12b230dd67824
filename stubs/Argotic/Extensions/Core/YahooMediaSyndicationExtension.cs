// Stand-in for the Argotic syndication library (not served here): the plain members an RSS import needs, over System.ServiceModel.Syndication.
using System;
using System.Collections.ObjectModel;

namespace Argotic.Extensions.Core
{
    /// <summary>The Media RSS elements of one item: media:thumbnail and media:content, also inside media:group.</summary>
    public class YahooMediaSyndicationExtension
    {
        public YahooMediaSyndicationExtension()
        {
            this.Thumbnails = new Collection<YahooMediaThumbnail>();
            this.Contents = new Collection<YahooMediaContent>();
        }

        public Collection<YahooMediaThumbnail> Thumbnails { get; private set; }

        public Collection<YahooMediaContent> Contents { get; private set; }
    }

    /// <summary>media:thumbnail.</summary>
    public class YahooMediaThumbnail
    {
        public Uri Url { get; internal set; }
    }

    /// <summary>media:content.</summary>
    public class YahooMediaContent
    {
        public Uri Url { get; internal set; }

        /// <summary>MIME type, e.g. "image/jpeg"; empty when not given.</summary>
        public string ContentType { get; internal set; }

        /// <summary>"image", "video", "audio"...; empty when not given.</summary>
        public string Medium { get; internal set; }
    }
}
