// Stand-in for DotNetNuke (DNN host): SearchItemInfo and SearchItemInfoCollection (used by ISearchable),
// written from the module's calls.
using System;
using System.Collections.Generic;

namespace DotNetNuke.Services.Search
{
    [Serializable]
    public class SearchItemInfo
    {
        public SearchItemInfo()
        {
            SearchItemId = -1;
            ModuleId = -1;
            Author = -1;
            ImageFileId = -1;
        }

        public SearchItemInfo(string title, string description, int author, DateTime pubDate, int moduleID, string searchKey, string content, string guid, int image)
        {
            SearchItemId = -1;
            Title = title;
            Description = description;
            Author = author;
            PubDate = pubDate;
            ModuleId = moduleID;
            SearchKey = searchKey;
            Content = content;
            GUID = guid;
            ImageFileId = image;
        }

        public SearchItemInfo(string title, string description, int author, DateTime pubDate, int moduleID, string searchKey, string content)
            : this(title, description, author, pubDate, moduleID, searchKey, content, string.Empty, -1)
        {
        }

        public int SearchItemId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Author { get; set; }
        public DateTime PubDate { get; set; }
        public int ModuleId { get; set; }
        public string SearchKey { get; set; }
        public string Content { get; set; }
        public string GUID { get; set; }
        public int ImageFileId { get; set; }
        public int HitCount { get; set; }
        public int TabId { get; set; }
    }

    [Serializable]
    public class SearchItemInfoCollection : List<SearchItemInfo>
    {
    }
}
