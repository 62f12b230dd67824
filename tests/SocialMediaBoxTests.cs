using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace LanraVexGallery.Tests
{
    public class SocialMediaBoxTests
    {
        const string Box = "/DesktopModules/LanraVexGallery/Services/SocialMediaBox.ashx?tid=10&loc=en-US";
        const string Module = "/DesktopModules/LanraVexGallery/";
        // An 8x8 red PNG.
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEklEQVR4nGP4z8CAFWEXHbQSACj/P8Fu7N9hAAAAAElFTkSuQmCC";

        [Fact]
        public void AddComment()
        {
            var admin = Site.As("admin");
            int media = NewMedia(admin);
            string answer = admin.Post(Box, "hh", "#ac", "p", media.ToString(), "nc", "First look", "hn", "#media");
            Assert.Contains("\"Error\":\"\"", answer);
            Assert.Contains("\"Comment\":\"<p>First look</p>\"", answer);
            Assert.Contains("gg_comment_author\\\">Administrator Account", answer);
            int id = CommentId(answer);
            Assert.Equal("First look", Site.Scalar("SELECT RawComment FROM MediaComments WHERE CommentID = @c AND PictureID = @p AND UserID = 2", "@c", id, "@p", media));
        }

        [Fact]
        public void ListComments()
        {
            var admin = Site.As("admin");
            int media = NewMedia(admin);
            int id = NewComment(admin, media, "Nice colours");
            string answer = admin.Post(Box, "hh", "#media", "p", media.ToString());
            Assert.StartsWith("[{\"id\":2,\"Text\":\"Administrator Account\"", answer);
            Assert.Contains("}],\"Field\":[{\"Id\":" + id + ",\"UserId\":\"2\",", answer);
            Assert.Contains("\"CommentText\":\"Nice colours\"", answer);
        }

        [Fact]
        public void EditComment()
        {
            var admin = Site.As("admin");
            int id = NewComment(admin, NewMedia(admin), "Draft");
            Assert.Contains("\"Text\":\"<p>Final</p>\"", admin.Post(Box, "hh", "#gc", "cId", id.ToString(), "nc", "Final"));
            Assert.Equal("Final", Site.Scalar("SELECT RawComment FROM MediaComments WHERE CommentID = @c", "@c", id));
        }

        [Fact]
        public void DeleteComment()
        {
            var admin = Site.As("admin");
            int id = NewComment(admin, NewMedia(admin), "Soon gone");
            Assert.Equal("{\"Error\":\"\"}", admin.Post(Box, "hh", "#dc", "cId", id.ToString()));
            Assert.Null(Site.Scalar("SELECT CommentID FROM MediaComments WHERE CommentID = @c", "@c", id));
        }

        [Fact]
        public void RateMedia()
        {
            var admin = Site.As("admin");
            int media = NewMedia(admin);
            Assert.Equal("{\"Error\":\"\",\"newRating\":4.0}", admin.Post(Box, "hh", "#upr", "p", media.ToString(), "ur", "4"));
            Assert.Equal(4, Convert.ToInt32(Site.Scalar("SELECT RatingValue FROM LanraVexGalleryRating WHERE PictureID = @p AND UserID = 2", "@p", media)));
        }

        [Fact]
        public void VoteOnComment()
        {
            var admin = Site.As("admin");
            int id = NewComment(admin, NewMedia(admin), "Vote for me");
            Assert.Equal("{\"Error\":\"\"}", admin.Post(Box, "hh", "#vote", "cId", id.ToString(), "v", "#vp"));
            Assert.Equal(1, Convert.ToInt32(Site.Scalar("SELECT GoodVotes FROM MediaComments WHERE CommentID = @c", "@c", id)));
        }

        [Fact]
        public void LikeMedia()
        {
            var admin = Site.As("admin");
            int media = NewMedia(admin);
            Assert.Contains("\"Error\":\"\",\"MediaId\":" + media + ",", admin.Post(Box, "hh", "#mlike", "m", media.ToString(), "val", "1"));
            Assert.True(Convert.ToBoolean(Site.Scalar("SELECT IsLike FROM LanraVexGalleryVotes WHERE PictureID = @p AND UserID = 2", "@p", media)));
        }

        [Fact]
        public void FriendRequest()
        {
            Assert.Equal("{\"Error\":\"\",\"Message\":\"Pending\"}", Site.As("admin").Post(Box, "hh", "#friend", "u", "3", "button", "#add"));
            Assert.Equal(1, Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM UserRelationships AS U INNER JOIN Relationships AS R ON R.RelationshipID = U.RelationshipID WHERE R.RelationshipTypeID = 1 AND U.UserID = 2 AND U.RelatedUserID = 3")));
        }

        [Fact]
        public void Follow()
        {
            Assert.Equal("{\"Error\":\"\"}", Site.As("user").Post(Box, "hh", "#fol", "u", "1", "button", "#follow"));
            Assert.Equal(1, Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM UserRelationships AS U INNER JOIN Relationships AS R ON R.RelationshipID = U.RelationshipID WHERE R.RelationshipTypeID = 2 AND U.UserID = 3 AND U.RelatedUserID = 1")));
        }

        [Fact]
        public void JournalLikeAndEntriesOfABox()
        {
            // Liking goes through journal methods named by hidden strings; what runs is the lookup and the answer.
            var admin = Site.As("admin");
            int journal = Convert.ToInt32(Site.Scalar("INSERT INTO Journal (JournalTypeId, UserId, PortalId, ProfileId, Title) VALUES (1, 2, 0, 2, 'Hi'); SELECT CAST(SCOPE_IDENTITY() AS INT)"));
            Assert.Equal("{\"Error\":\"\",\"RetStr\":\"Nobody liked this yet.\"}", admin.Post(Box, "hh", "#jlike", "j", journal.ToString(), "like", "false"));
            Assert.Equal("{\"Error\":\"No journal entries were found.\"}", admin.Post(Box, "hh", "#FV", "t", journal.ToString(), "m", "10", "h", "#global"));
        }

        [Fact]
        public void PermissionsAndBadInput()
        {
            var user = Site.As("user");
            int media = NewMedia(Site.As("admin"));
            int id = NewComment(user, media, "From a registered user");
            Assert.Equal("[]", user.Post(Box, "hh", "#dc", "cId", id.ToString()));
            Assert.Equal("[]", user.Post(Box, "hh", "#gc", "cId", id.ToString(), "nc", "Changed"));
            Assert.Equal("From a registered user", Site.Scalar("SELECT RawComment FROM MediaComments WHERE CommentID = @c", "@c", id));

            var anonymous = Site.As(null);
            Assert.Equal("{\"Error\":\"AccessDenied\"}", anonymous.Post(Box, "hh", "#friend", "u", "2", "button", "#add"));
            Assert.Equal("{\"Error\":\"Please write a comment.\"}", user.Post(Box, "hh", "#ac", "p", media.ToString(), "nc", " "));
            Assert.Equal("{\"Error\":\"The rating must be from 1 to 5.\"}", user.Post(Box, "hh", "#upr", "p", media.ToString(), "ur", "9"));
            Assert.Equal("{\"Error\":\"Unknown command.\"}", user.Post(Box, "hh", "#nope"));
            Assert.Equal("{\"Error\":\"The module ID is missing.\"}", user.Get(Module + "Services/SocialMediaBox.ashx?hh=%23media"));
        }

        [Fact] // #ac with the reCAPTCHA on for anonymous visitors
        public void AnonymousCommentIsAcceptedWithACaptchaResponseOnly()
        {
            var anonymous = Site.As(null);
            int media = NewMedia(Site.As("admin"));
            Assert.Equal("{\"Error\":\"Please confirm that you are not a robot.\"}", anonymous.Post(Box, "hh", "#ac", "p", media.ToString(), "nc", "Hi"));
            string answer = anonymous.Post(Box, "hh", "#ac", "p", media.ToString(), "nc", "Hello", "hn", "#media", "us", "captcha-response", "txtTitle", "Visitor");
            Assert.Contains("\"Error\":\"\"", answer);
            Assert.Equal("Visitor", Site.Scalar("SELECT AuthorName FROM MediaComments WHERE CommentID = @c AND PictureID = @p AND UserID IS NULL", "@c", CommentId(answer), "@p", media));
        }

        [Fact] // H33
        public void SocialMediaStreamShowsTheFacebookPagesAlbumsAndTheFlickrUsersPhotosPageByPage()
        {
            var anonymous = Site.As(null);
            string path = Module + "Services/LoadSocialMediaStreamData.ashx?tabid=1&moduleid=";
            // module 11: the albums of a Facebook page, two to a page, then the photos of its first album
            string albums = anonymous.Get(path + "11&StreamingButtonWidth=1");
            Assert.Contains("/facebook/1020304050/Harbour/boats.jpg", albums);
            Assert.Contains("/facebook/1020304050/Market/fruit.jpg", albums);
            Assert.Contains("/facebook/1020304050/videos/regatta.jpg", anonymous.Get(path + "11&StreamingButtonWidth=2"));
            string album = Regex.Match(albums, "album-id/(\\w+)").Groups[1].Value;
            string photos = anonymous.Get(path + "11&StreamingButtonWidth=1&mediatype=gallery&mediaalbumid=11&mediaid=" + album);
            Assert.Contains("/facebook/1020304050/Harbour/lighthouse.jpg", photos);
            Assert.DoesNotContain("fruit.jpg", photos);
            // module 12: the photos of a Flickr user, two to a page
            string flickr = anonymous.Get(path + "12&StreamingButtonWidth=1");
            Assert.Contains("/flickr/harbourphotos/Boats/dinghy.jpg", flickr);
            Assert.Contains("/flickr/harbourphotos/Boats/ferry.jpg", flickr);
            Assert.Contains("/flickr/harbourphotos/Sunsets/pier.jpg", anonymous.Get(path + "12&StreamingButtonWidth=2"));

            Assert.Equal("{\"status\":\"0\",\"message\":\"No social media stream settings were found for this module.\"}", anonymous.Get(path + "10&StreamingButtonWidth=1"));
            Assert.Equal("The module id is missing from the request.", anonymous.Get(path + "x&StreamingButtonWidth=1"));
        }

        static int NewComment(HttpClient client, int media, string text)
        {
            return CommentId(client.Post(Box, "hh", "#ac", "p", media.ToString(), "nc", text, "hn", "#media"));
        }

        static int CommentId(string answer)
        {
            Match m = Regex.Match(answer, "\"CommentID\":(\\d+)");
            Assert.True(m.Success, answer);
            return int.Parse(m.Groups[1].Value);
        }

        /// <summary>A new category and gallery with one uploaded image; returns the image's PictureID.</summary>
        static int NewMedia(HttpClient admin)
        {
            string name = "smb" + Guid.NewGuid().ToString("N");
            string edit = Module + "Services/EditMediaData.ashx?moduleId=10&description=d&title=" + name;
            Assert.Contains("\"success\":true", admin.Get(edit + "&command=CreateCategory"));
            object category = Site.Scalar("SELECT CategoryID FROM LanraVex_Gallery_Categories WHERE CategoryName = @n", "@n", name);
            Assert.Contains("\"success\":true", admin.Get(edit + "&command=CreateGallery&categoryId=" + category));
            object gallery = Site.Scalar("SELECT GalleryID FROM LanraVexGallery_Gallery WHERE GalleryName = @n", "@n", name);
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(Convert.FromBase64String(Png)), "file", "red.png");
            Assert.Contains("uploaded", admin.Post(Module + "htmluploader.ashx?catID=Album&albID=10&CurrentUserId=2&tabid=1&albumID=" + gallery, form));
            return Convert.ToInt32(Site.Scalar("SELECT PictureID FROM LanraVexGallery_Items WHERE GalleryID = @g", "@g", gallery));
        }
    }
}
