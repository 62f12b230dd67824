/*
 * Fetches a Facebook page's albums, and the photos or videos of one album, from the Graph API,
 * turns them into the module's gallery objects, and keeps the results in the DotNetNuke data
 * cache. GetAlbumList reads the album list page by page and picks a cover thumbnail for each album
 * at the requested size. When the page has videos, it also adds a made-up album whose Id is
 * "videos". GetAlbumPhotos takes an album id from that list: "videos" sends it to the page's video
 * feed, which is why it also needs the page id, and any other id is treated as a photo album. Both
 * methods use the same cache key prefix and expiry formula, and log any failure and return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net;
using LanraVex.Modules.LanraVexGallery;
using LanraVex.Modules.LanraVexGallery.Facebook;
using System.Runtime.Serialization.Json;
using DotNetNuke.Services.Scheduling;
using LanraVex.Modules.LanraVexGallery.FacebookVideo;
using LanraVex.Modules.LanraVexGallery.SocialMediaStream;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using Image = LanraVex.Modules.LanraVexGallery.Facebook.Image;

namespace LanraVex.Modules.LanraVexGallery.ApiIntegration
{
    /// <summary>
    /// Holds only static methods and keeps no instance state; results are shared between calls only
    /// through DataCache.
    /// </summary>
    public class FacebookApi
    {
        /// <summary>
        /// Returns the page's albums with Picture filled from each cover photo, plus a "videos"
        /// album when the page has videos, or null after any failure.
        /// </summary>
        public static FacebookAlbumInfo GetAlbumList(string id, string accessToken, bool useCache, SocialMediaStreamDataSource socialMediaStreamDataSource, SocialMediaStreamThumbnailSize albumLevelThumbnailSize)
        {
            try
            {
                // ServicePointManager is process-wide, so this sets TLS 1.2 for every later
                // request in the app domain. A failure here is ignored and the calls go ahead with
                // the current protocol.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            }
            catch (Exception)
            {
            }

            FacebookAlbumInfo albumData = null;
            // The key depends only on id, so a cached list is returned unchanged whatever
            // accessToken or albumLevelThumbnailSize is passed.
            string albumListKey = "FacebookAlbumInfoKey" + id + "DataCache";

            // With useCache false, the cache is neither read here nor written at the end, so every
            // call hits the API.
            if (useCache)
            {
                albumData = (FacebookAlbumInfo)DataCache.GetCache(albumListKey);
            }
            if (albumData == null)
            {
                string feedURl = WebServiceUrl.Of("Facebook", "https://graph.facebook.com/v12.0/" + id + "/albums?fields=id,cover_photo,photo_count,created_time,name,description,updated_time,photos&access_token=" + accessToken);
                try
                {
                    // Counts follow-up pages. The loop below follows Paging.Next at most 20 times,
                    // so at most 21 pages of albums are read and any further albums are not
                    // fetched.
                    int i = 0;
                    string jsonString = string.Empty;
                    using (System.Net.WebClient webClient = new System.Net.WebClient())
                    {
                        webClient.Proxy = null;
                        webClient.UseDefaultCredentials = true;
                        jsonString = new System.Net.WebClient().DownloadString(feedURl);
                    }

                    FacebookAlbumInfo albumLevelInfo = JSONHelper.Deserialize<FacebookAlbumInfo>(jsonString);
                    albumData = new FacebookAlbumInfo();
                    albumData.Data = new List<Album>();
                    // Starts the combined list with the first page; each later page is appended in
                    // order.
                    albumData.Data = albumData.Data.Concat(albumLevelInfo.Data).ToList();

                    //get all albums
                    while (albumLevelInfo.Paging.Next != null && i < 20)
                    {
                        // Next is a full URL taken from the response and is requested as is,
                        // without going through WebServiceUrl.Of.
                        feedURl = albumLevelInfo.Paging.Next;
                        albumLevelInfo = null;
                        jsonString = new System.Net.WebClient().DownloadString(feedURl);

                        albumLevelInfo = JSONHelper.Deserialize<FacebookAlbumInfo>(jsonString);
                        albumData.Data = albumData.Data.Concat(albumLevelInfo.Data).ToList();
                        i++;
                    }
                    // With zero albums the cover step is skipped, and the list stays empty unless
                    // the video album is added below.
                    if (albumData.Data.Count > 0)
                    {
                        // Remove albums with no cover photo
                        albumData.Data.RemoveAll(c => c.CoverPhoto == null);

                        // Every album left here has a cover photo. Each one first gets the
                        // narrowest cover image, which it keeps for sizes other than Medium and
                        // Large, and for Medium when no image is exactly 320 high or 320 wide.
                        foreach (Album album in albumData.Data)
                        {
                            album.Picture = new Picture();
                            album.Picture.Data = new Data
                            {
                                IsSilhouette = false,
                                Url = album.CoverPhoto.Images.OrderBy(c => c.Width).First().Source,
                                Width = Convert.ToInt32(album.CoverPhoto.Images.OrderBy(c => c.Width).First().Width),
                                Height = Convert.ToInt32(album.CoverPhoto.Images.OrderBy(c => c.Width).First().Height)
                            };

                            //.Medium quality, to get 320 by 320
                            if (albumLevelThumbnailSize == SocialMediaStreamThumbnailSize.Medium && album.CoverPhoto.Images.Any(c => c.Height == 320))
                            {
                                // Height 320 is tried before width 320. For example, images of
                                // 720x480, 480x320 and 320x213 give the 480x320 one, even though
                                // 320x213 has width 320.
                                Image originalImage = album.CoverPhoto.Images.FirstOrDefault(c => c.Height == 320);
                                album.Picture.Data = new Data
                                {
                                    IsSilhouette = false,
                                    Url = originalImage.Source,
                                    Width = Convert.ToInt32(originalImage.Width),
                                    Height = Convert.ToInt32(originalImage.Height)
                                };
                            }
                            else if (albumLevelThumbnailSize == SocialMediaStreamThumbnailSize.Medium && album.CoverPhoto.Images.Any(c => c.Width == 320))
                            {
                                Image originalImage = album.CoverPhoto.Images.FirstOrDefault(c => c.Width == 320);
                                album.Picture.Data = new Data
                                {
                                    IsSilhouette = false,
                                    Url = originalImage.Source,
                                    Width = Convert.ToInt32(originalImage.Width),
                                    Height = Convert.ToInt32(originalImage.Height)
                                };
                            }
                            else if (albumLevelThumbnailSize == SocialMediaStreamThumbnailSize.Large)
                            {
                                // Large takes the tallest image unless one is exactly 600 high.
                                // Heights 130, 600 and 960 give 600; heights 130 and 480 give 480.
                                Image originalImage = album.CoverPhoto.Images.OrderBy(c => c.Height).Last();
                                if (album.CoverPhoto.Images.Any(c => c.Height == 600))
                                {
                                    originalImage = album.CoverPhoto.Images.FirstOrDefault(c => c.Height == 600);
                                }
                                album.Picture.Data = new Data
                                {
                                    IsSilhouette = false,
                                    Url = originalImage.Source,
                                    Width = Convert.ToInt32(originalImage.Width),
                                    Height = Convert.ToInt32(originalImage.Height)
                                };

                            }
                        }

                    }

                    //get videos album
                    string getVideosJSONString = string.Empty;
                    // Only the first page of the video feed is read here; no paging is followed.
                    string videoLink = WebServiceUrl.Of("Facebook", "https://graph.facebook.com/v12.0/" + id + "/videos?fields=id,created_time,description,name,permalink_url,picture,thumbnails&access_token=" + accessToken);
                    using (System.Net.WebClient webClient = new System.Net.WebClient())
                    {
                        webClient.Proxy = null;
                        webClient.UseDefaultCredentials = true;
                        getVideosJSONString = new System.Net.WebClient().DownloadString(videoLink);
                    }
                    if (!string.IsNullOrEmpty(getVideosJSONString))
                    {
                        FacebookVideosDataList deserializejsonobj = JSONHelper.Deserialize<FacebookVideosDataList>(getVideosJSONString);
                        if (deserializejsonobj != null && deserializejsonobj.VideosData != null && deserializejsonobj.VideosData.DataList != null && deserializejsonobj.VideosData.DataList.Count > 0)
                        {
                            // PhotoCount counts only the videos in that first response. The
                            // thumbnail is the first video's picture with a fixed 180x120 size.
                            // The Id "videos" is the value GetAlbumPhotos checks to switch to the
                            // video feed.
                            Album videoAlbum = new Album
                            {
                                Id = "videos",
                                Name = "Videos",
                                PhotoCount = deserializejsonobj.VideosData.DataList.Count,
                                Picture = new Picture
                                {
                                    Data = new Data
                                    {
                                        IsSilhouette = false,
                                        Url = deserializejsonobj.VideosData.DataList[0].picture,
                                        Width = 180,
                                        Height = 120
                                    }
                                }
                            };
                            // The video album is added after albums without covers are removed, so
                            // that filter never drops it.
                            albumData.Data.Add(videoAlbum);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception anywhere above, from paging, deserializing or cover selection,
                    // throws away everything fetched so far. Because null is never cached, the
                    // next call tries the API again.
                    DataAcess.LogException(ex, "Facebook album list", 1, PortalSettings.Current);
                    return null;
                }
                if (useCache && albumData != null && albumData.Data.Count > 0)
                {
                    // Lists are cached only when not empty. The lifetime is 20 minutes times the
                    // host performance setting as an integer: a setting that converts to 3 gives
                    // 60 minutes, and one that converts to 0 gives a zero span.
                    DataCache.SetCache(albumListKey, albumData, TimeSpan.FromMinutes(20 * Convert.ToInt32(Host.PerformanceSetting)));
                }
            }
            return albumData;
        }

        /// <summary>
        /// Returns the items of one album. id "videos" gives the videos of pageId; any other id
        /// gives the photos of album id. pageId is used only in the video case.
        /// </summary>
        public static FacebookAlbumPhotos GetAlbumPhotos(string id, string accessToken, string pageId)
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            }
            catch (Exception)
            {
            }

            FacebookAlbumPhotos albumPhotosDetails = new FacebookAlbumPhotos();

            // Matches the Id given to the made-up album in GetAlbumList.
            if (id == "videos") // get videos
            {
                // Adding pageId keeps the video lists of different pages apart, since the id is
                // always "videos".
                string albumListKey = "FacebookAlbumInfoKey" + id + "_" + pageId + "DataCache";
                albumPhotosDetails = (FacebookAlbumPhotos)DataCache.GetCache(albumListKey);
                // This method has no useCache switch; the cache is always read and written.
                if (albumPhotosDetails == null)
                {
                    string videoLink = WebServiceUrl.Of("Facebook", "https://graph.facebook.com/v12.0/" + pageId + "/videos?fields=id,created_time,description,name,permalink_url,picture,thumbnails&access_token=" + accessToken);
                    try
                    {
                        // Reads a single response; further pages of videos are not requested.
                        string jsonObject = new System.Net.WebClient().DownloadString(videoLink);
                        if (!string.IsNullOrEmpty(jsonObject))
                        {
                            FacebookVideosDataList deserializejsonobj = JSONHelper.Deserialize<FacebookVideosDataList>(jsonObject);
                            // With no videos, albumPhotosDetails stays null from the cache lookup,
                            // so nothing is cached and the method returns null.
                            if (deserializejsonobj != null && deserializejsonobj.VideosData != null && deserializejsonobj.VideosData.DataList != null && deserializejsonobj.VideosData.DataList.Count > 0)
                            {
                                albumPhotosDetails = new FacebookAlbumPhotos();
                                albumPhotosDetails.Data = new List<AlbumPhoto>();
                                foreach (VideoData fbVideo in deserializejsonobj.VideosData.DataList)
                                {
                                    // The list starts with the feed picture at a fixed 180x120,
                                    // followed by each thumbnail in the order the response lists
                                    // them.
                                    List<Image> lstImages = new List<Image>();
                                    lstImages.Add(new Image()
                                    {
                                        Height = 120,
                                        Width = 180,
                                        Source = fbVideo.picture
                                    });
                                    foreach (ThumbnailsData thumbnailsData in fbVideo.Thumbnails.data)
                                    {
                                        Image temp = new Image()
                                        {
                                            Width = thumbnailsData.width,
                                            Height = thumbnailsData.height,
                                            Source = thumbnailsData.uri
                                        };
                                        lstImages.Add(temp);
                                    }


                                    // The parent album's Id is pageId, not "videos". The full
                                    // VideoData is kept in FacebookVideo for callers that need
                                    // more than the image fields.
                                    AlbumPhoto photo = new AlbumPhoto
                                    {
                                        Album = new Album
                                        {
                                            Id = pageId
                                        },
                                        Id = fbVideo.id,
                                        Name = fbVideo.Title,
                                        Picture = fbVideo.picture,
                                        Link = fbVideo.permalink_url,
                                        Images = lstImages,
                                        FacebookVideo = fbVideo
                                    };

                                    albumPhotosDetails.Data.Add(photo);
                                }
                            }
                        }

                        if (albumPhotosDetails != null && albumPhotosDetails.Data.Count > 0)
                        {
                            DataCache.SetCache(albumListKey, albumPhotosDetails, TimeSpan.FromMinutes(20 * Convert.ToInt32(Host.PerformanceSetting)));
                        }
                    }
                    catch (Exception ex)
                    {
                        DataAcess.LogException(ex, "Facebook album photos", 1, PortalSettings.Current);
                        return null;
                    }
                }
            }
            else // get photos
            {
                // Same pattern as the album list key, but with the album id in place of the page
                // id.
                string albumListKey = "FacebookAlbumInfoKey" + id + "DataCache";
                albumPhotosDetails = (FacebookAlbumPhotos)DataCache.GetCache(albumListKey);
                if (albumPhotosDetails == null)
                {
                    string albumPhotosLink = WebServiceUrl.Of("Facebook", "https://graph.facebook.com/v12.0/" + id + "/photos?fields=album,created_time,name,picture,link,images&access_token=" + accessToken);
                    try
                    {
                        // Counts follow-up pages, so at most 21 pages of photos are combined, as
                        // with the album list.
                        int i = 0;
                        string getPhotosJSONString = new System.Net.WebClient().DownloadString(albumPhotosLink);
                        FacebookAlbumPhotos photos = JSONHelper.Deserialize<FacebookAlbumPhotos>(getPhotosJSONString);

                        albumPhotosDetails = new FacebookAlbumPhotos();
                        albumPhotosDetails.Data = new List<AlbumPhoto>();
                        albumPhotosDetails.Data = albumPhotosDetails.Data.Concat(photos.Data).ToList();

                        while (photos.Paging.Next != null && i < 20)
                        {
                            albumPhotosLink = photos.Paging.Next;
                            photos = null;
                            getPhotosJSONString = new System.Net.WebClient().DownloadString(albumPhotosLink);
                            photos = JSONHelper.Deserialize<FacebookAlbumPhotos>(getPhotosJSONString);
                            albumPhotosDetails.Data = albumPhotosDetails.Data.Concat(photos.Data).ToList();
                            i++;
                        }

                        // When the album has no photos, an object with an empty Data list is
                        // returned but not cached, so the next call asks the API again.
                        if (albumPhotosDetails != null && albumPhotosDetails.Data.Count > 0)
                        {
                            DataCache.SetCache(albumListKey, albumPhotosDetails, TimeSpan.FromMinutes(20 * Convert.ToInt32(Host.PerformanceSetting)));
                        }
                    }
                    catch (Exception ex)
                    {
                        DataAcess.LogException(ex, "Facebook album photos", 1, PortalSettings.Current);
                        return null;
                    }
                }
            }
            // The result is a cache hit, a freshly built result, or null from the video branch
            // when there are no videos.
            return albumPhotosDetails;
        }

    }
}
