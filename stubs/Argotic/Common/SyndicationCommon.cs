// Stand-in for the Argotic syndication library (not served here): the plain members an RSS import needs, over System.ServiceModel.Syndication.
using System;

namespace Argotic.Common
{
    /// <summary>Extension data (e.g. Media RSS) found on a feed item.</summary>
    public interface ISyndicationExtension
    {
        /// <summary>The XML namespace the extension's elements are in.</summary>
        string XmlNamespace { get; }
    }

    /// <summary>How a feed is fetched and read.</summary>
    public class SyndicationResourceLoadSettings
    {
        public SyndicationResourceLoadSettings()
        {
            this.Timeout = TimeSpan.FromSeconds(30);
        }

        /// <summary>How long the download of a feed may take.</summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>Most items read from the feed; 0 reads all of them.</summary>
        public int RetrievalLimit { get; set; }
    }
}
