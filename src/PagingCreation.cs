/*
 * Builds HTML pager markup for three listings: categories, galleries within a category, and media
 * items within a gallery. Each pager method works out the page count from an item total and a
 * per-page setting. It then picks a window of numbered links around the current page and wraps it
 * with First, Previous, Next and Last links plus opening and closing fragments, all taken from
 * GravityGallerySettings. Every URL comes from the matching link builder at the bottom, which
 * either asks the DotNetNuke friendly URL provider for a path-style URL or calls
 * Globals.NavigateURL with path-style parameters. All methods are static and share no state
 * between calls.
 */
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Url.FriendlyUrl;
using System;
using System.Text;

namespace LanraVex.Modules.LanraVexGallery
{

    /// <summary>
    /// Holder of the pager and link builders; every method is static, so no instance is needed to
    /// call them.
    /// </summary>
    public class PagingCreation
    {
        /// <summary>
        /// Empty constructor; the class keeps no fields.
        /// </summary>
        public PagingCreation()
        {
        }

        /// <summary>
        /// Returns the category pager as a run of list items wrapped in the configured fragments,
        /// or an empty StringBuilder when the categories fit on one page. epage is the 1-based
        /// current page; its list item gets class "active". socialParams is passed unchanged to
        /// every URL this method builds.
        /// </summary>
        public static StringBuilder CreateCategoryPageing(int epage, CategoryInfoPaggingResults CategoriesToDisplay, GravityGallerySettings gravitySettings, bool UseFriendlyUrls, int TabId, int PortalId, int ModuleId, string socialParams)
        {
            int currentPage = epage;
            bool showFirst = false;
            bool showLast = false;
            bool showPrevious = false;
            bool showNext = false;
            StringBuilder stringBuilder = new StringBuilder();
            // Ceiling division: 23 categories at 10 per page leaves 23 % 10 = 3, so 23 / 10 + 1 =
            // 3 pages, while exactly 20 gives 2. A per-page setting of 0 throws
            // DivideByZeroException, and a total of 0 gives 0 pages.
            int pageCount = (CategoriesToDisplay.TotalNumberOfCategoriesToDisplay % gravitySettings.Numberofcategoryitemsperpage == 0 ? CategoriesToDisplay.TotalNumberOfCategoriesToDisplay / gravitySettings.Numberofcategoryitemsperpage : CategoriesToDisplay.TotalNumberOfCategoriesToDisplay / gravitySettings.Numberofcategoryitemsperpage + 1);
            // With 0 or 1 page nothing is emitted, not even the start and end fragments, so the
            // caller gets back an empty builder.
            if (pageCount > 1)
            {
                // A sliding window is used only when the configured link count fits within the
                // page count. Otherwise the final else branch lists every page, with no First,
                // Previous, Next or Last links.
                if (gravitySettings.NumberOfCategoryPagingLinks <= pageCount)
                {
                    int middleLink = 0;
                    int evenLinkCount;
                    // The parity of the link count selects which of the two branches below builds
                    // the window; in both, the current page lands at position middleLink of the
                    // window.
                    if (gravitySettings.NumberOfCategoryPagingLinks % 2 != 0)
                    {
                        evenLinkCount = 0;
                    }
                    else
                    {
                        evenLinkCount = 1;
                    }
                    bool isEvenLinkCount = (evenLinkCount != 0);
                    // middleLink is the position of the current page inside the window. 5 links
                    // give 5 / 2 + 1 = 3, the exact centre. 4 links also give 3, so an even window
                    // puts two links before the current page and one after it.
                    middleLink = gravitySettings.NumberOfCategoryPagingLinks / 2 + 1;
                    // Page 1 goes to the else branch further down, which always shows links 1 to N
                    // with Next and Last.
                    if (currentPage != 1)
                    {
                        if (!isEvenLinkCount)
                        {
                            // Once the current page is past the middle position the window slides,
                            // so page 1 drops out of view and a First link is turned on.
                            if (currentPage > middleLink)
                            {
                                showFirst = true;
                                int firstLink = 0;
                                int lastLink = 0;
                                // Tests whether a window centred on the current page still ends at
                                // or before pageCount. With 5 links (middleLink 3) and 10 pages,
                                // page 6 passes because 10 - 3 + 1 = 8 >= 6, but page 9 does not.
                                if (pageCount - middleLink + 1 >= currentPage)
                                {
                                    // Page 6 gives firstLink 6 - 3 + 1 = 4 and lastLink 5 + 4 - 1
                                    // = 8, so pages 4 to 8 are shown with 6 in the middle. Page 10
                                    // is still out of view, hence showLast.
                                    firstLink = currentPage - middleLink + 1;
                                    lastLink = gravitySettings.NumberOfCategoryPagingLinks + firstLink - 1;
                                    showLast = true;
                                }
                                else
                                {
                                    // Near the end the window is pinned to the last N pages: page
                                    // 9 of 10 with 5 links shows 6 to 10. The last page is then a
                                    // numbered link, so no Last link is added.
                                    firstLink = pageCount - gravitySettings.NumberOfCategoryPagingLinks + 1;
                                    lastLink = pageCount;
                                    showLast = false;
                                }
                                // Each number links to its page URL plus the #gallery fragment.
                                // The current page gets class active and the others an empty class
                                // attribute.
                                for (int i = firstLink; i <= lastLink; i++)
                                {
                                    string cssClass = "";
                                    if (i == epage)
                                    {
                                        cssClass = "active";
                                    }
                                    stringBuilder.Append(string.Concat(new object[] { "<li class=\"", cssClass, "\"><a href=\"", PagingCreation.CreateCategoryPageLink(UseFriendlyUrls, i, TabId, PortalId, socialParams), "#gallery\">", i, "</a></li>" }));
                                }
                            }
                            else
                            {
                                // The current page is within the first middleLink positions, so
                                // the window starts at 1: page 2 or 3 with 5 links shows pages 1
                                // to 5 and relies on the Last link for the rest.
                                showFirst = false;
                                showLast = true;
                                for (int j = 1; j <= gravitySettings.NumberOfCategoryPagingLinks; j++)
                                {
                                    string cssClass = "";
                                    if (j == epage)
                                    {
                                        cssClass = "active";
                                    }
                                    stringBuilder.Append(string.Concat(new object[] { "<li class=\"", cssClass, "\"><a href=\"", PagingCreation.CreateCategoryPageLink(UseFriendlyUrls, j, TabId, PortalId, socialParams), "#gallery\">", j, "</a></li>" }));
                                }
                            }
                        }
                        else if (currentPage <= middleLink)
                        {
                            // Even link count with the current page in the first middleLink
                            // positions: 4 links on page 3 show pages 1 to 4, and the remaining
                            // pages are reached through the Last link.
                            showFirst = false;
                            showLast = true;
                            for (int k = 1; k <= gravitySettings.NumberOfCategoryPagingLinks; k++)
                            {
                                string cssClass = "";
                                if (k == epage)
                                {
                                    cssClass = "active";
                                }
                                stringBuilder.Append(string.Concat(new object[] { "<li class=\"", cssClass, "\"><a href=\"", PagingCreation.CreateCategoryPageLink(UseFriendlyUrls, k, TabId, PortalId, socialParams), "#gallery\">", k, "</a></li>" }));
                            }
                        }
                        else
                        {
                            // Even link count past the middle: with 4 links, 10 pages and page 5,
                            // firstLink is 5 - 3 + 1 = 3 and lastLink 4 + 3 - 1 = 6. That puts two
                            // links before the current page and one after it. Page 9 fails the
                            // test below and is pinned to 7 to 10.
                            showFirst = true;
                            int firstLink = 0;
                            int lastLink = 0;
                            if (pageCount - middleLink + 1 >= currentPage)
                            {
                                firstLink = currentPage - middleLink + 1;
                                lastLink = gravitySettings.NumberOfCategoryPagingLinks + firstLink - 1;
                                showLast = true;
                            }
                            else
                            {
                                firstLink = pageCount - gravitySettings.NumberOfCategoryPagingLinks + 1;
                                lastLink = pageCount;
                                showLast = false;
                            }
                            for (int l = firstLink; l <= lastLink; l++)
                            {
                                string cssClass = "";
                                if (l == epage)
                                {
                                    cssClass = "active";
                                }
                                stringBuilder.Append(string.Concat(new object[] { "<li class=\"", cssClass, "\"><a href=\"", PagingCreation.CreateCategoryPageLink(UseFriendlyUrls, l, TabId, PortalId, socialParams), "#gallery\">", l, "</a></li>" }));
                            }
                        }
                        // Previous and Next start out on for every page other than 1. Next is
                        // dropped only on the final page, where epage + 1 would point past
                        // pageCount.
                        showPrevious = true;
                        showNext = true;
                        if (currentPage == 1)
                        {
                            showPrevious = false;
                        }
                        else if (currentPage == pageCount)
                        {
                            showNext = false;
                        }
                    }
                    else
                    {
                        // Page 1 of a windowed pager shows links 1 to N with Next and Last. First
                        // and Previous stay off because there is nothing before page 1.
                        showNext = true;
                        showLast = true;
                        for (int m = 1; m <= gravitySettings.NumberOfCategoryPagingLinks; m++)
                        {
                            string cssClass = "";
                            if (m == epage)
                            {
                                cssClass = "active";
                            }
                            stringBuilder.Append(string.Concat(new object[] { "<li class=\"", cssClass, "\"><a href=\"", PagingCreation.CreateCategoryPageLink(UseFriendlyUrls, m, TabId, PortalId, socialParams), "#gallery\">", m, "</a></li>" }));
                        }
                    }
                }
                else
                {
                    // There are fewer pages than configured links, so every page is listed. All
                    // four navigation flags stay false, leaving only the numbers and the wrapper
                    // fragments.
                    for (int n = 1; n <= pageCount; n++)
                    {
                        string cssClass = "";
                        if (n == epage)
                        {
                            cssClass = "active";
                        }
                        stringBuilder.Append(string.Concat(new object[] { "<li class=\"", cssClass, "\"><a href=\"", PagingCreation.CreateCategoryPageLink(UseFriendlyUrls, n, TabId, PortalId, socialParams), "#gallery\">", n, "</a></li>" }));
                    }
                }
                // Previous template: {0} becomes the URL of epage - 1, {1} the shared
                // GalleryPagePreviousNextLink value and {2} the GalleryPagePrevious text. It is
                // inserted at position 0, so it sits ahead of the numbers.
                if (showPrevious && epage > 1)
                {
                    StringBuilder builder = stringBuilder;
                    string galleryPagePaggingIndex = gravitySettings.GalleryPagePaggingIndex;
                    string pageLink = PagingCreation.CreateCategoryPageLink(UseFriendlyUrls, epage - 1, TabId, PortalId, socialParams);
                    galleryPagePaggingIndex = galleryPagePaggingIndex.Replace("{0}", pageLink.ToString());
                    galleryPagePaggingIndex = galleryPagePaggingIndex.Replace("{1}", gravitySettings.GalleryPagePreviousNextLink);
                    galleryPagePaggingIndex = galleryPagePaggingIndex.Replace("{2}", gravitySettings.GalleryPagePrevious);
                    builder.Insert(0, galleryPagePaggingIndex);
                }
                // First is also inserted at position 0 but after Previous, so it ends up ahead of
                // Previous. It always targets page 1 and fills {2} with the same
                // GalleryPagePrevious text as Previous.
                if (showFirst)
                {
                    StringBuilder builder = stringBuilder;
                    string galleryPagePaggingFirst = gravitySettings.GalleryPagePaggingFirst;
                    string pageLink = PagingCreation.CreateCategoryPageLink(UseFriendlyUrls, 1, TabId, PortalId, socialParams);
                    galleryPagePaggingFirst = galleryPagePaggingFirst.Replace("{0}", pageLink.ToString());
                    galleryPagePaggingFirst = galleryPagePaggingFirst.Replace("{1}", gravitySettings.GalleryPagePreviousNextLink);
                    galleryPagePaggingFirst = galleryPagePaggingFirst.Replace("{2}", gravitySettings.GalleryPagePrevious);
                    builder.Insert(0, galleryPagePaggingFirst);
                }
                // Next is appended after the numbers. It targets epage + 1, which the showNext
                // flag keeps within pageCount, and fills {2} with GalleryPageNext.
                if (showNext)
                {
                    StringBuilder builder = stringBuilder;
                    string galleryPagePaggingSecond = gravitySettings.GalleryPagePaggingSecond;
                    string pageLink = PagingCreation.CreateCategoryPageLink(UseFriendlyUrls, epage + 1, TabId, PortalId, socialParams);
                    galleryPagePaggingSecond = galleryPagePaggingSecond.Replace("{0}", pageLink.ToString());
                    galleryPagePaggingSecond = galleryPagePaggingSecond.Replace("{1}", gravitySettings.GalleryPagePreviousNextLink);
                    galleryPagePaggingSecond = galleryPagePaggingSecond.Replace("{2}", gravitySettings.GalleryPageNext);
                    builder.Append(galleryPagePaggingSecond);
                }
                // Last is appended after Next, so the tail reads numbers, Next, Last. It targets
                // pageCount and also uses the GalleryPageNext text.
                if (showLast)
                {
                    StringBuilder builder = stringBuilder;
                    string galleryPagePaggingLast = gravitySettings.GalleryPagePaggingLast;
                    string pageLink = PagingCreation.CreateCategoryPageLink(UseFriendlyUrls, pageCount, TabId, PortalId, socialParams);
                    galleryPagePaggingLast = galleryPagePaggingLast.Replace("{0}", pageLink.ToString());
                    galleryPagePaggingLast = galleryPagePaggingLast.Replace("{1}", gravitySettings.GalleryPagePreviousNextLink);
                    galleryPagePaggingLast = galleryPagePaggingLast.Replace("{2}", gravitySettings.GalleryPageNext);
                    builder.Append(galleryPagePaggingLast);
                }
                // The two inserts at 0 run in this order so GeneralStart ends up first and
                // LinksStart second. The final layout is GeneralStart, LinksStart, First,
                // Previous, numbers, Next, Last, generalEnd, End; swapping these two lines would
                // reverse the opening fragments.
                stringBuilder.Insert(0, gravitySettings.GalleryPagePaggingLinksStart);
                stringBuilder.Insert(0, gravitySettings.GalleryPagePaggingGeneralStart);
                stringBuilder.Append(gravitySettings.GalleryPagePagginggeneralEnd);
                stringBuilder.Append(gravitySettings.GalleryPageEnd);
            }
            // The result is returned as the builder itself and is empty when pageCount is at most
            // 1.
            return stringBuilder;
        }

        /// <summary>
        /// Same windowing, flags and wrapping as CreateCategoryPageing, but over the gallery total
        /// and the gallery per-page and link-count settings. URLs come from CreateGalleryPageLink,
        /// so each carries ModuleId and ecategory. Number items are plain &lt;li&gt; elements with
        /// no active class on the current page.
        /// </summary>
        public static StringBuilder CreateGalleryPageing(int epage, GalleryInfoPaggingResults GalleriesToDisplay, GravityGallerySettings gravitySettings, bool UseFriendlyUrls, int TabId, int PortalId, int ModuleId, int ecategory, string socialParams)
        {
            int currentPage = epage;
            bool showFirst = false;
            bool showLast = false;
            bool showPrevious = false;
            bool showNext = false;
            StringBuilder stringBuilder = new StringBuilder();
            // Ceiling division over the gallery total: 7 galleries at 3 per page leaves 7 % 3 = 1,
            // so 7 / 3 + 1 = 3 pages. A Numberofgalleryitemsperpage of 0 throws
            // DivideByZeroException.
            int pageCount = (GalleriesToDisplay.TotalNumberOfGalleriesToDisplay % gravitySettings.Numberofgalleryitemsperpage == 0 ? GalleriesToDisplay.TotalNumberOfGalleriesToDisplay / gravitySettings.Numberofgalleryitemsperpage : GalleriesToDisplay.TotalNumberOfGalleriesToDisplay / gravitySettings.Numberofgalleryitemsperpage + 1);
            // Zero or one page of galleries leaves the builder empty.
            if (pageCount > 1)
            {
                // Numberofgallerypaginglinks sets the window size here, separately from the
                // category link count.
                if (gravitySettings.Numberofgallerypaginglinks <= pageCount)
                {
                    int middleLink = 0;
                    int evenLinkCount;
                    if (gravitySettings.Numberofgallerypaginglinks % 2 != 0)
                    {
                        evenLinkCount = 0;
                    }
                    else
                    {
                        evenLinkCount = 1;
                    }
                    bool isEvenLinkCount = (evenLinkCount != 0);
                    // 3 links give middleLink 2. With 8 pages and page 5, the centred branch
                    // yields firstLink 5 - 2 + 1 = 4 and lastLink 3 + 4 - 1 = 6.
                    middleLink = gravitySettings.Numberofgallerypaginglinks / 2 + 1;
                    if (currentPage != 1)
                    {
                        if (!isEvenLinkCount)
                        {
                            if (currentPage > middleLink)
                            {
                                showFirst = true;
                                int firstLink = 0;
                                int lastLink = 0;
                                // For 3 links and 8 pages the centred window fits up to page 8 - 2
                                // + 1 = 7; page 8 falls through to the pinned window 6 to 8.
                                if (pageCount - middleLink + 1 >= currentPage)
                                {
                                    firstLink = currentPage - middleLink + 1;
                                    lastLink = gravitySettings.Numberofgallerypaginglinks + firstLink - 1;
                                    showLast = true;
                                }
                                else
                                {
                                    firstLink = pageCount - gravitySettings.Numberofgallerypaginglinks + 1;
                                    lastLink = pageCount;
                                    showLast = false;
                                }
                                for (int i = firstLink; i <= lastLink; i++)
                                {
                                    // Gallery number links carry no class, so the current page is
                                    // not marked in the markup.
                                    stringBuilder.Append(string.Concat(new object[] { "<li><a href=\"", PagingCreation.CreateGalleryPageLink(UseFriendlyUrls, i, TabId, PortalId, ModuleId, ecategory, socialParams), "#gallery\">", i, "</a></li>" }));
                                }
                            }
                            else
                            {
                                // Pages 2 up to middleLink keep the window at 1 to N, with Last on
                                // and First off.
                                showFirst = false;
                                showLast = true;
                                for (int j = 1; j <= gravitySettings.Numberofgallerypaginglinks; j++)
                                {
                                    stringBuilder.Append(string.Concat(new object[] { "<li><a href=\"", PagingCreation.CreateGalleryPageLink(UseFriendlyUrls, j, TabId, PortalId, ModuleId, ecategory, socialParams), "#gallery\">", j, "</a></li>" }));
                                }
                            }
                        }
                        else if (currentPage <= middleLink)
                        {
                            showFirst = false;
                            showLast = true;
                            for (int k = 1; k <= gravitySettings.Numberofgallerypaginglinks; k++)
                            {
                                stringBuilder.Append(string.Concat(new object[] { "<li><a href=\"", PagingCreation.CreateGalleryPageLink(UseFriendlyUrls, k, TabId, PortalId, ModuleId, ecategory, socialParams), "#gallery\">", k, "</a></li>" }));
                            }
                        }
                        else
                        {
                            // Even link count past the middle; the window bounds follow the same
                            // arithmetic as the odd case above.
                            showFirst = true;
                            int firstLink = 0;
                            int lastLink = 0;
                            if (pageCount - middleLink + 1 >= currentPage)
                            {
                                firstLink = currentPage - middleLink + 1;
                                lastLink = gravitySettings.Numberofgallerypaginglinks + firstLink - 1;
                                showLast = true;
                            }
                            else
                            {
                                // The window is pinned to the final Numberofgallerypaginglinks
                                // pages. showLast is off because pageCount is already a numbered
                                // link.
                                firstLink = pageCount - gravitySettings.Numberofgallerypaginglinks + 1;
                                lastLink = pageCount;
                                showLast = false;
                            }
                            for (int l = firstLink; l <= lastLink; l++)
                            {
                                stringBuilder.Append(string.Concat(new object[] { "<li><a href=\"", PagingCreation.CreateGalleryPageLink(UseFriendlyUrls, l, TabId, PortalId, ModuleId, ecategory, socialParams), "#gallery\">", l, "</a></li>" }));
                            }
                        }
                        // Next is suppressed only when the current page equals pageCount.
                        showPrevious = true;
                        showNext = true;
                        if (currentPage == 1)
                        {
                            showPrevious = false;
                        }
                        else if (currentPage == pageCount)
                        {
                            showNext = false;
                        }
                    }
                    else
                    {
                        // First gallery page: links 1 to N, plus Next and Last.
                        showNext = true;
                        showLast = true;
                        for (int m = 1; m <= gravitySettings.Numberofgallerypaginglinks; m++)
                        {
                            stringBuilder.Append(string.Concat(new object[] { "<li><a href=\"", PagingCreation.CreateGalleryPageLink(UseFriendlyUrls, m, TabId, PortalId, ModuleId, ecategory, socialParams), "#gallery\">", m, "</a></li>" }));
                        }
                    }
                }
                else
                {
                    // All gallery pages fit in the configured link count, so each one is listed
                    // and no navigation links are added.
                    for (int n = 1; n <= pageCount; n++)
                    {
                        stringBuilder.Append(string.Concat(new object[] { "<li><a href=\"", PagingCreation.CreateGalleryPageLink(UseFriendlyUrls, n, TabId, PortalId, ModuleId, ecategory, socialParams), "#gallery\">", n, "</a></li>" }));
                    }
                }
                // The Previous, First, Next and Last templates are the same settings the category
                // pager reads, so one set of templates shapes all three pagers.
                if (showPrevious && epage > 1)
                {
                    StringBuilder builder = stringBuilder;
                    string galleryPagePaggingIndex = gravitySettings.GalleryPagePaggingIndex;
                    string pageLink = PagingCreation.CreateGalleryPageLink(UseFriendlyUrls, epage - 1, TabId, PortalId, ModuleId, ecategory, socialParams);
                    galleryPagePaggingIndex = galleryPagePaggingIndex.Replace("{0}", pageLink.ToString());
                    galleryPagePaggingIndex = galleryPagePaggingIndex.Replace("{1}", gravitySettings.GalleryPagePreviousNextLink);
                    galleryPagePaggingIndex = galleryPagePaggingIndex.Replace("{2}", gravitySettings.GalleryPagePrevious);
                    builder.Insert(0, galleryPagePaggingIndex);
                }
                if (showFirst)
                {
                    StringBuilder builder = stringBuilder;
                    string galleryPagePaggingFirst = gravitySettings.GalleryPagePaggingFirst;
                    string pageLink = PagingCreation.CreateGalleryPageLink(UseFriendlyUrls, 1, TabId, PortalId, ModuleId, ecategory, socialParams);
                    galleryPagePaggingFirst = galleryPagePaggingFirst.Replace("{0}", pageLink.ToString());
                    galleryPagePaggingFirst = galleryPagePaggingFirst.Replace("{1}", gravitySettings.GalleryPagePreviousNextLink);
                    galleryPagePaggingFirst = galleryPagePaggingFirst.Replace("{2}", gravitySettings.GalleryPagePrevious);
                    builder.Insert(0, galleryPagePaggingFirst);
                }
                if (showNext)
                {
                    StringBuilder builder = stringBuilder;
                    string galleryPagePaggingSecond = gravitySettings.GalleryPagePaggingSecond;
                    // epage + 1 is used directly; only the showNext flag keeps this from linking
                    // past the last page.
                    string pageLink = PagingCreation.CreateGalleryPageLink(UseFriendlyUrls, epage + 1, TabId, PortalId, ModuleId, ecategory, socialParams);
                    galleryPagePaggingSecond = galleryPagePaggingSecond.Replace("{0}", pageLink.ToString());
                    galleryPagePaggingSecond = galleryPagePaggingSecond.Replace("{1}", gravitySettings.GalleryPagePreviousNextLink);
                    galleryPagePaggingSecond = galleryPagePaggingSecond.Replace("{2}", gravitySettings.GalleryPageNext);
                    builder.Append(galleryPagePaggingSecond);
                }
                if (showLast)
                {
                    StringBuilder builder = stringBuilder;
                    string galleryPagePaggingLast = gravitySettings.GalleryPagePaggingLast;
                    string pageLink = PagingCreation.CreateGalleryPageLink(UseFriendlyUrls, pageCount, TabId, PortalId, ModuleId, ecategory, socialParams);
                    galleryPagePaggingLast = galleryPagePaggingLast.Replace("{0}", pageLink.ToString());
                    galleryPagePaggingLast = galleryPagePaggingLast.Replace("{1}", gravitySettings.GalleryPagePreviousNextLink);
                    galleryPagePaggingLast = galleryPagePaggingLast.Replace("{2}", gravitySettings.GalleryPageNext);
                    builder.Append(galleryPagePaggingLast);
                }
                // The wrapper fragments and their order match the category pager.
                stringBuilder.Insert(0, gravitySettings.GalleryPagePaggingLinksStart);
                stringBuilder.Insert(0, gravitySettings.GalleryPagePaggingGeneralStart);
                stringBuilder.Append(gravitySettings.GalleryPagePagginggeneralEnd);
                stringBuilder.Append(gravitySettings.GalleryPageEnd);
            }
            return stringBuilder;
        }

        /// <summary>
        /// Pages a media list held in memory, taking the total from MediaToDisplay.Count, so a null
        /// list throws NullReferenceException. URLs come from CreateItemListPageLink with egallery.
        /// Otherwise the window and wrapping follow CreateCategoryPageing, without the active
        /// class.
        /// </summary>
        public static StringBuilder CreateListItemPageing(int epage, System.Collections.Generic.List<GalleryMedia> MediaToDisplay, GravityGallerySettings gravitySettings, bool UseFriendlyUrls, int TabId, int PortalId, int ModuleId, int egallery, string socialParams)
        {
            int currentPage = epage;
            bool showFirst = false;
            bool showLast = false;
            bool showPrevious = false;
            bool showNext = false;
            StringBuilder stringBuilder = new StringBuilder();
            // 12 items at 5 per page leaves 12 % 5 = 2, so 12 / 5 + 1 = 3 pages. An empty list
            // yields 0 pages and an empty result, and a per-page setting of 0 throws
            // DivideByZeroException.
            int pageCount = (MediaToDisplay.Count % gravitySettings.NumberOfItemsListItemsPerPage == 0 ? MediaToDisplay.Count / gravitySettings.NumberOfItemsListItemsPerPage : MediaToDisplay.Count / gravitySettings.NumberOfItemsListItemsPerPage + 1);
            if (pageCount > 1)
            {
                // NumberOfItemsListPagingLinks decides whether the item pager windows its links or
                // lists them all.
                if (gravitySettings.NumberOfItemsListPagingLinks <= pageCount)
                {
                    int middleLink = 0;
                    int evenLinkCount;
                    if (gravitySettings.NumberOfItemsListPagingLinks % 2 != 0)
                    {
                        evenLinkCount = 0;
                    }
                    else
                    {
                        evenLinkCount = 1;
                    }
                    bool isEvenLinkCount = (evenLinkCount != 0);
                    // With 7 links, middleLink is 7 / 2 + 1 = 4, so three links sit on each side
                    // of the current page in the centred case.
                    middleLink = gravitySettings.NumberOfItemsListPagingLinks / 2 + 1;
                    if (currentPage != 1)
                    {
                        if (!isEvenLinkCount)
                        {
                            if (currentPage > middleLink)
                            {
                                showFirst = true;
                                int firstLink = 0;
                                int lastLink = 0;
                                // With 7 links and 20 pages the centred window holds up to page 20
                                // - 4 + 1 = 17. Page 10 shows 7 to 13, while page 18 is pinned to
                                // 14 to 20.
                                if (pageCount - middleLink + 1 >= currentPage)
                                {
                                    firstLink = currentPage - middleLink + 1;
                                    lastLink = gravitySettings.NumberOfItemsListPagingLinks + firstLink - 1;
                                    showLast = true;
                                }
                                else
                                {
                                    firstLink = pageCount - gravitySettings.NumberOfItemsListPagingLinks + 1;
                                    lastLink = pageCount;
                                    showLast = false;
                                }
                                // Item number links point at the gallery's item list for page i
                                // and end with #gallery.
                                for (int i = firstLink; i <= lastLink; i++)
                                {
                                    stringBuilder.Append(string.Concat(new object[] { "<li><a href=\"", PagingCreation.CreateItemListPageLink(UseFriendlyUrls, i, TabId, PortalId, ModuleId, egallery, socialParams), "#gallery\">", i, "</a></li>" }));
                                }
                            }
                            else
                            {
                                showFirst = false;
                                showLast = true;
                                for (int j = 1; j <= gravitySettings.NumberOfItemsListPagingLinks; j++)
                                {
                                    stringBuilder.Append(string.Concat(new object[] { "<li><a href=\"", PagingCreation.CreateItemListPageLink(UseFriendlyUrls, j, TabId, PortalId, ModuleId, egallery, socialParams), "#gallery\">", j, "</a></li>" }));
                                }
                            }
                        }
                        else if (currentPage <= middleLink)
                        {
                            showFirst = false;
                            showLast = true;
                            // Even item link count with the current page in the first middleLink
                            // positions: the window stays at 1 to N.
                            for (int k = 1; k <= gravitySettings.NumberOfItemsListPagingLinks; k++)
                            {
                                stringBuilder.Append(string.Concat(new object[] { "<li><a href=\"", PagingCreation.CreateItemListPageLink(UseFriendlyUrls, k, TabId, PortalId, ModuleId, egallery, socialParams), "#gallery\">", k, "</a></li>" }));
                            }
                        }
                        else
                        {
                            showFirst = true;
                            int firstLink = 0;
                            int lastLink = 0;
                            // Even link counts reuse the same centring test as odd ones.
                            if (pageCount - middleLink + 1 >= currentPage)
                            {
                                firstLink = currentPage - middleLink + 1;
                                lastLink = gravitySettings.NumberOfItemsListPagingLinks + firstLink - 1;
                                showLast = true;
                            }
                            else
                            {
                                firstLink = pageCount - gravitySettings.NumberOfItemsListPagingLinks + 1;
                                lastLink = pageCount;
                                showLast = false;
                            }
                            for (int l = firstLink; l <= lastLink; l++)
                            {
                                stringBuilder.Append(string.Concat(new object[] { "<li><a href=\"", PagingCreation.CreateItemListPageLink(UseFriendlyUrls, l, TabId, PortalId, ModuleId, egallery, socialParams), "#gallery\">", l, "</a></li>" }));
                            }
                        }
                        // Previous and Next both start on here; Next is turned off only on the
                        // last page.
                        showPrevious = true;
                        showNext = true;
                        if (currentPage == 1)
                        {
                            showPrevious = false;
                        }
                        else if (currentPage == pageCount)
                        {
                            showNext = false;
                        }
                    }
                    else
                    {
                        // First item page: links 1 to N with Next and Last, and no First or
                        // Previous.
                        showNext = true;
                        showLast = true;
                        for (int m = 1; m <= gravitySettings.NumberOfItemsListPagingLinks; m++)
                        {
                            stringBuilder.Append(string.Concat(new object[] { "<li><a href=\"", PagingCreation.CreateItemListPageLink(UseFriendlyUrls, m, TabId, PortalId, ModuleId, egallery, socialParams), "#gallery\">", m, "</a></li>" }));
                        }
                    }
                }
                else
                {
                    // The item pages fit in the configured link count, so each one is listed
                    // without navigation links.
                    for (int n = 1; n <= pageCount; n++)
                    {
                        stringBuilder.Append(string.Concat(new object[] { "<li><a href=\"", PagingCreation.CreateItemListPageLink(UseFriendlyUrls, n, TabId, PortalId, ModuleId, egallery, socialParams), "#gallery\">", n, "</a></li>" }));
                    }
                }
                // epage > 1 is checked together with the flag before building a link to epage - 1.
                if (showPrevious && epage > 1)
                {
                    StringBuilder builder = stringBuilder;
                    string galleryPagePaggingIndex = gravitySettings.GalleryPagePaggingIndex;
                    string pageLink = PagingCreation.CreateItemListPageLink(UseFriendlyUrls, epage - 1, TabId, PortalId, ModuleId, egallery, socialParams);
                    galleryPagePaggingIndex = galleryPagePaggingIndex.Replace("{0}", pageLink.ToString());
                    galleryPagePaggingIndex = galleryPagePaggingIndex.Replace("{1}", gravitySettings.GalleryPagePreviousNextLink);
                    galleryPagePaggingIndex = galleryPagePaggingIndex.Replace("{2}", gravitySettings.GalleryPagePrevious);
                    builder.Insert(0, galleryPagePaggingIndex);
                }
                if (showFirst)
                {
                    StringBuilder builder = stringBuilder;
                    string galleryPagePaggingFirst = gravitySettings.GalleryPagePaggingFirst;
                    string pageLink = PagingCreation.CreateItemListPageLink(UseFriendlyUrls, 1, TabId, PortalId, ModuleId, egallery, socialParams);
                    galleryPagePaggingFirst = galleryPagePaggingFirst.Replace("{0}", pageLink.ToString());
                    galleryPagePaggingFirst = galleryPagePaggingFirst.Replace("{1}", gravitySettings.GalleryPagePreviousNextLink);
                    galleryPagePaggingFirst = galleryPagePaggingFirst.Replace("{2}", gravitySettings.GalleryPagePrevious);
                    builder.Insert(0, galleryPagePaggingFirst);
                }
                // Next on the item pager targets epage + 1 within the same gallery.
                if (showNext)
                {
                    StringBuilder builder = stringBuilder;
                    string galleryPagePaggingSecond = gravitySettings.GalleryPagePaggingSecond;
                    string pageLink = PagingCreation.CreateItemListPageLink(UseFriendlyUrls, epage + 1, TabId, PortalId, ModuleId, egallery, socialParams);
                    galleryPagePaggingSecond = galleryPagePaggingSecond.Replace("{0}", pageLink.ToString());
                    galleryPagePaggingSecond = galleryPagePaggingSecond.Replace("{1}", gravitySettings.GalleryPagePreviousNextLink);
                    galleryPagePaggingSecond = galleryPagePaggingSecond.Replace("{2}", gravitySettings.GalleryPageNext);
                    builder.Append(galleryPagePaggingSecond);
                }
                // Last targets pageCount of the item list.
                if (showLast)
                {
                    StringBuilder builder = stringBuilder;
                    string galleryPagePaggingLast = gravitySettings.GalleryPagePaggingLast;
                    string pageLink = PagingCreation.CreateItemListPageLink(UseFriendlyUrls, pageCount, TabId, PortalId, ModuleId, egallery, socialParams);
                    galleryPagePaggingLast = galleryPagePaggingLast.Replace("{0}", pageLink.ToString());
                    galleryPagePaggingLast = galleryPagePaggingLast.Replace("{1}", gravitySettings.GalleryPagePreviousNextLink);
                    galleryPagePaggingLast = galleryPagePaggingLast.Replace("{2}", gravitySettings.GalleryPageNext);
                    builder.Append(galleryPagePaggingLast);
                }
                // Same wrapper order as the other pagers: GeneralStart, LinksStart, then the
                // links, then generalEnd and End.
                stringBuilder.Insert(0, gravitySettings.GalleryPagePaggingLinksStart);
                stringBuilder.Insert(0, gravitySettings.GalleryPagePaggingGeneralStart);
                stringBuilder.Append(gravitySettings.GalleryPagePagginggeneralEnd);
                stringBuilder.Append(gravitySettings.GalleryPageEnd);
            }
            // The builder is empty when the media fit on a single page.
            return stringBuilder;
        }

        /// <summary>
        /// Builds the URL for one category page. In friendly mode the path
        /// /tabid/{TabId}/gallerypage/{PageID} plus socialParams is passed to the DotNetNuke
        /// friendly URL provider with the tab looked up by TabId and PortalId. Otherwise
        /// NavigateURL gets gallerypage/{PageID} and socialParams with every ? removed. Page 3 on
        /// tab 55 gives /tabid/55/gallerypage/3 before the provider rewrites it.
        /// </summary>
        public static string CreateCategoryPageLink(bool UseFriendlyUrls, int PageID, int TabId, int PortalId, string socialParams)
        {
            string friendlyPath;
            if (UseFriendlyUrls)
            {
                // socialParams is appended verbatim, ? included; string.Concat treats a null value
                // as empty.
                friendlyPath = string.Concat("/gallerypage/", PageID, socialParams);
                // A new TabController and tab lookup is made on every call, and the pagers call
                // this once per rendered link.
                return FriendlyUrlProvider.Instance().FriendlyUrl((new TabController()).GetTab(TabId, PortalId, false), string.Concat("/tabid/", TabId.ToString(), friendlyPath));
            }
            // Every ? is stripped before socialParams is passed as an extra NavigateURL parameter;
            // a null socialParams throws NullReferenceException on this path.
            string[] parameters = new string[] { string.Concat("gallerypage/", PageID), socialParams.Replace("?", "") };
            return Globals.NavigateURL(TabId, "", parameters);
        }

        /// <summary>
        /// Builds the URL for one page of a category's gallery list, keyed by module and category,
        /// with the same friendly and NavigateURL branches as CreateCategoryPageLink.
        /// </summary>
        public static string CreateGalleryPageLink(bool UseFriendlyUrls, int PageID, int TabId, int PortalId, int ModuleId, int CategoryID, string socialParams)
        {
            string friendlyPath;
            if (UseFriendlyUrls)
            {
                // Category 0 is left out of the friendly path: module 12, category 0, page 2 gives
                // /uid/12/gallerypage/2, while category 4 gives /uid/12/cat/4/gallerypage/2.
                object[] pathParts = new object[] { "/uid/", ModuleId.ToString(), (CategoryID == 0 ? "" : string.Concat("/cat/", CategoryID)), "/gallerypage/", PageID, socialParams };
                friendlyPath = string.Concat(pathParts);
                // The combined path is prefixed with /tabid/{TabId} and rewritten by the friendly
                // URL provider for the looked-up tab.
                return FriendlyUrlProvider.Instance().FriendlyUrl((new TabController()).GetTab(TabId, PortalId, false), string.Concat("/tabid/", TabId.ToString(), friendlyPath));
            }
            // The NavigateURL form always includes cat/{CategoryID}, even when it is 0, and strips
            // every ? from socialParams.
            string[] parameters = new string[] { "uid/" + ModuleId.ToString(), string.Concat("cat/", CategoryID), string.Concat("gallerypage/", PageID), socialParams.Replace("?", "") };
            return Globals.NavigateURL(TabId, "", parameters);
        }

        /// <summary>
        /// Builds the URL for one page of a gallery's item list, keyed by module and gallery, with
        /// the same two branches as the other link builders.
        /// </summary>
        public static string CreateItemListPageLink(bool UseFriendlyUrls, int PageID, int TabId, int PortalId, int ModuleId, int GalleryID, string socialParams)
        {
            string friendlyPath;
            if (UseFriendlyUrls)
            {
                // Unlike the gallery link, GalleryID is always written: module 12, gallery 7, page
                // 2 gives /uid/12/gal/7/gallerypage/2 followed by socialParams.
                friendlyPath = string.Concat(new object[] { "/uid/", ModuleId.ToString(), "/gal/", GalleryID, "/gallerypage/", PageID, socialParams });
                return FriendlyUrlProvider.Instance().FriendlyUrl((new TabController()).GetTab(TabId, PortalId, false), string.Concat("/tabid/", TabId.ToString(), friendlyPath));
            }
            // The NavigateURL parameters mirror the friendly path segments in the same order, with
            // every ? removed from socialParams.
            string[] parameters = new string[] { "uid/" + ModuleId.ToString(), string.Concat("gal/", GalleryID), string.Concat("gallerypage/", PageID), socialParams.Replace("?", "") };
            return Globals.NavigateURL(TabId, "", parameters);
        }
    }
}
