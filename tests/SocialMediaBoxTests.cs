/*
 * Exercises the social box handler over HTTP as the seeded users. Each test builds fresh media
 * with NewMedia, which makes a new gallery and uploads one PNG. It then posts a hash-named command
 * in the "hh" form field to SocialMediaBox.ashx and checks both the reply text and the rows left
 * behind, read through Site.Scalar. The helpers at the end parse comment ids from replies and cut
 * an item's count block out of loadmediahtmldata. Tests share the seeded users and module 10 but
 * not media, and the assembly setting in Site runs them one at a time.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

using static LanraVexGallery.Tests.Site;

namespace LanraVexGallery.Tests
{
    public class SocialMediaBoxTests
    {
        /// <summary>
        /// Every command goes to this path as a form POST. When PermissionsAndBadInput leaves out
        /// tid and loc, it gets the missing-module-ID error.
        /// </summary>
        const string Box = "/DesktopModules/LanraVexGallery/Services/SocialMediaBox.ashx?tid=10&loc=en-US";
        /// <summary>
        /// Same prefix as Site's private M, which this class cannot see.
        /// </summary>
        const string Module = "/DesktopModules/LanraVexGallery/";
        // An 8x8 red PNG.
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEklEQVR4nGP4z8CAFWEXHbQSACj/P8Fu7N9hAAAAAElFTkSuQmCC";

        [Fact]
        public void AddComment()
        {
            var admin = Site.As("admin");
            int media = NewMedia(admin);
            // The comment text travels in "nc" and the media id in "p". The reply is JSON that
            // carries the rendered comment.
            string answer = admin.Post(Box, "hh", "#ac", "p", media.ToString(), "nc", "First look", "hn", "#media");
            Assert.Contains("\"Error\":\"\"", answer);
            Assert.Contains("\"Comment\":\"<p>First look</p>\"", answer);
            // A newline inside the text becomes <br/>, and both lines stay within one <p>.
            Assert.Contains("\"Comment\":\"<p>Two<br/>lines</p>\"", admin.Post(Box, "hh", "#ac", "p", media.ToString(), "nc", "Two\nlines", "hn", "#media"));
            // The \\\" in the literal matches a backslash-escaped quote, because the author markup
            // sits inside a JSON string value.
            Assert.Contains("gg_comment_author\\\">Administrator Account", answer);
            int id = CommentId(answer);
            // RawComment keeps the text as typed, without the <p> wrapper. The row belongs to user
            // 2, the admin id that Site.Album also uses.
            Assert.Equal("First look", Site.Scalar("SELECT RawComment FROM MediaComments WHERE CommentID = @c AND PictureID = @p AND UserID = 2", "@c", id, "@p", media));
        }

        [Fact]
        public void CommentsAreListedAndCountedAsTheyAreAfterAnEditAndADelete()
        {
            var admin = Site.As("admin");
            int media = NewMedia(admin);
            int kept = NewComment(admin, media, "Draft"), gone = NewComment(admin, media, "Soon gone");
            // Listing with #media shows the stored raw text, before any edit.
            Assert.Contains("\"CommentText\":\"Soon gone\"", admin.Post(Box, "hh", "#media", "p", media.ToString()));
            // An edit (#gc) answers with the new text rendered, with its newline turned into
            // <br/>.
            Assert.Contains("\"Text\":\"<p>Soon<br/>gone</p>\"", admin.Post(Box, "hh", "#gc", "cId", gone.ToString(), "nc", "Soon\ngone"));
            Assert.Contains("\"Text\":\"<p>Final</p>\"", admin.Post(Box, "hh", "#gc", "cId", kept.ToString(), "nc", "Final"));
            // Deleting answers only an empty error. Removing "gone" must leave "kept" untouched.
            Assert.Equal("{\"Error\":\"\"}", admin.Post(Box, "hh", "#dc", "cId", gone.ToString()));
            string answer = admin.Post(Box, "hh", "#media", "p", media.ToString());
            // The list reply starts with an array of the users who wrote comments, followed by the
            // "Field" array of comments.
            Assert.StartsWith("[{\"id\":2,\"Text\":\"Administrator Account\"", answer);
            Assert.Contains("}],\"Field\":[{\"Id\":" + kept + ",\"UserId\":\"2\",", answer);
            // Only the edited "kept" comment remains, showing its new raw text.
            Assert.EndsWith("\"CommentText\":\"Final\"}]}", answer);
            Assert.DoesNotContain("Soon gone", answer);
            // The count shown on the item page reflects the delete: 2 comments made, 1 left.
            Assert.Contains("<span class=\\\"NumberOfComments\\\">1</span>", Counts(admin, media));
        }

        [Fact]
        public void TwoRatingsShowTheirAverage()
        {
            var admin = Site.As("admin");
            int media = NewMedia(admin);
            // The first rating gives an average of 4.0, printed with one decimal place.
            Assert.Equal("{\"Error\":\"\",\"newRating\":4.0}", admin.Post(Box, "hh", "#upr", "p", media.ToString(), "ur", "4"));
            // A second user rating 1 gives (4 + 1) / 2 = 2.5.
            Assert.Equal("{\"Error\":\"\",\"newRating\":2.5}", Site.As("user").Post(Box, "hh", "#upr", "p", media.ToString(), "ur", "1"));
            Assert.Contains("<span class=\\\"RatingValue\\\">2.5</span>", Counts(admin, media));
        }

        [Fact]
        public void VoteOnComment()
        {
            var admin = Site.As("admin");
            int id = NewComment(admin, NewMedia(admin), "Vote for me");
            // The v value #vp counts as a good vote, which takes GoodVotes from 0 to 1.
            Assert.Equal("{\"Error\":\"\"}", admin.Post(Box, "hh", "#vote", "cId", id.ToString(), "v", "#vp"));
            Assert.Equal(1, Convert.ToInt32(Site.Scalar("SELECT GoodVotes FROM MediaComments WHERE CommentID = @c", "@c", id)));
        }

        [Fact]
        public void LikesOfTwoUsersAreCounted()
        {
            var admin = Site.As("admin");
            int media = NewMedia(admin);
            // Each reply carries the running like total and the caller's own vote.
            Assert.Equal("{\"Error\":\"\",\"MediaId\":" + media + ",\"MediaLikes\":1,\"UserVote\":1}", admin.Post(Box, "hh", "#mlike", "m", media.ToString(), "val", "1"));
            Assert.Equal("{\"Error\":\"\",\"MediaId\":" + media + ",\"MediaLikes\":2,\"UserVote\":1}", Site.As("user").Post(Box, "hh", "#mlike", "m", media.ToString(), "val", "1"));
            // After the host's -1, the total stays at 2.
            Assert.Equal("{\"Error\":\"\",\"MediaId\":" + media + ",\"MediaLikes\":2,\"UserVote\":-1}", Site.As("host").Post(Box, "hh", "#mlike", "m", media.ToString(), "val", "-1")); // a dislike is not a like
            Assert.Contains("<span class=\\\"NumberOfLikes\\\">2</span>", Counts(admin, media));
        }

        [Fact]
        public void FriendRequest()
        {
            // From the admin (user 2) to user 3. The request stays pending, so the check only asks
            // for a type-1 relationship row.
            Assert.Equal("{\"Error\":\"\",\"Message\":\"Pending\"}", Site.As("admin").Post(Box, "hh", "#friend", "u", "3", "button", "#add"));
            Assert.Equal(1, Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM UserRelationships AS U INNER JOIN Relationships AS R ON R.RelationshipID = U.RelationshipID WHERE R.RelationshipTypeID = 1 AND U.UserID = 2 AND U.RelatedUserID = 3")));
        }

        [Fact]
        public void Follow()
        {
            // The signed-in "user" is id 3 in the row checked here, and the user being followed is
            // id 1.
            Assert.Equal("{\"Error\":\"\"}", Site.As("user").Post(Box, "hh", "#fol", "u", "1", "button", "#follow"));
            Assert.Equal(1, Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM UserRelationships AS U INNER JOIN Relationships AS R ON R.RelationshipID = U.RelationshipID WHERE R.RelationshipTypeID = 2 AND U.UserID = 3 AND U.RelatedUserID = 1")));
        }

        [Fact]
        public void EntriesOfABoxAreTheJournalPostsNewestFirst()
        {
            // Liking goes through journal methods named by hidden strings; what runs is the lookup and the answer.
            var admin = Site.As("admin");
            // A unique image link lets the lookup below find exactly this journal row.
            string link = "/Portals/0/journal-" + Guid.NewGuid().ToString("N") + ".jpg";
            string item = "{\"PortalId\":0,\"ModuleId\":10,\"TabId\":1,\"UserId\":2,\"JournalImageLink\":\"" + link + "\",\"GalleryID\":1,\"IsGravity\":true}";
            Assert.Equal("sucsecc", admin.Post(Module + "Services/PostJournalInfo.ashx?userId=2&ModuleId=10", new StringContent("[" + item + "]", Encoding.UTF8, "application/json")));
            int posted = Convert.ToInt32(Site.Scalar("SELECT JournalId FROM Journal WHERE ImageURL = @l", "@l", link));
            // The postToJournal query makes the upload write its own journal entry.
            int media = NewMedia(admin, "&postToJournal=vid");
            // Taken as the upload's entry. This holds because no other test writes journal rows
            // meanwhile.
            int uploaded = Convert.ToInt32(Site.Scalar("SELECT MAX(JournalId) FROM Journal"));

            // The ids inside the reply come back in display order.
            string answer = admin.Post(Box, "hh", "#FV", "t", "2", "m", media.ToString(), "h", "#profiles", "p", "2");
            int[] entries = Regex.Matches(answer, "\"Journal\":\\{\"id\":(\\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            // The upload came after the direct post, so it must come first.
            Assert.Equal(new[] { uploaded, posted }, entries.Take(2));
            Assert.Contains("\"User\":{\"id\":2,", answer);
            // Unliking an entry nobody liked returns this fixed text and no error.
            Assert.Equal("{\"Error\":\"\",\"RetStr\":\"Nobody liked this yet.\"}", admin.Post(Box, "hh", "#jlike", "j", posted.ToString(), "like", "false"));
        }

        [Fact]
        public void PermissionsAndBadInput()
        {
            var user = Site.As("user");
            int media = NewMedia(Site.As("admin"));
            int id = NewComment(user, media, "From a registered user");
            // Even the comment's own registered author gets an empty array for delete and edit.
            // The next check shows that nothing changed.
            Assert.Equal("[]", user.Post(Box, "hh", "#dc", "cId", id.ToString()));
            Assert.Equal("[]", user.Post(Box, "hh", "#gc", "cId", id.ToString(), "nc", "Changed"));
            Assert.Equal("From a registered user", Site.Scalar("SELECT RawComment FROM MediaComments WHERE CommentID = @c", "@c", id));

            var anonymous = Site.As(null);
            Assert.Equal("{\"Error\":\"AccessDenied\"}", anonymous.Post(Box, "hh", "#friend", "u", "2", "button", "#add"));
            // A comment of only whitespace counts as empty.
            Assert.Equal("{\"Error\":\"Please write a comment.\"}", user.Post(Box, "hh", "#ac", "p", media.ToString(), "nc", " "));
            // 9 lies outside the 1 to 5 range, so no rating is stored.
            Assert.Equal("{\"Error\":\"The rating must be from 1 to 5.\"}", user.Post(Box, "hh", "#upr", "p", media.ToString(), "ur", "9"));
            Assert.Equal("{\"Error\":\"Unknown command.\"}", user.Post(Box, "hh", "#nope"));
            // A GET with no tid fails before the command is looked at.
            Assert.Equal("{\"Error\":\"The module ID is missing.\"}", user.Get(Module + "Services/SocialMediaBox.ashx?hh=%23media"));
        }

        [Fact] // #ac with the reCAPTCHA on for anonymous visitors
        public void AnonymousCommentIsAcceptedWithACaptchaResponseOnly()
        {
            var anonymous = Site.As(null);
            int media = NewMedia(Site.As("admin"));
            // Without a "us" value, an anonymous comment is refused.
            Assert.Equal("{\"Error\":\"Please confirm that you are not a robot.\"}", anonymous.Post(Box, "hh", "#ac", "p", media.ToString(), "nc", "Hi"));
            // "us" carries the captcha response and "txtTitle" the visitor's name.
            string answer = anonymous.Post(Box, "hh", "#ac", "p", media.ToString(), "nc", "Hello", "hn", "#media", "us", "captcha-response", "txtTitle", "Visitor");
            Assert.Contains("\"Error\":\"\"", answer);
            // An anonymous comment has no UserID and keeps the given name in AuthorName.
            Assert.Equal("Visitor", Site.Scalar("SELECT AuthorName FROM MediaComments WHERE CommentID = @c AND PictureID = @p AND UserID IS NULL", "@c", CommentId(answer), "@p", media));
            // #media gives the visitor the author id that #ac answered (not the comment's id, which a user's id may equal)
            string author = Regex.Match(answer, "\"Result\":\\{\"id\":(\\d+),").Groups[1].Value, list = anonymous.Post(Box, "hh", "#media", "p", media.ToString());
            Assert.Contains("{\"id\":" + author + ",\"Text\":\"Visitor\"", list);
            Assert.Contains(",\"UserId\":\"" + author + "\",", list);
        }

        [Fact]
        public void SocialMediaStreamShowsTheFacebookPagesAlbumsAndTheFlickrUsersPhotosPageByPage()
        {
            var anonymous = Site.As(null);
            string path = Module + "Services/LoadSocialMediaStreamData.ashx?tabid=1&moduleid=";
            // module 11: the albums of a Facebook page, two to a page, then the photos of its first album
            string albums = anonymous.Get(path + "11&StreamingButtonWidth=1");
            Assert.Contains("/facebook/1020304050/Harbour/boats.jpg", albums);
            Assert.Contains("/facebook/1020304050/Market/fruit.jpg", albums);
            // Three albums with two per page leave one for the load-more text.
            Assert.Contains("\"content\":\"See the last 1 albums\"", albums); // the load-more text: one album left
            Assert.Contains("/facebook/1020304050/videos/regatta.jpg", anonymous.Get(path + "11&StreamingButtonWidth=2"));
            // The first album's id is read from its album-id/ link on page one.
            string album = Regex.Match(albums, "album-id/(\\w+)").Groups[1].Value;
            // mediatype=gallery together with that id lists the photos of one album. The next
            // check confirms that another album's photo is absent.
            string photos = anonymous.Get(path + "11&StreamingButtonWidth=1&mediatype=gallery&mediaalbumid=11&mediaid=" + album);
            Assert.Contains("/facebook/1020304050/Harbour/lighthouse.jpg", photos);
            Assert.DoesNotContain("fruit.jpg", photos);
            // module 12: the photos of a Flickr user, two to a page
            string flickr = anonymous.Get(path + "12&StreamingButtonWidth=1");
            Assert.Contains("/flickr/harbourphotos/Boats/dinghy.jpg", flickr);
            Assert.Contains("/flickr/harbourphotos/Boats/ferry.jpg", flickr);
            Assert.Contains("/flickr/harbourphotos/Sunsets/pier.jpg", anonymous.Get(path + "12&StreamingButtonWidth=2"));

            // Module 10 has no stream settings, so the reply is a JSON status of 0.
            Assert.Equal("{\"status\":\"0\",\"message\":\"No social media stream settings were found for this module.\"}", anonymous.Get(path + "10&StreamingButtonWidth=1"));
            // A non-numeric module id gets plain text, not JSON.
            Assert.Equal("The module id is missing from the request.", anonymous.Get(path + "x&StreamingButtonWidth=1"));
        }

        static int NewComment(HttpClient client, int media, string text)
        {
            // Posted as #ac with "hn" set to #media, the same way AddComment posts, so the reply
            // contains a CommentID.
            return CommentId(client.Post(Box, "hh", "#ac", "p", media.ToString(), "nc", text, "hn", "#media"));
        }

        static int CommentId(string answer)
        {
            // Takes the first CommentID in the reply.
            Match m = Regex.Match(answer, "\"CommentID\":(\\d+)");
            // Passing the reply as the message puts it in the failure output.
            Assert.True(m.Success, answer);
            return int.Parse(m.Groups[1].Value);
        }

        // The likes, rating and comments that loadmediahtmldata shows for the item.
        static string Counts(HttpClient client, int media)
        {
            // MediaFolderId=0, on module 10's page 1.
            string html = client.Get(Module + "Services/loadmediahtmldata.ashx?ModuleId=10&TabId=1&MediaFolderId=0");
            // Finds the image path that contains /<media id>/, then the backslash-escaped quote
            // and alt= that end it in the JSON-wrapped markup. The lazy match then takes the
            // nearest gg_item_counts div after it.
            Match m = Regex.Match(html, "/" + media + "/[^\\\\]*\\\\\" alt=.*?gg_item_counts\\\\\">(.*?)</div>");
            Assert.True(m.Success, html);
            return m.Groups[1].Value;
        }

        /// <summary>A new category and gallery with one uploaded image; returns the image's PictureID.</summary>
        static int NewMedia(HttpClient admin, string query = "")
        {
            // Each call makes a new category and gallery, so Newest returns only this upload.
            int gallery = NewGallery(admin, "smb", out _);
            // Any reply containing "uploaded" passes. The optional query is appended to the album
            // query.
            Assert.Contains("uploaded", Upload(admin, Album(gallery) + query, "file", "red.png", Convert.FromBase64String(Png)));
            return Newest(gallery);
        }
    }
}
