/*
 * Holds serializable data for a single gallery category, plus a class that pairs a list of
 * categories with a separate total count.
 */
using System;
using System.Collections.Generic;

namespace LanraVex.Modules.LanraVexGallery
{

    [Serializable()]
    public class CategoryInfo
    {
        public int CategoryID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// CategoryLink starts as an empty string rather than null.
        /// </summary>
        public string CategoryLink = string.Empty;
        public int GalleriesToDisplay;

        public GalleryMedia CatetoryImage { get; set; }

        /// <summary>
        /// ViewAll and EditAll default to true, while CanUserEdit stays false until assigned.
        /// </summary>
        public bool ViewAll = true;
        public bool EditAll = true;
        public bool CanUserEdit;

        public CategoryInfo()
        {
        }
    }

    [Serializable()]
    public class CategoryInfoPaggingResults
    {
        public List<CategoryInfo> CategoryInfoList;
        /// <summary>
        /// Set separately from the number of entries in CategoryInfoList.
        /// </summary>
        public int TotalNumberOfCategoriesToDisplay;
    }
}
