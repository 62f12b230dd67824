// Stand-in for DotNetNuke (DNN host): SearchItemInfo and SearchItemInfoCollection (used by ISearchable),
// written from the module's calls.
using System;
using System.Collections.Generic;

namespace DotNetNuke.Services.Search
{
    [Serializable]
    public class SearchItemInfo
    {
        /// <summary>image is not kept: nothing reads it here.</summary>
        public SearchItemInfo(string title, string description, int author, DateTime pubDate, int moduleID, string searchKey, string content, string guid, int image)
        {
            Title = title;
            Description = description;
            Author = author;
            PubDate = pubDate;
            ModuleId = moduleID;
            SearchKey = searchKey;
            Content = content;
            GUID = guid;
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public int Author { get; set; }
        public DateTime PubDate { get; set; }
        public int ModuleId { get; set; }
        public string SearchKey { get; set; }
        public string Content { get; set; }
        public string GUID { get; set; }
    }

    [Serializable]
    public class SearchItemInfoCollection : List<SearchItemInfo>
    {
    }
}
