/*
 * Holds small shared types: a Vimeo upload result shape, JSON helpers, ADO.NET tag storage and a
 * serializable author record. TagDataDB gets a connection from ConnectionManager on each call and
 * prefixes each table name with the object qualifier. Tags live in a Tag table and are linked to
 * media through LanraVexNewsMediaTags, so removing a media item's links and then calling
 * DeleteUnsuedTags leaves no tag without a link.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Web.Script.Serialization;

namespace LanraVex.Modules.LanraVexGallery
{
    public class VimeoUploadResult
    {

        public string url { get; set; }

        public string filename { get; set; }
        
    }

    public class JSONHelper
    {
       
        
        /// <summary>
        /// Serialization uses JavaScriptSerializer while Deserialize uses Json.NET, so a round trip
        /// passes through two libraries whose attribute and naming rules differ.
        /// </summary>
        public static string Serialize(Object obj)
        {

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            return serializer.Serialize(obj);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

    }

    public class TagDataDB
    {

        public static int Insert(LanraVex.Modules.LanraVexGallery.Models.Tag tag)
        {
            int Id = 0;
            var owner = ConnectionManager.GetObjectQualifier();
            using (var connection = ConnectionManager.GetDBConnection())
            {
                var command = new System.Data.SqlClient.SqlCommand("INSERT [" + owner + "Tag] ([PortalId], [Name], [DateAdded]) " +
                                            "VALUES (@PortalId, @Name, getdate()) SELECT @@IDENTITY", connection);
               
                command.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = tag.PortalId;
                // The name is sent as NVARCHAR(100).
                command.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 100).Value = tag.Name;


                var result = command.ExecuteScalar();

                Id = Convert.ToInt32(result);

                command.Dispose();

            }

            return Id;
        }

        public static void AddTagToMedia(int tagId, int mediaId)
        {
            var owner = ConnectionManager.GetObjectQualifier();
            using (var connection = ConnectionManager.GetDBConnection())
            {
                var command = new System.Data.SqlClient.SqlCommand("INSERT [" + owner + "LanraVexNewsMediaTags] ([TagId], [MediaId]) " +
                                            "VALUES ( @TagId, @MediaId)", connection);

                command.Parameters.Add("@TagId", System.Data.SqlDbType.Int).Value = tagId;
                command.Parameters.Add("@MediaId", System.Data.SqlDbType.Int).Value = mediaId;

                command.ExecuteNonQuery();

                command.Dispose();

            }
        }

        public static void DeleteAllMediaTags(int mediaId)
        {
            var owner = ConnectionManager.GetObjectQualifier();
            using (var connection = ConnectionManager.GetDBConnection())
            {
                var command = new System.Data.SqlClient.SqlCommand("DELETE FROM [" + owner + "LanraVexNewsMediaTags] WHERE [MediaId] = @MediaId", connection);

                command.Parameters.Add("@MediaId", System.Data.SqlDbType.Int).Value = mediaId;

                command.ExecuteNonQuery();

                command.Dispose();

            }

        }

        /// <summary>
        /// Deletes every Tag row, across all portals, whose TagId appears in no link row; under SQL
        /// NOT IN rules, a NULL TagId in the link table would make it delete nothing.
        /// </summary>
        public static void DeleteUnsuedTags()
        {
            var owner = ConnectionManager.GetObjectQualifier();
            using (var connection = ConnectionManager.GetDBConnection())
            {
                var command = new System.Data.SqlClient.SqlCommand("DELETE FROM [" + owner + "Tag] WHERE [TagId] NOT IN (SELECT TagId From [" + owner + "LanraVexNewsMediaTags])", connection);
               
                command.ExecuteNonQuery();

                command.Dispose();

            }
        }

        /// <summary>
        /// Prefix search within one portal: the term gets a trailing %, so "sun" becomes "sun%" and
        /// matches names starting with it, while % or _ inside the term act as LIKE wildcards.
        /// </summary>
        public static List<LanraVex.Modules.LanraVexGallery.Models.Tag> SearchTags(int portalId, String searcTerm)
        {


            var taglist = new List<LanraVex.Modules.LanraVexGallery.Models.Tag>();

            var owner = ConnectionManager.GetObjectQualifier();

            using (var connection = ConnectionManager.GetDBConnection())
            {

                var command = new System.Data.SqlClient.SqlCommand("SELECT * FROM [" + owner + "Tag] WHERE [PortalId] = @PortalId And [Name] LIKE @SearchTerm", connection);

                command.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = portalId;

                command.Parameters.AddWithValue("@SearchTerm", searcTerm + "%") ;

                var reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Columns are cast directly, so a NULL in any of them fails the cast; a
                        // query with no rows returns an empty list.
                        var tag = new LanraVex.Modules.LanraVexGallery.Models.Tag()
                        {
                            TagId = (int)reader["TagId"],
                            PortalId = (int)reader["portalId"],
                            Name = (string)reader["Name"],
                            DateAdded = (DateTime)reader["DateAdded"]
                        };
                        taglist.Add(tag);

                    }
                }

                command.Dispose();

            }


            return taglist;


        }
    }
    
    /// <summary>
    /// Author record whose UserID defaults to 0 and whose text fields start empty rather than null.
    /// </summary>
    [Serializable]
    public class GalleryAuthorInfo
    {
        public Int32 UserID;
        
        public String DisplayName;

        public String Email;

        public GalleryAuthorInfo()
        {
            
            DisplayName = "";
            Email = "";
            
        }

    }
}
