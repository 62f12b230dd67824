using System;
using System.IO;
using System.Net.Http;
using Xunit;

using static LanraVexGallery.Tests.Site;

namespace LanraVexGallery.Tests
{
    /// <summary>The module's view: DNN's page /Default.aspx?tabid=N, which loads each module of the tab through its view control.</summary>
    public class ViewPageTests
    {
        const string M = "/DesktopModules/LanraVexGallery/";

        [Fact] // module 10 (Gravity settings) and module 20 (a tag cloud of module 10) on the Home tab
        public void HomePageShowsTheUploadsTheirTagsAndJQuery()
        {
            var admin = Site.As("admin");
            int category, gallery = NewGallery(admin, "View", out category);
            string title = "Sunset " + Guid.NewGuid().ToString("N"), tag = "t" + Guid.NewGuid().ToString("N");
            Upload(admin, gallery, title: title, tags: tag);
            Upload(admin, gallery, title: title, tags: tag);
            int tagId = Convert.ToInt32(Site.Scalar("SELECT TagId FROM Tag WHERE Name = @n", "@n", tag));

            string page = admin.Get("/Default.aspx?tabid=1");
            Assert.Contains("alt=\"" + title + "\" />", page);
            Assert.Contains("<a class=\"gg_tag \" href=\"/Default.aspx?tabid=1&mid=10&tagid=" + tagId + "\">" + tag + " (2)</a>", page); // one tag on two items
            Assert.DoesNotMatch(@"\[[A-Z_:]+\]", page); // no unreplaced template token
            Assert.Contains("<script id=\"pellelixJQuery\" src=\"/DesktopModules/LanraVexGallery/js/jquery-1.10.1.js\"", page);
        }

        // The PortfolioPro and carousel settings have no writer in the module (their settings pages are not in the source;
        // PortfolioProDataDB.SaveSettings only updates a row): the test writes the row as SaveSettings would, on a module of
        // its own placed on a tab of its own, as DNN's page admin would. A module of its own for each display: nothing
        // clears the cached PortfolioPro settings of a module, so one module can't be switched between them.
        [Fact]
        public void PortfolioProSettingsShowTheGalleryAsAPortfolioGrid()
        {
            var admin = Site.As("admin");
            int category, gallery = NewGallery(admin, "Portfolio", out category);
            string title = "Harbour " + Guid.NewGuid().ToString("N");
            Upload(admin, gallery, title: title);
            Upload(admin, gallery, title: title);
            int tab, module = NewModule("Portfolio", out tab);
            PortfolioProSettings(module, category, gallery);

            string page = admin.Get("/Default.aspx?tabid=" + tab);
            Assert.Contains("<div id=\"eppp-portfolio-data-grid-div-" + module + "\" class=\"eppp-portfolio-overlay-grid-div\">", page);
            Assert.Contains("<div class=\"eppp-portfolio-caption-title\">" + title + "</div>", page);
            Assert.Contains("id=\"eppp-portfolio-load-more-animation-" + module + "\">Load More</span>", page); // one item per page: one more to load
        }

        [Fact]
        public void CarouselSettingsShowTheItemsInTheCarouselTemplate()
        {
            var admin = Site.As("admin");
            int category, gallery = NewGallery(admin, "Carousel", out category);
            string title = "Pier " + Guid.NewGuid().ToString("N");
            Upload(admin, gallery, title: title);
            int tab = CarouselModule("Carousel", gallery, "Carousel.html");

            foreach (var client in new[] { admin, Site.As(null), Site.As("user") }) // ModerationStatus is checked for all but admins
                Assert.Contains("<div class=\"carousel_item_title\">" + title + "</div>", client.Get("/Default.aspx?tabid=" + tab));
        }

        [Fact] // a template with subtitle and description blocks and a [GET_TEXT:key] text
        public void CarouselTemplateWithHideBlocksAndTextsShowsTheItems()
        {
            var admin = Site.As("admin");
            int category, gallery = NewGallery(admin, "CarouselBlocks", out category);
            string title = "Quay " + Guid.NewGuid().ToString("N");
            Upload(admin, gallery, title: title);
            WriteSiteFile(M + "Templates/Themes/Default/CarouselBlocks.html", System.Text.Encoding.UTF8.GetBytes("<div class=\"carousel\"><%GalleryItemsBegine%>"
                + "<div class=\"carousel_item_title\">[ITEM_TITLE]</div><!--[MEDIA_START_HIDE_IF_NO_SUBTITLE]--><div>[ITEM_SUBTITLE]</div><!--[/MEDIA_END_HIDE_IF_NO_SUBTITLE]-->"
                + "<!--[MEDIA_START_HIDE_IF_NO_DESCRIPTION]--><div>[ITEM_DESCRIPTION]</div><!--[/MEDIA_END_HIDE_IF_NO_DESCRIPTION]--><span>[GET_TEXT:NoTitle]</span><%GalleryItemsEnd%></div>"));
            int tab = CarouselModule("CarouselBlocks", gallery, "CarouselBlocks.html");

            string page = admin.Get("/Default.aspx?tabid=" + tab);
            Assert.Contains("<div class=\"carousel_item_title\">" + title + "</div>", page);
            Assert.DoesNotContain("GET_TEXT", page);
        }

        [Fact]
        public void CopyMediaCopiesAnUploadIntoAnotherGallery()
        {
            var admin = Site.As("admin");
            int category, gallery = NewGallery(admin, "From", out category);
            int otherCategory, other = NewGallery(admin, "To", out otherCategory);
            string title = "Lighthouse " + Guid.NewGuid().ToString("N");
            int picture = Upload(admin, gallery, title: title, tags: "pier");
            string there = (string)Site.Scalar("SELECT FileName FROM LanraVexGallery_Items WHERE PictureID = @p", "@p", Upload(admin, other)); // a file of the same name

            Assert.Equal("CopyMedia(" + picture + ", " + other + ", " + otherCategory + ") returned.\n", // no event log entries after it
                Site.As("host").Get("/Host/Jobs.ashx?job=copy&moduleId=10&pictureId=" + picture + "&galleryId=" + other + "&categoryId=" + otherCategory));
            int copy = Convert.ToInt32(Site.Scalar("SELECT MAX(PictureID) FROM LanraVexGallery_Items WHERE GalleryID = @g AND Title = @t", "@g", other, "@t", title));
            string file = (string)Site.Scalar("SELECT FileName FROM LanraVexGallery_Items WHERE PictureID = @p", "@p", copy);
            Assert.StartsWith("/Portals/0/Gallery/" + otherCategory + "/" + other + "/", file);
            Assert.NotEqual(there, file); // the other item's file is kept
            Assert.True(File.Exists(SitePath(file.TrimStart('/'))));
            Assert.Contains("<img src=\"/Portals/0/cached/" + copy + "/_WX/", admin.Get("/Default.aspx?tabid=1"));
            Assert.Contains("<img src=\\\"/Portals/0/cached/" + copy + "/_WX/", admin.Get(M + "Services/loadmediahtmldata.ashx?ModuleId=10&TabId=1&MediaFolderId=0"));
        }

        // A carousel module of its own on a tab of its own, showing the gallery through the item template: CarouselGalleryDataDB.SaveSettings'
        // procedure, with the values its settings page would give, and the gallery as SaveModuleGallery adds it. Returns the tab.
        static int CarouselModule(string name, int gallery, string itemTemplate)
        {
            int tab, module = NewModule(name, out tab);
            Site.Scalar("INSERT INTO LanraVexGallery_CarouselGalleryModuleGallery (ModuleID, GalleryID) VALUES (@m, @g)", "@m", module, "@g", gallery);
            Site.Scalar("EXEC LanraVexGallery_CarouselGallerySettingUpdate @PortalID = 0, @ModuleID = @m, @ThemeName = 'Default', @ThemeFolder = 'Default', "
                + "@ThemeCssFile = '', @ThemeCssStlyeClass = '', @ItemTemplate = @tpl, @ThumbnailHeight = 150, @ThumbnailWidth = 200, @DisplayAllGalleries = 0, "
                + "@ItemsSorting = 0, @ItemsSortingDirection = 0, @LightboxType = 0, @IsPaginationEnabled = 0, @PaginationType = 0, @IsNavigationEnabled = 1, @Autoplay = 0, "
                + "@AutoplayDelay = 3000, @DisplayTitle = 1, @DisplayDescription = 0, @TransitionSpeed = 300, @ResiznigMethod = 0, @UID = 0, @UseCache = 0, @SlidesPerView = 3, "
                + "@SpaceBetweenSlides = 10, @AutoSlidesPerView = 0, @ItemTitleLimit = 0, @ItemDescriptionLimit = 0, @SlidesPerColumn = 1, @DisplaySubtitle = 0, "
                + "@ItemSubtitleLimit = 0, @EnableWebpImages = 0, @WebpImageQuality = 80", "@m", module, "@tpl", itemTemplate);
            return tab;
        }
    }
}
