/*
 * Queries the Flickr REST API for three things: whether a username is recognised, the photos of a
 * user or of one photoset turned into SocialStreamMedia items, and a user's list of photosets.
 * Each method builds a JSON request URL from the API key and ids, downloads it with WebClient,
 * deserializes photo and photoset responses with JSONHelper.Deserialize, and logs failures through
 * DataAcess.LogException instead of throwing. The photo and album methods share the DotNetNuke
 * DataCache, keyed by "flickr-" plus an id, with a lifetime of 20 minutes times the host
 * performance setting. Each method first sets process-wide ServicePointManager options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraVex.Modules.LanraVexGallery.SocialMediaStream;
using Newtonsoft.Json;
using System.Net;
using LanraVex.Modules.LanraVexGallery.ApiIntegration;
using LanraVex.Modules.LanraVexGallery.Flickr;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using LanraVex.Modules.LanraVexGallery.Models;

namespace LanraVex.Modules.LanraVexGallery.ApiIntegration
{
    public class FlickrApi
    {
        /// <summary>
        /// Returns true only when the raw response text contains "ok", "100" and the username as
        /// substrings; the JSON is not parsed here. Any exception is logged and gives false.
        /// </summary>
        public static Boolean CheckUserName(string apiKey, string username)
        {


            // Forces TLS 1.2 for later requests in the whole process; if setting it fails the
            // error is swallowed and the check runs with the current protocol.
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            catch { }


            // These ServicePointManager values are static, so they apply to every outgoing HTTP
            // request in the application, not only to Flickr calls.
            ServicePointManager.DefaultConnectionLimit = 4;
            ServicePointManager.Expect100Continue = false;

            try
            {
                string url = WebServiceUrl.Of("Flickr", "https://api.flickr.com/services/rest/?method=flickr.people.findByUsername&api_key="+ apiKey +"&username=" + username + "&format=json&nojsoncallback=1");
                string json = String.Empty;
                using (var webClient = new WebClient())
                {
                    webClient.Proxy = null;
                    webClient.UseDefaultCredentials = true;
                    json = new WebClient().DownloadString(url);
                }

                if (json.Contains("ok") && json.Contains("100") && json.Contains(username))
                {    
                    return true;
                }
                    
                else
                    return false;
            }
            catch (Exception ex)
            {
                // The log entry is tied to the current portal's settings.
                DataAcess.LogException(ex, "FlickrApi CheckUsername", 1, DotNetNuke.Entities.Portals.PortalSettings.Current);
                return false;
            }


        }

        /// <summary>
        /// Collects photos either from a user's photostream (albumId empty) or from one photoset,
        /// requesting pages in a loop until a stop rule fires. Each Flickr photo becomes a
        /// SocialStreamMedia whose Images list always starts with the square "q" size, followed by
        /// larger sizes that Flickr reported.
        /// </summary>
        public static  List<SocialStreamMedia> GetUserPhotoStream(string apiKey, string username, string albumId, int maxItems= 500, bool useCache = true)
        {

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            catch { }

            string cacheKey = String.Empty;

            if (String.IsNullOrEmpty(albumId))
            {
                // maxItems is part of the key, so different counts cache separately: user "bob"
                // with 50 gives "flickr-bob-50", and an album id takes the username's place.
                cacheKey = "flickr-" + username + "-" + maxItems;
            }
            else
            {
                cacheKey = "flickr-" + albumId + "-" + maxItems;
            }
            

            List<SocialStreamMedia> photoList = null;

            if (useCache)
            {
               photoList  = (List<SocialStreamMedia>)DataCache.GetCache(cacheKey);
            }
             

            // A cache miss and a disabled cache both lead to a fresh download; with useCache false
            // the cache is neither read nor written.
            if (photoList == null || !useCache)
            {

                photoList = new List<SocialStreamMedia>();

                int pageCount = 1;

                // The page size is the smaller of 500 and maxItems: maxItems 120 gives pages of
                // 120, maxItems 800 keeps 500 per page.
                int pageSize = 500;

                if (pageSize > maxItems)
                {
                    pageSize = maxItems;
                }

                
                Boolean moreEntries = true;

                while (moreEntries)
                {
                    try
                    {

                        string url = String.Empty;

                        if (String.IsNullOrEmpty(albumId))
                        {
                            url = WebServiceUrl.Of("Flickr", "https://api.flickr.com/services/rest/?method=flickr.people.getPhotos&api_key=" + apiKey + "&user_id=" + username + "&extras=date_upload%2C+date_taken%2C+owner_name%2C+icon_server%2C+original_format%2C+last_update%2C+geo%2C+tags%2C+machine_tags%2C+o_dims%2C+views%2C+media%2C+path_alias%2C+url_info%2C+perms%2C+url_q%2C+url_l%2C+url_o&per_page="+ pageSize + "&page="+ pageCount + "&format=json&nojsoncallback=1");
                        }
                        else
                        {
                            url = WebServiceUrl.Of("Flickr", "https://api.flickr.com/services/rest/?method=flickr.photosets.getPhotos&api_key=" + apiKey +  "&photoset_id=" + albumId + "&user_id=" + username + "&extras=views%2C+media%2C+path_alias%2C+url_sq%2C+url_t%2C+url_s%2C+url_m%2C+url_o%2C+url_q%2C+url_l%2C+url_n&per_page=" + pageSize + "&page=" + pageCount + "&format=json&nojsoncallback=1");
                        }

                        WebClient client = new WebClient();
                        string json = client.DownloadString(url);
                        // When the response comes wrapped as a callback, the first 14 characters
                        // (the callback name and its opening character) and the final character
                        // are cut off to leave bare JSON.
                        if (json.StartsWith("jsonFlickrApi"))
                        {
                            json = json.Substring(14);
                            json = json.Substring(0, json.Length - 1);
                        }

                        // An empty albumId means the response has the photostream shape; otherwise
                        // it has the photoset shape.
                        if (String.IsNullOrEmpty(albumId))
                        {
                            var photos = JSONHelper.Deserialize<PhotoStream>(json);

                            if (photos != null && photos.Photos != null && photos.Photos.Photo != null && photos.Photos.Photo.Count > 0)
                            {
                                foreach (var photo in photos.Photos.Photo)
                                {
                                    SocialStreamMedia social = new SocialStreamMedia()
                                    {
                                        Id = photo.Id,
                                        Name = photo.Title,
                                        Picture = photo.UrlQ,
                                        StreamService = SocialMediaStreamService.Flickr
                                    };
                                    // ParentId holds the username for stream photos, while
                                    // photoset photos take the album id instead.
                                    social.ParentId = username;
                                    social.Images = new List<Image>();
                                    Image img = new Image() { Source = photo.UrlQ, Width = Convert.ToInt64(photo.WidthQ), Height = Convert.ToInt64(photo.HeightQ) };

                                    social.Images.Add(img);

                                    Image imgO = new Image() { Source = photo.UrlO, Width = Convert.ToInt64(photo.WidthO), Height = Convert.ToInt64(photo.HeightO) };

                                    // A stream photo keeps at most two sizes: the square one plus
                                    // the original if its width is positive, otherwise the large
                                    // one if that width is positive.
                                    if (imgO.Width > 0)
                                    {
                                        social.Images.Add(imgO);
                                    }
                                    else
                                    {
                                        Image imgL = new Image() { Source = photo.UrlL, Width = Convert.ToInt64(photo.WidthL), Height = Convert.ToInt64(photo.HeightL) };

                                        if (imgL.Width > 0)
                                        {
                                            social.Images.Add(imgL);
                                        }
                                    }


                                    photoList.Add(social);


                                }

                            }
                            pageCount++;

                            // Paging stops when the list holds exactly maxItems, when it equals
                            // the total Flickr reports, or after the tenth page. Example: maxItems
                            // 120 and a first page of 120 photos stop after one request.
                            if (photoList.Count == maxItems || photoList.Count == Convert.ToInt32(photos.Photos.Total) || pageCount > 10)
                            {
                                moreEntries = false;
                            }

                        }
                        else
                        {
                            var photos = JSONHelper.Deserialize<PhotosetList>(json);

                            if (photos != null && photos.Photoset != null && photos.Photoset.PhotosetPhoto != null && photos.Photoset.PhotosetPhoto.Count > 0)
                            {
                                foreach (var photo in photos.Photoset.PhotosetPhoto)
                                {
                                    SocialStreamMedia social = new SocialStreamMedia()
                                    {
                                        Id = photo.Id,
                                        Name = photo.Title,
                                        Picture = photo.UrlQ,
                                        StreamService = SocialMediaStreamService.Flickr
                                    };
                                    social.ParentId = albumId;
                                    social.Images = new List<Image>();
                                    Image img = new Image() { Source = photo.UrlQ, Width = Convert.ToInt64(photo.WidthQ), Height = Convert.ToInt64(photo.HeightQ) };

                                    social.Images.Add(img);

                                    Image imgO = new Image() { Source = photo.UrlO, Width = Convert.ToInt64(photo.WidthO), Height = Convert.ToInt64(photo.HeightO) };

                                    // A photoset photo can gain up to three sizes after the square
                                    // one, original, large and "n" in that order, each added only
                                    // when its width is positive.
                                    if (imgO.Width > 0)
                                    {
                                        social.Images.Add(imgO);
                                    }
                                    Image imgL = new Image() { Source = photo.UrlL, Width = Convert.ToInt64(photo.WidthL), Height = Convert.ToInt64(photo.HeightL) };

                                    if (imgL.Width > 0)
                                    {
                                        social.Images.Add(imgL);
                                    }
                                    Image imgN = new Image() { Source = photo.UrlN, Width = Convert.ToInt64(photo.WidthN), Height = Convert.ToInt64(photo.HeightN) };

                                    if (imgN.Width > 0)
                                    {
                                        social.Images.Add(imgN);
                                    }
                                    



                                    photoList.Add(social);


                                }

                            }

                            pageCount++;

                            // Same stop rules as the stream branch, with the total taken from the
                            // photoset.
                            if (photoList.Count == maxItems || photoList.Count == Convert.ToInt32(photos.Photoset.Total) || pageCount > 10)
                            {
                                moreEntries = false;
                            }

                        }

                        

                    }
                    catch (Exception ex)
                    {

                        // A failed page ends paging without clearing photoList, so photos already
                        // read are still returned and, if there are any, cached.
                        moreEntries = false;
                        // Unlike the other methods, this log call receives a newly constructed
                        // PortalSettings rather than the current portal's.
                        DataAcess.LogException(ex, "Flickr GetUserPhotoStream", 1, new DotNetNuke.Entities.Portals.PortalSettings());
                    }
                }
                  


                // Only a non-empty list is cached, so an empty result is downloaded again on the
                // next call.
                if (photoList.Count > 0)
                {
                    if (useCache)
                    {
                        // Lifetime is 20 minutes per unit of Host.PerformanceSetting converted to
                        // int: a value of 3 gives 60 minutes.
                        DataCache.SetCache(cacheKey, photoList, TimeSpan.FromMinutes(20 * Convert.ToInt32(Host.PerformanceSetting)));
                    }
                }
                    

            }

            return photoList;

        }

        /// <summary>
        /// Returns the user's photosets, reading the cache first only when useCache is true, which
        /// is off by default. A failure or a response with no photosets falls back to the cached
        /// value or an empty list, so the result is never null.
        /// </summary>
        public static  List<Photoset> GetUserAlbums(string apiKey, string username, Boolean useCache = false)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            catch { }

            
            var  cacheKey = "flickr-" + username + "-albumList";
            

            // Starts empty rather than null so that, with caching off, a failed or empty download
            // still yields an empty list.
            List<Photoset> photosetList = new List<Photoset>();
                
            
            if (useCache)
            {
               photosetList  = (List<Photoset>)DataCache.GetCache(cacheKey);
            }


            ServicePointManager.DefaultConnectionLimit = 4;
            ServicePointManager.Expect100Continue = false;

            try
            {
                // With useCache true, a non-null cache entry skips the download entirely and is
                // returned as is.
                if (photosetList == null || !useCache)
                {
                    var url = WebServiceUrl.Of("Flickr", "https://api.flickr.com/services/rest/?method=flickr.photosets.getList&api_key=" + apiKey + "&user_id=" + username + "&primary_photo_extras=views%2C+media%2C+path_alias%2C+url_sq%2C+url_t%2C+url_s%2C+url_m%2C+url_o%2C+url_n%2C+url_l&format=json&nojsoncallback=1");
                    string json = String.Empty;

                    using (var webClient = new WebClient())
                    {
                        webClient.Proxy = null;
                        webClient.UseDefaultCredentials = true;
                        json = new WebClient().DownloadString(url);

                    }

                    var photoset = JSONHelper.Deserialize<PhotosetListResult>(json);


                    // Photosets is dereferenced without a null check, so a response lacking it
                    // throws and is handled by the catch block below.
                    if (photoset != null && photoset.Photosets.Photoset.Count > 0)
                    {
                        if (useCache)
                        {
                            DataCache.SetCache(cacheKey, photoset.Photosets.Photoset, TimeSpan.FromMinutes(20 * Convert.ToInt32(Host.PerformanceSetting)));
                        }

                        return photoset.Photosets.Photoset;
                    }
                        
                }
            }
           
            catch(Exception ex)
            {
                DataAcess.LogException(ex, "FlickrApi" , 1, DotNetNuke.Entities.Portals.PortalSettings.Current);
            }



            return photosetList ?? new List<Photoset>();
         
        }
    }
    
}
