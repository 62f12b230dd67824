// Stand-in for DotNetNuke (DNN host): the journal's JournalItem, ItemData and CommentInfo, written from the module's calls.
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace DotNetNuke.Services.Journal
{
    public class JournalItem
    {
        public int JournalId { get; set; }
        public int JournalTypeId { get; set; }
        public int PortalId { get; set; }
        public int UserId { get; set; }
        public int ProfileId { get; set; }
        public int SocialGroupId { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public string Body { get; set; }
        public ItemData ItemData { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
        /// <summary>Who may see the item: comma-separated keys ("E" everyone, "C" registered, "P" private, "U5", "R3", ...).</summary>
        public string SecuritySet { get; set; }
        /// <summary>The item's extra data (its likes: &lt;root&gt;&lt;likes&gt;&lt;like UserId=".." DisplayName=".."/&gt;&lt;/likes&gt;&lt;/root&gt;); null when it has none.</summary>
        public XmlDocument JournalXML { get; set; }
        public bool CurrentUserLikes { get; set; }
    }

    /// <summary>The link, picture and text an item points to; stored as a JSON object in the Journal table's ItemData.</summary>
    public class ItemData
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }

        internal string ToJson()
        {
            var json = new StringBuilder("{");
            Append(json, "Url", Url);
            Append(json, "Title", Title);
            Append(json, "Description", Description);
            Append(json, "ImageUrl", ImageUrl);
            if (json.Length > 1) json.Length--;
            return json.Append('}').ToString();
        }

        private static void Append(StringBuilder json, string name, string value)
        {
            // A null value leaves its name out of the JSON, where a general JSON serializer, such
            // as the one DNN uses for ItemData, writes it as null. Either way, FromJson leaves
            // that property null.
            if (value == null) return;
            json.Append('"').Append(name).Append("\":\"");
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': json.Append("\\\""); break;
                    case '\\': json.Append("\\\\"); break;
                    case '\n': json.Append("\\n"); break;
                    case '\r': json.Append("\\r"); break;
                    case '\t': json.Append("\\t"); break;
                    default:
                        if (c < ' ' || c == '<' || c == '>') json.Append("\\u").Append(((int)c).ToString("x4"));
                        else json.Append(c);
                        break;
                }
            }
            json.Append("\",");
        }

        /// <summary>Reads a flat JSON object of string values, as written by ToJson; null for empty text.</summary>
        internal static ItemData FromJson(string text)
        {
            // Only quoted string values of one flat object are read. A name followed by a number,
            // true, false or null is dropped at the next ',' or '}', and nested objects are not
            // followed. DNN reads ItemData with a general JSON deserializer.
            if (string.IsNullOrEmpty(text)) return null;
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int i = 0;
            string pendingName = null;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '"')
                {
                    string s = ReadString(text, ref i);
                    if (pendingName == null) pendingName = s;
                    else { values[pendingName] = s; pendingName = null; }
                    continue;
                }
                if (c == ',' || c == '}') pendingName = null;
                i++;
            }
            var data = new ItemData();
            string v;
            if (values.TryGetValue("Url", out v)) data.Url = v;
            if (values.TryGetValue("Title", out v)) data.Title = v;
            if (values.TryGetValue("Description", out v)) data.Description = v;
            if (values.TryGetValue("ImageUrl", out v)) data.ImageUrl = v;
            return data;
        }

        private static string ReadString(string text, ref int i)
        {
            var s = new StringBuilder();
            i++;
            while (i < text.Length && text[i] != '"')
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    char e = text[++i];
                    switch (e)
                    {
                        case 'n': s.Append('\n'); break;
                        case 'r': s.Append('\r'); break;
                        case 't': s.Append('\t'); break;
                        case 'b': s.Append('\b'); break;
                        case 'f': s.Append('\f'); break;
                        case 'u':
                            if (i + 4 < text.Length) { s.Append((char)Convert.ToInt32(text.Substring(i + 1, 4), 16)); i += 4; }
                            break;
                        default: s.Append(e); break;
                    }
                }
                else
                {
                    s.Append(c);
                }
                i++;
            }
            i++;
            return s.ToString();
        }
    }

    public class CommentInfo
    {
        public int CommentId { get; set; }
        public int JournalId { get; set; }
        public int UserId { get; set; }
        public string Comment { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
    }
}
