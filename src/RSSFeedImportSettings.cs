/*
 * Carries the settings for one RSS feed import as public fields. The constructor turns on Active
 * and UseTitle and sets SummaryLimit to 500, while every other field keeps its type default of 0,
 * false or null.
 */
using System;

namespace LanraVex.Modules.LanraVexGallery
{
    public class RssFeedImportSettings
    {
        public int RSSID;
        public Int32 PortalID;

        public String RSSURL;
        public Int32 UserID;
        public Int32 CategoryID;
        public Int32 GalleryID;
        public Boolean Active;
        public Boolean UseTitle;
        public Boolean UseDescription;
        public String PortalHomeDir;
        public Int32 LimitNumberOfImages;
        public Int32 SummaryLimit;
        public Int32 ModuleID;
        public bool ImportYouTubeStats;
        public bool DownloadEnclosureMedia;
        public bool ImportOriginalUrl;
        public string RSSType;
          public RssFeedImportSettings()
        {
            Active = true;
            UseTitle = true;
            SummaryLimit = 500;
        }
    }
}
