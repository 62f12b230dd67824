/*
 * Drives the gallery module's view handlers over HTTP and checks their replies against the
 * database. The handlers covered are the ChameleonData script, the portfolio XML handler,
 * loadmediahtmldata, the PortfolioPro full-page loader, and the sitemap and tag services.
 * Galleries builds fresh data through EditMediaData and uploads, returning gallery ids and names.
 * Chameleon and Portfolio write the settings file a handler reads and then request and parse its
 * reply, so each write must come right before the request that depends on it. AssertItemPaths
 * compares a listing with the FileName column of a gallery's items.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

using static LanraVexGallery.Tests.Site;

namespace LanraVexGallery.Tests
{
    public class ViewHandlersTests
    {
        /// <summary>
        /// Prefix of every handler URL under the module's folder.
        /// </summary>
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

        [Fact]
        public void ChameleonDataWritesEachGalleryWithItsItemsAsScript()
        {
            var admin = Site.As("admin");
            string[] names;
            // Two galleries in one new category, with 2 and 3 uploads; names[g] is the category
            // name followed by a space and g.
            int[] galleries = Galleries(admin, "Chameleon", out names, 2, 3);
            // With DisplayGalleries False only the given gallery is written, and Single() fails if
            // the array holds any other count.
            JToken single = Chameleon(admin, "<GalleryID>" + galleries[0] + "</GalleryID><DisplayGalleries>False</DisplayGalleries><msort>Sortindex</msort>")["CollectionArray"].Single();
            Assert.Equal(names[0], (string)single["Title"]);
            AssertItemPaths(galleries[0], single["ImagesCollection"].Select(i => i["URL"]));
            foreach (JToken item in single["ImagesCollection"]) // the social box's link back to the item: the page's query, then its author and id
            {
                // The social box's comment URI carries backURL as one percent-encoded value.
                string uri = (string)item["SocialMediaAditional"]["comments"]["uri"];
                // The 8 skipped characters are "backURL=", and splitting on '&' ends the value
                // there, so the expected link's own ampersands must arrive encoded. For example,
                // an item with id 5 expects the link to end in "authorid=2&mediaid=5".
                Assert.Equal("/Default.aspx?tabid=1&itemid=10&userparams=neutral&hiddenportalid=0&hiddenculture=en-US&hiddentabid=1&chmoduleid=10&authorid=2&mediaid=" + item["id"],
                    Uri.UnescapeDataString(uri.Substring(uri.IndexOf("backURL=") + 8).Split('&')[0]));
            }
            // a query value with a script tag with attributes, or with an event handler, is not carried into the item links
            string flagged = Uri.UnescapeDataString(admin.Get(M + "ChameleonData.ashx?itemid=10&userparams=neutral&hiddenportalid=0&hiddenculture=en-US&hiddentabid=1&a="
                + Uri.EscapeDataString("<script src=x.js>") + "&b=" + Uri.EscapeDataString("<img src=x onerror=alert(1)>")));
            // The whole reply is unescaped so the encoded links can be searched. hiddentabid still
            // appearing shows the ordinary query values survive beside the dropped ones.
            Assert.Contains("hiddentabid=1", flagged);
            Assert.DoesNotContain("x.js", flagged);
            Assert.DoesNotContain("onerror", flagged);
            // on a module that shows the uploader, a friend request that the uploader sent to the visitor is for the visitor to accept
            int shown = ImportedCopyOfModule10("Uploader shown", export => export.Replace("<ShowUploaderInfo>false<", "<ShowUploaderInfo>true<"));
            // The reply must already report the request as Pending before the gallery is shown to
            // the other user.
            Assert.Contains("Pending", admin.Post(M + "Services/SocialMediaBox.ashx?tid=10&loc=en-US", "hh", "#friend", "u", "3", "button", "#add"));
            // Sharing the gallery with Everybody lets the "user" client below see its items.
            admin.Get(M + "Services/EditMediaData.ashx?command=SaveGalleryData&moduleId=10&galleryId=" + galleries[0] + "&title=" + Uri.EscapeDataString(names[0]) + "&description=d&groupBox=Everybody");
            // module: shown makes the helper write the imported copy's config and request that
            // module instead of module 10.
            JToken seen = Chameleon(Site.As("user"), "<GalleryID>" + galleries[0] + "</GalleryID><DisplayGalleries>False</DisplayGalleries><msort>Sortindex</msort>", module: shown)["CollectionArray"].Single();
            Assert.Equal("accept", (string)seen["ImagesCollection"][0]["SocialMediaAditional"]["uploader"]["friend"]);

            foreach (bool all in new[] { false, true }) // the galleries listed, then all of the category's (ShowAllNGaleleries)
            {
                // NGGalleriesToShow is a pipe-delimited id list. When all is true only the first
                // gallery is listed, so the second can only come from the category through
                // ShowAllNGaleleries. Sorting by GalleryID is what the test relies on for
                // nested[g] to be galleries[g].
                JToken nested = Chameleon(admin, "<GalleryID>" + galleries[0] + "</GalleryID><DisplayGalleries>True</DisplayGalleries><msort>GalleryID</msort>"
                    + "<NGGalleriesToShow>|" + galleries[0] + "|" + (all ? "" : galleries[1] + "|") + "</NGGalleriesToShow>", all)["CollectionArray"];
                // Only the two created galleries are compared; any other entries in the array are
                // not checked.
                for (int g = 0; g < 2; g++)
                {
                    Assert.Equal(names[g], (string)nested[g]["Title"]);
                    AssertItemPaths(galleries[g], nested[g]["ImagesCollection"].Select(i => i["URL"]));
                }
            }
        }

        [Fact] // all of the category's galleries, then the listed ones (sldPortfolio)
        public void PortfolioListsTheCategorysGalleriesWithTheirItems()
        {
            // true requests trsPortfolio with the whole category, and false requests sldPortfolio
            // with only the galleries listed in the settings file.
            foreach (bool all in new[] { true, false })
            {
                string[] names;
                int[] galleries;
                XDocument reply = Portfolio(all ? "trsPortfolio" : "sldPortfolio", "<DisplayNestedGalleries>True</DisplayNestedGalleries><NGShowAllGalleries>" + all + "</NGShowAllGalleries>", out galleries, out names);
                for (int g = 0; g < 2; g++)
                {
                    // Each gallery must appear exactly once among the category element's gallery
                    // children, matched by its id attribute.
                    Assert.Equal(names[g], (string)reply.Root.Element("category").Elements("gallery").Single(e => (string)e.Attribute("id") == galleries[g].ToString()).Attribute("title"));
                    // Items are tied to their gallery by their category element, which holds the
                    // gallery id rather than a category id.
                    AssertItemPaths(galleries[g], reply.Root.Element("gallery").Elements("item").Where(e => (string)e.Element("category") == galleries[g].ToString()).Select(e => (string)e.Element("fullImagePath")));
                }
            }
        }

        [Fact]
        public void PortfolioFancyListsTheConfiguredGalleryWithItsItems()
        {
            string[] names;
            int[] galleries;
            XDocument reply = Portfolio("portfolioFancy", "<DisplayNestedGalleries>False</DisplayNestedGalleries><NGShowAllGalleries>False</NGShowAllGalleries>", out galleries, out names);
            // With nested galleries off, the first gallery element must be the configured one, the
            // first gallery of the three created.
            Assert.Equal(names[0], (string)reply.Root.Element("category").Element("gallery").Attribute("title"));
            // Every item in the reply must belong to that gallery, since all of them are compared
            // with its files.
            AssertItemPaths(galleries[0], reply.Root.Element("gallery").Elements("item").Select(e => (string)e.Element("fullImagePath")));

            // ChameleonData for a visitor after the portfolio read the same gallery, sort and locale.
            JToken single = Chameleon(Site.As(null), "<GalleryID>" + galleries[0] + "</GalleryID><DisplayGalleries>False</DisplayGalleries><msort>Sortindex</msort>", locale: "en-US")["CollectionArray"].Single();
            // The visitor, with no login, sees the gallery because Portfolio shared it with
            // Everybody.
            Assert.Equal(names[0], (string)single["Title"]);
            AssertItemPaths(galleries[0], single["ImagesCollection"].Select(i => i["URL"]));
        }

        [Fact]
        public void MissingIdsAreAnsweredWithTheHandlersOwnMessage()
        {
            var admin = Site.As("admin");
            // No ModuleId is given, and the handler answers with a script alert instead of data.
            Assert.Equal("<script>alert('Gallery settings are missing: no module id was given.');</script>", admin.Get(M + "Services/loadmediahtmldata.ashx?TabId=1&MediaFolderId=0"));
            // Each id is checked on its own: here the picture id is missing and the module id is
            // present.
            Assert.Equal("no picture id", admin.Get(M + "Services/PortfolioProLoadFullPageMedia.ashx?mid=10&isajax=1"));
            // Here the module id is missing and the picture id is present.
            Assert.Equal("no module id", admin.Get(M + "Services/PortfolioProLoadFullPageMedia.ashx?PictureID=1&isajax=1"));
        }

        [Fact]
        public void LoadMediaHtmlDataRendersTheModulesItems()
        {
            string[] names;
            // One gallery with two uploads, named photo0.jpg and photo1.jpg by Galleries.
            int gallery = Galleries(Site.As("admin"), "Shore", out names, 2)[0];
            // The test expects the two uploads to hold the ids first and first + 1.
            int first = Convert.ToInt32(Site.Scalar("SELECT MIN(PictureID) FROM LanraVexGallery_Items WHERE GalleryID = @g", "@g", gallery));
            // Items from every gallery linked to module 10 are counted, including those left by
            // earlier tests, since the handler lists them all.
            int count = Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM LanraVexGallery_Items m JOIN LanraVexGallery_ModuleGalleries mg ON mg.GalleryID = m.GalleryID WHERE mg.ModuleID = 10"));

            string reply = Site.As("admin").Get(M + "Services/loadmediahtmldata.ashx?ModuleId=10&TabId=1&MediaFolderId=0");
            // The header names the Pages and Items elements that follow instead of holding the
            // numbers itself.
            Assert.StartsWith("<HtmlData MaxPages= 'Pages' LoadedItems='Items'>", reply);
            for (int i = 0; i < 2; i++)
            {
                // The image markup arrives with escaped quotes. If first is 41, the reply must
                // contain cached/41/_WX/thumb_photo0 and cached/42/_WX/thumb_photo1.
                Assert.Contains("<img src=\\\"/Portals/0/cached/" + (first + i) + "/_WX/thumb_photo" + i, reply);
            }
            // A single page is expected, so all of the module's items fit on one page.
            Assert.Contains("<Pages>1<", reply);
            Assert.Contains("<Items>" + count + "<", reply);
            // A module id with no galleries answers with a noitems flag.
            Assert.Contains("<noitems>true", Site.As("admin").Get(M + "Services/loadmediahtmldata.ashx?ModuleId=999&TabId=1&MediaFolderId=0"));
            // A copy of module 10 with images, videos and audio all switched off.
            int hidden = ImportedCopyOfModule10("No media type shown", export => export.Replace("<ShowImages>true<", "<ShowImages>false<").Replace("<ShowVideos>true<", "<ShowVideos>false<").Replace("<ShowAudio>true<", "<ShowAudio>false<"));
            Assert.Contains("<Items>0</Items>", Site.As("admin").Get(M + "Services/loadmediahtmldata.ashx?ModuleId=" + hidden + "&TabId=1&MediaFolderId=0")); // no item, and no SQL error
        }

        [Fact] // loadmediahtmldata for one gallery, one of whose items has a comment
        public void LoadMediaHtmlDataForOneGalleryListsItsUploadsOnly()
        {
            var admin = Site.As("admin");
            string[] names;
            // Two galleries, with 2 and 1 uploads.
            int[] galleries = Galleries(admin, "Pier", out names, 2, 1);
            // The lowest PictureID of each gallery, its first upload.
            int[] firsts = galleries.Select(g => Convert.ToInt32(Site.Scalar("SELECT MIN(PictureID) FROM LanraVexGallery_Items WHERE GalleryID = @g", "@g", g))).ToArray();
            // Adds the comment "Hi" to the first gallery's first item through the social box.
            admin.Post(M + "Services/SocialMediaBox.ashx?tid=10&loc=en-US", "hh", "#ac", "p", firsts[0].ToString(), "nc", "Hi");
            string reply = admin.Get(M + "Services/loadmediahtmldata.ashx?ModuleId=10&TabId=1&MediaFolderId=0&galleryid=" + galleries[0]);
            // The count equals the first gallery's two uploads, so the comment does not add an
            // item.
            Assert.Contains("<Items>2<", reply);
            Assert.Contains("/cached/" + firsts[0] + "/_WX/thumb_photo0", reply);
            // The second gallery's upload must not leak into the filtered listing.
            Assert.DoesNotContain("/cached/" + firsts[1] + "/_WX/", reply);
        }

        [Fact] // ImageSitemap and GetTagsList: their request keys come from the hidden string table, so each stops at its first key.
        public void SitemapAndTagListStopAtTheirHiddenRequestKeys()
        {
            var admin = Site.As("admin");
            // Both handlers answer with an empty body.
            Assert.Equal("", admin.Get(M + "Services/ImageSitemap.ashx?moduleid=10&tabid=1&portalid=0"));
            Assert.Equal("", admin.Get(M + "Tags/Services/GetTagsList.ashx?term=a&userId=2&moduleId=10&tabId=1"));
        }

        [Fact]
        public void PortfolioProFullPageShowsTheRequestedPicture()
        {
            var admin = Site.As("admin");
            string[] names;
            // A single upload, so the query below finds exactly one PictureID.
            int gallery = Galleries(admin, "Harbour", out names, 1)[0];
            int picture = Convert.ToInt32(Site.Scalar("SELECT PictureID FROM LanraVexGallery_Items WHERE GalleryID = @g", "@g", gallery));
            // The title and description set here are what the full-page markup must show.
            admin.Get(M + "Services/EditMediaData.ashx?command=SaveMediaData&moduleId=10&mediaId=" + picture + "&title=Harbour&description=A%20wide%20view");
            string reply = admin.Get(M + "Services/PortfolioProLoadFullPageMedia.ashx?PictureID=" + picture + "&mid=10&isajax=1");
            Assert.Contains("<img style='' src=\"/Portals/0/Gallery/", reply);
            // The full-size file path ends in the gallery id and the uploaded file name.
            Assert.Contains("/" + gallery + "/photo0.jpg\"", reply);
            Assert.Contains("<h3><a href='#'>Harbour</a></h3><p><a href='#'>A wide view</a></p>", reply);
        }

        static XDocument Portfolio(string requestType, string nested, out int[] galleries, out string[] names)
        {
            // Creates two galleries with 2 and 3 uploads, and the category is named after
            // requestType.
            var admin = Site.As("admin");
            galleries = Galleries(admin, requestType, out names, 2, 3);
            // The first gallery shared with everybody (SaveGalleryData), so a visitor sees it too.
            admin.Get(M + "Services/EditMediaData.ashx?command=SaveGalleryData&moduleId=10&galleryId=" + galleries[0] + "&title=" + Uri.EscapeDataString(names[0]) + "&description=d&groupBox=Everybody");
            // The default DisplayNestedGalleries and NGShowAllGalleries elements are removed so
            // that nested supplies each exactly once. NGGalleriesToShow becomes a
            // semicolon-terminated list of both galleries, for example ids 7 and 8 give "7;8;".
            WriteSiteFile("Portals/0/10.xml", Encoding.UTF8.GetBytes("<settings><GalleryID>" + galleries[0] + "</GalleryID>" + PortfolioSettings.Replace("<DisplayNestedGalleries>False</DisplayNestedGalleries>", "")
                .Replace("<NGShowAllGalleries>False</NGShowAllGalleries>", "").Replace("<NGGalleriesToShow>-<", "<NGGalleriesToShow>" + galleries[0] + ";" + galleries[1] + ";<") + nested + "</settings>"));
            // reqType selects the portfolio view. The module, portal, working folder and image
            // root are fixed to the site's module 10 and portal 0.
            return XDocument.Parse(admin.Get(M + "portfolioHandler.ashx?reqType=" + requestType + "&modID=10&portalID=0&workingDir=/Portals/0/&imagesRoot=/Portals/0/Gallery"));
        }

        // Writes the ChameleonData settings file of a module (10 unless given) and parses the GalleryArray of the script it answers.
        static JToken Chameleon(HttpClient client, string settings, bool all = false, string locale = "neutral", int module = 10)
        {
            // Besides the caller's settings, random order is off, sorting is ascending, video
            // plays in the gallery, and all becomes "True" or "False".
            WriteSiteFile("RawGalleries/" + module + "/config.config", Encoding.UTF8.GetBytes("<settings>" + settings + "<rndom>False</rndom><msorttype>ASC</msorttype><VideoPlayPlace>gallery</VideoPlayPlace>"
                + "<ShowAllNGaleleries>" + all + "</ShowAllNGaleleries></settings>"));
            // locale is sent as userparams, while the culture itself stays en-US.
            string reply = client.Get(M + "ChameleonData.ashx?itemid=" + module + "&userparams=" + locale + "&hiddenportalid=0&hiddenculture=en-US&hiddentabid=1");
            // The reply is a script assignment, so its prefix is cut off before the object is
            // parsed.
            Assert.StartsWith("var FG1 = {", reply);
            return JObject.Parse(reply.Substring("var FG1 = ".Length))["GalleryArray"]; // JSON.NET reads script object literals
        }

        // The paths of a gallery's uploaded files are those the view lists, one each.
        static void AssertItemPaths(int gallery, System.Collections.Generic.IEnumerable<JToken> values)
        {
            // String tokens convert to their plain value without JSON quotes, so they compare
            // directly with FileName values.
            AssertItemPaths(gallery, values.Select(v => v.ToString()));
        }

        static void AssertItemPaths(int gallery, System.Collections.Generic.IEnumerable<string> listed)
        {
            // One FileName per item row, read by offset in PictureID order.
            var files = new System.Collections.Generic.List<string>();
            int count = Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM LanraVexGallery_Items WHERE GalleryID = @g", "@g", gallery));
            for (int i = 0; i < count; i++)
            {
                files.Add((string)Site.Scalar("SELECT FileName FROM LanraVexGallery_Items WHERE GalleryID = @g ORDER BY PictureID OFFSET @i ROWS FETCH NEXT 1 ROWS ONLY", "@g", gallery, "@i", i));
            }
            // Requiring files means an empty gallery can't pass by matching an empty listing.
            Assert.NotEmpty(files);
            // Both sides are sorted, so the listing's order doesn't matter, but every path must
            // appear exactly as often as it is stored.
            Assert.Equal(files.OrderBy(f => f), listed.OrderBy(f => f));
        }

        // Galleries of one new category of module 10, made by CreateCategory and CreateGallery, with as many images uploaded
        // through htmluploader as counts says.
        static int[] Galleries(HttpClient admin, string title, out string[] names, params int[] counts)
        {
            // The GUID suffix keeps category and gallery names unique across tests and runs, so
            // the MAX lookups by name find this call's rows.
            string category = title + " " + Guid.NewGuid().ToString("N");
            admin.Get(M + "Services/EditMediaData.ashx?command=CreateCategory&moduleId=10&title=" + Uri.EscapeDataString(category) + "&description=d");
            object categoryId = Site.Scalar("SELECT MAX(CategoryID) FROM LanraVex_Gallery_Categories WHERE CategoryName = @n", "@n", category);
            // For example, counts 2 and 3 give the names "<category> 0" and "<category> 1".
            names = counts.Select((c, g) => category + " " + g).ToArray();
            int[] galleries = new int[counts.Length];
            for (int g = 0; g < counts.Length; g++)
            {
                admin.Get(M + "Services/EditMediaData.ashx?command=CreateGallery&moduleId=10&categoryId=" + categoryId + "&title=" + Uri.EscapeDataString(names[g]) + "&description=d");
                // The gallery id is read back by its unique name because the create command's
                // reply is not used.
                galleries[g] = Convert.ToInt32(Site.Scalar("SELECT MAX(GalleryID) FROM LanraVexGallery_Gallery WHERE GalleryName = @n", "@n", names[g]));
                // The uploads are named photo0.jpg, photo1.jpg and so on, which the thumbnail and
                // path assertions rely on.
                for (int i = 0; i < counts[g]; i++) Upload(admin, galleries[g], "photo" + i + ".jpg");
            }
            return galleries;
        }
    }
}
