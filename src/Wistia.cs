/*
 * Types shaped after a Wistia upload result: the id, type, hashed id, file name and a thumbnail.
 * The thumbnail can strip its query string, either through a static helper or in place on its own
 * url.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Web.Script.Serialization;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Security;
using System.Web.Profile;


namespace LanraVex.Modules.LanraVexGallery
{
    public class WistiaThumbnail
    {
        public string url { get; set; }

        public static string ClearThumbnailUrlParameters(string url)
        {
            // Cuts at the first '?', so "a.jpg?w=200" becomes "a.jpg". A url without '?' comes
            // back unchanged, and url must not be null.
            int idx = url.IndexOf('?');
            if (idx == -1) return url;
            return url.Remove(idx);
        }

        public void ClearThumbnailUrlParameters()
        {
            // Rewrites this instance's url through the static helper.
            url = ClearThumbnailUrlParameters(url);
        }
        public string ToString()
        {
            return url;
        }
    }
    public class WistiaUploadResult
    {
        /// <summary>
        /// Lowercase and underscore names, so a JSON mapper matching by name needs keys spelled the
        /// same way.
        /// </summary>
        public int id { get; set; }
        public string type { get; set; }
        public string hashed_id { get; set; }
        public WistiaThumbnail thumbnail { get; set; }
        public string filename { get; set; }
    }
}
