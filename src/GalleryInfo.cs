/*
 * Serializable data carriers for galleries: GalleryInfo holds one gallery's identity, text, dates,
 * view count, permission and state flags, display counts and linked media, owner, category and
 * news article, while GalleryInfoPaggingResults pairs a list of those records with a separate
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using System.Data.SqlClient;
using System.Web.Security;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Journal;
using DotNetNuke.Services.Localization;
using DotNetNuke.Framework;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.Services.Scheduling;

namespace LanraVex.Modules.LanraVexGallery
{
    [Serializable]
    public class GalleryInfo
    {
        public int GalleryID { get; set; }
        public String Title { get; set; }
        public String Description { get; set; }
        public String GalleryLink = String.Empty;
        public DateTime DateCreated;
        public DateTime DateLastModified;
        public DateTime PublishDate;
        public DateTime ExpireDate;
        public int NumberOfViews;
        /// <summary>
        /// ViewAll, EditAll, Active and Approved start true, so a new instance is visible,
        /// editable, active and approved until code clears them; CanUserEdit starts false.
        /// </summary>
        public Boolean ViewAll = true;
        public Boolean EditAll = true;
        public Boolean CanUserEdit;
        public bool Active = true;
        public bool Approved = true;
        public GalleryMedia GalleryImage { get; set; }
        public int MediaToDisplay;
        public int ImagesToDisplay;
        public int VideosToDisplay;
        public int AudiosToDisplay;
        public GalleryAuthorInfo GalleryOwner;
        /// <summary>
        /// Nullable, so a gallery can have no linked news article; it starts null, and the two
        /// article strings below start empty rather than null.
        /// </summary>
        public int? NewsArticleID = null;
        public CategoryInfo ParentCategory { get; set; }
        public string NewsArticleTitle = "";
        public string NewsArticleTitleLink = "";
        public int Position;

    }
    // Holds resulting gallery list from query and total number of galleries to display
    [Serializable]
    public class GalleryInfoPaggingResults
    {
        public List<GalleryInfo> GalleryInfoList;
        /// <summary>
        /// Kept apart from GalleryInfoList.Count, so the two values can differ.
        /// </summary>
        public int TotalNumberOfGalleriesToDisplay;
    }
}
