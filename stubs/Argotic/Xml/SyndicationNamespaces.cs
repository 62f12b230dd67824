// Stand-in for the Argotic syndication library (not served here): the plain members an RSS import needs, over System.ServiceModel.Syndication.
namespace Argotic.Xml
{
    /// <summary>XML namespaces of the feed extensions that are read.</summary>
    public static class SyndicationNamespaces
    {
        /// <summary>Media RSS (media:thumbnail, media:content, media:group).</summary>
        public const string Media = "http://search.yahoo.com/mrss/";
    }
}
