using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Xunit;

namespace LanraVexGallery.Tests
{
    public class ViewHandlersTests
    {
        const string M = "/DesktopModules/LanraVexGallery/";

        // The settings files that the module's settings page (not in the source) would write.
        const string PortfolioSettings = "<TGImageHeight>100</TGImageHeight><TGImageWidth>100</TGImageWidth><TGItemsPerPage>10</TGItemsPerPage>"
            + "<TGCSSFile>a.css</TGCSSFile><SmartCrop>False</SmartCrop><TGSmartResize>False</TGSmartResize><ShowMediaTitle>True</ShowMediaTitle>"
            + "<ShowMediaDescription>True</ShowMediaDescription><VGSkin>s</VGSkin><InfoButton>False</InfoButton><AllowFullscren>False</AllowFullscren>"
            + "<LightboxDescription>False</LightboxDescription><LightboxTitle>False</LightboxTitle><PlayOnLoad>False</PlayOnLoad>"
            + "<AudioPlayOnLoad>False</AudioPlayOnLoad><OpenMediaUrl>False</OpenMediaUrl><NewWindow>False</NewWindow><OverlayGallery>False</OverlayGallery>"
            + "<LightBoxSSAP>False</LightBoxSSAP><LightboxAnimationSpeed>1</LightboxAnimationSpeed><DisplayNestedGalleries>False</DisplayNestedGalleries>"
            + "<NGShowName>False</NGShowName><NGShowdescription>False</NGShowdescription><NGThumbHeight>1</NGThumbHeight><NGThumbWidth>1</NGThumbWidth>"
            + "<NGColumns>1</NGColumns><NGGalleriesToShow>-</NGGalleriesToShow><NGShowAllGalleries>False</NGShowAllGalleries>"
            + "<NGGalResizeProportionally>False</NGGalResizeProportionally><SSTNProportionally>False</SSTNProportionally><SSAutoSlide>False</SSAutoSlide>"
            + "<DisplayControl>True</DisplayControl><LightBoxSlideShowInterval>1</LightBoxSlideShowInterval><NGCategoryID>0</NGCategoryID>"
            + "<MediaSorting>Sortindex</MediaSorting><MediaSortingAscType>ASC</MediaSortingAscType><DisplayType>a</DisplayType><LightboxType>a</LightboxType>"
            + "<LightboxPadding>1</LightboxPadding><LightboxOpacity>80</LightboxOpacity><SSImageHeight>1</SSImageHeight><SSImageWidth>1</SSImageWidth>"
            + "<IntegrateBlog>False</IntegrateBlog><SSAutoSlidePause>1</SSAutoSlidePause><SSAutoSlideRandom>False</SSAutoSlideRandom>"
            + "<SliderTransition>a</SliderTransition><SSAutoStartRandom>False</SSAutoStartRandom><SSCSSFile>a.css</SSCSSFile><PagingVisible>False</PagingVisible>"
            + "<TooltipPosition>a</TooltipPosition><TargetPosition>a</TargetPosition><ShowEffect>a</ShowEffect><ShowEffectDuration>1</ShowEffectDuration>"
            + "<HideEffect>a</HideEffect><HideEffectDuration>1</HideEffectDuration><TooltipBorder>a</TooltipBorder><TooltipRadius>a</TooltipRadius>"
            + "<TooltipTheme>a</TooltipTheme><ShowToolTips>False</ShowToolTips><UseFlowPlayer>False</UseFlowPlayer>";

        [Fact] // H1
        public void ChameleonDataWritesTheScriptOfTheConfiguredGallery()
        {
            var admin = Site.As("admin");
            int gallery = NewGallery(admin, "Chameleon");
            WriteSiteFile("RawGalleries/10/config.config", "<settings><GalleryID>" + gallery + "</GalleryID><DisplayGalleries>False</DisplayGalleries>"
                + "<rndom>False</rndom><msort>Sortindex</msort><msorttype>ASC</msorttype><VideoPlayPlace>gallery</VideoPlayPlace>"
                + "<ShowAllNGaleleries>False</ShowAllNGaleleries></settings>");
            string reply = admin.Get(M + "ChameleonData.ashx?itemid=10&userparams=neutral&hiddenportalid=0&hiddenculture=en-US&hiddentabid=1");
            Assert.Equal("var FG1 = {\"GalleryArray\": {\"CollectionArray\":[]}}", reply.Trim());
        }

        [Fact] // H8
        public void PortfolioListsTheConfiguredGalleryAsXml()
        {
            int gallery;
            XDocument reply = Portfolio("trsPortfolio", out gallery);
            Assert.Equal("trsPortfolio", reply.Root.Name.LocalName);
            Assert.Equal(gallery.ToString(), (string)reply.Root.Element("category").Element("gallery").Attribute("id"));
            Assert.NotNull(reply.Root.Element("gallery"));
        }

        [Fact] // H9
        public void PortfolioFancyListsTheConfiguredGalleryAsXml()
        {
            int gallery;
            XDocument reply = Portfolio("portfolioFancy", out gallery);
            Assert.Equal(gallery.ToString(), (string)reply.Root.Element("category").Element("gallery").Attribute("id"));
        }

        [Fact] // H34
        public void LoadMediaHtmlDataRendersTheModulesItems()
        {
            // No handler writes the module reader's tables (uploads write LanraVexGallery_Items): the rows are made here.
            string name = "Shore " + Guid.NewGuid().ToString("N");
            int gallery = NewGallery(Site.As("admin"), name);
            int[] media = new int[2];
            for (int i = 0; i < 2; i++)
            {
                Site.Scalar("INSERT INTO LanraVexGallery_Media (GalleryID, Title, Description, MediaType, FileName, ThumbUrl, UploaderUserID, Position, DateUploaded) "
                    + "VALUES (@g, @t, '', 'img', '/Portals/0/none.jpg', @u, 2, @i, GETDATE())", "@g", gallery, "@t", name + "-" + i, "@u", "t" + i + ".jpg", "@i", i);
                media[i] = Convert.ToInt32(Site.Scalar("SELECT MAX(PictureID) FROM LanraVexGallery_Media WHERE Title = @t", "@t", name + "-" + i));
            }
            int count = Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM LanraVexGallery_Media m JOIN LanraVexGallery_ModuleGalleries mg ON mg.GalleryID = m.GalleryID WHERE mg.ModuleID = 10"));

            string reply = Site.As("admin").Get(M + "Services/loadmediahtmldata.ashx?ModuleId=10&TabId=1&MediaFolderId=0");
            Assert.StartsWith("<HtmlData MaxPages= 'Pages' LoadedItems='Items'>", reply);
            for (int i = 0; i < 2; i++)
            {
                Assert.Contains("<img src=\\\"/Portals/0/cached/" + media[i] + "/_WX/t" + i + ".jpg\\\" alt=\\\"" + name + "-" + i + "\\\" />", reply);
            }
            Assert.Contains("<Pages>1<", reply);
            Assert.Contains("<Items>" + count + "<", reply);
            Assert.Contains("<noitems>true", Site.As("admin").Get(M + "Services/loadmediahtmldata.ashx?ModuleId=999&TabId=1&MediaFolderId=0"));
        }

        [Fact] // H35, H36: their request keys come from the hidden string table, so each stops at its first key.
        public void SitemapAndTagListStopAtTheirHiddenRequestKeys()
        {
            var admin = Site.As("admin");
            Assert.Equal("", admin.Get(M + "Services/ImageSitemap.ashx?moduleid=10&tabid=1&portalid=0"));
            Assert.Equal("", admin.Get(M + "Tags/Services/GetTagsList.ashx?term=a&userId=2&moduleId=10&tabId=1"));
        }

        [Fact] // H38
        public void PortfolioProFullPageShowsTheRequestedPicture()
        {
            // No handler of the module writes the portfolio media tables: the row is made here.
            Site.Scalar("INSERT INTO PortfolioProModuleMedia (UploaderUserID, FileName, ThumbUrl, MediaType, Description) VALUES (2, '/Portals/0/full.jpg', '/Portals/0/t.jpg', 'I', 'A wide view')");
            int picture = Convert.ToInt32(Site.Scalar("SELECT MAX(PictureID) FROM PortfolioProModuleMedia"));
            Site.Scalar("UPDATE PortfolioProModuleMedia SET Title = 'Harbour' WHERE PictureID = @p", "@p", picture);
            Site.Scalar("INSERT INTO PortfolioProMediaLocalized (Locale, PictureID, Title) VALUES ('', @p, 'Harbour')", "@p", picture);
            string reply = Site.As("admin").Get(M + "Services/PortfolioProLoadFullPageMedia.ashx?PictureID=" + picture + "&mid=10&isajax=1");
            Assert.Contains("<img style='' src=\"/Portals/0/full.jpg\"", reply);
            Assert.Contains("<h3><a href='#'>Harbour</a></h3><p><a href='#'>A wide view</a></p>", reply);
        }

        // Writes the module settings file {workingDir}{modID}.xml for a new gallery (titled through its localization row,
        // which no handler of the module writes) and asks the portfolio handler for it.
        static XDocument Portfolio(string requestType, out int gallery)
        {
            var admin = Site.As("admin");
            gallery = NewGallery(admin, requestType);
            Site.Scalar("INSERT INTO LanraVexGalleryLocalization (GalleryID, LocaleCode, GalleryTitle, GalleryDescription) VALUES (@g, 'en-US', @t, '')", "@g", gallery, "@t", requestType);
            WriteSiteFile("Portals/0/10.xml", "<settings><GalleryID>" + gallery + "</GalleryID>" + PortfolioSettings + "</settings>");
            return XDocument.Parse(admin.Get(M + "portfolioHandler.ashx?reqType=" + requestType + "&modID=10&portalID=0&workingDir=/Portals/0/&imagesRoot=/Portals/0/Gallery"));
        }

        static int NewGallery(System.Net.Http.HttpClient admin, string title)
        {
            string name = title + " " + Guid.NewGuid().ToString("N");
            admin.Get(M + "Services/EditMediaData.ashx?command=CreateCategory&moduleId=10&title=" + Uri.EscapeDataString(name) + "&description=d");
            int category = Convert.ToInt32(Site.Scalar("SELECT MAX(CategoryID) FROM LanraVex_Gallery_Categories WHERE CategoryName = @n", "@n", name));
            admin.Get(M + "Services/EditMediaData.ashx?command=CreateGallery&moduleId=10&categoryId=" + category + "&title=" + Uri.EscapeDataString(name) + "&description=d");
            return Convert.ToInt32(Site.Scalar("SELECT MAX(GalleryID) FROM LanraVexGallery_Gallery WHERE GalleryName = @n", "@n", name));
        }

        // The site folder: LVG_HOST_SITE, else host/site of this repository.
        static void WriteSiteFile(string path, string text, [CallerFilePath] string thisFile = "")
        {
            string site = Environment.GetEnvironmentVariable("LVG_HOST_SITE")
                ?? Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(thisFile)), "host", "site");
            string file = Path.Combine(site, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }
    }
}
