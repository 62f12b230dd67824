/*
 * Reads and writes gallery media comments in the MediaComments table and their MediaCommentsVotes
 * rows through ADO.NET SqlCommand calls on the connection ConnectionManager supplies. Each public
 * method is static and stands alone: it asks ConnectionManager for the table-name prefix and
 * splices it into the table names. Caller-supplied values go in as typed parameters, and the
 * command runs inside a using block that disposes the connection. Results come back as a
 * MediaComment, a list of them, a DataSet table named "Comments", or a count. The two
 * nested-comment readers keep their results in the DotNetNuke data cache under per-portal,
 * per-picture keys. The paged listing and its total count build their gallery filter with
 * AddGalleryListParameters, which adds parameters to the command that will carry the SQL text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Common;
using System.Web;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Holds only static methods and no state, so callers need no instance and no call order; each
    /// method opens its own connection scope.
    /// </summary>
    public class CommentsDataDB
    {
        /// <summary>
        /// Returns the identity value of the new row, or 0 if anything in the try block throws,
        /// because the empty catch leaves CommentID at its starting value. Callers can treat 0 as
        /// "not inserted".
        /// </summary>
        public static int Insert(MediaComment mc)
        {
            int CommentID = 0;
            // The qualifier is prepended to every table name, so with a qualifier of "dnn_" the
            // statement targets [dnn_MediaComments].
            String objectQualifier = ConnectionManager.GetObjectQualifier();
            try
            {
                using (SqlConnection conn = ConnectionManager.GetDBConnection())
                {
                    // The batch ends with SELECT SCOPE_IDENTITY(), which yields the identity
                    // generated by this INSERT in the same scope. The INSERT itself returns no
                    // result set, so that value is the first column of the first row that
                    // ExecuteScalar reads. NestedLevel and IsDeleted are not in the column list
                    // and are left to the table.
                    SqlCommand cmd = new SqlCommand("INSERT INTO [" + objectQualifier + "MediaComments] ([PortalID], [PictureID], [UserID], [AuthorName],[RawComment], [FormatedComment], [DateAdded], [GoodVotes], [BadVotes], [Approved], [AuthorEmail], [IsAuthorRegistrated], [AuthorIP], [ParentCommentID]) VALUES (@PortalID, @PictureID, @UserID, @AuthorName, @RawComment, @FormatedComment, @DateAdded, @GoodVotes, @BadVotes, @Approved, @AuthorEmail, @IsAuthorRegistrated, @AuthorIP, @ParentCommentID); SELECT SCOPE_IDENTITY()", conn);

                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = mc.PortalID;
                    cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = mc.PictureID;

                    // A UserID of null or -1 is stored as a database NULL. For example, an
                    // anonymous comment with UserID -1 gets NULL, while UserID 7 is stored as 7.
                    if (mc.UserID.HasValue && mc.UserID != -1)
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = mc.UserID;
                    else cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = DBNull.Value;

                    cmd.Parameters.Add("@AuthorName", SqlDbType.NVarChar, 100).Value = mc.AuthorName;
                    cmd.Parameters.Add("@RawComment", SqlDbType.NVarChar, 2000).Value = mc.RawComment;
                    cmd.Parameters.Add("@FormatedComment", SqlDbType.NVarChar, 2000).Value = mc.FormatedComment;
                    cmd.Parameters.Add("@DateAdded", SqlDbType.DateTime).Value = mc.DateAdded;
                    cmd.Parameters.Add("@GoodVotes", SqlDbType.Int).Value = mc.GoodVotes;
                    cmd.Parameters.Add("@BadVotes", SqlDbType.Int).Value = mc.BadVotes;
                    cmd.Parameters.Add("@Approved", SqlDbType.Bit).Value = mc.Approved;
                    cmd.Parameters.Add("@AuthorEmail", SqlDbType.NVarChar, 250).Value = mc.AuthorEmail;
                    cmd.Parameters.Add("@IsAuthorRegistrated", SqlDbType.Bit).Value = mc.IsAuthorRegistrated;
                    cmd.Parameters.Add("@AuthorIP", SqlDbType.NVarChar, 50).Value = mc.AuthorIP;

                    // A missing ParentCommentID stores NULL, which marks the comment as top-level
                    // for the nested readers below; those select roots by ParentCommentID IS NULL.
                    if (mc.ParentCommentID.HasValue)
                    {
                        cmd.Parameters.Add("@ParentCommentID", SqlDbType.Int).Value = mc.ParentCommentID;
                    }
                    else
                    {
                        cmd.Parameters.Add("@ParentCommentID", SqlDbType.Int).Value = DBNull.Value;
                    }

                    // Despite its name, this holds the SCOPE_IDENTITY value, which SQL Server
                    // returns as a numeric type, so Convert.ToInt32 is used rather than a cast.
                    object recordsAffected = cmd.ExecuteScalar();
                    CommentID = Convert.ToInt32(recordsAffected);
                    cmd.Dispose();
                }
            }
            catch (Exception)
            {
            }
            return CommentID;
        }

        /// <summary>
        /// Overwrites the editable fields of one comment, matched by both CommentID and PortalID,
        /// so a CommentID belonging to another portal changes nothing. DateAdded and
        /// ParentCommentID are not in the SET list, so a comment keeps its original date and its
        /// place in the reply tree. Returns the ExecuteNonQuery count, normally 1. It returns 0
        /// both when no row matches and when an exception is caught.
        /// </summary>
        public static int Update(MediaComment mc)
        {
            String objectQualifier = ConnectionManager.GetObjectQualifier();
            int rowsaffected = 0;

            try
            {
                using (SqlConnection conn = ConnectionManager.GetDBConnection())
                {
                    SqlCommand cmd = new SqlCommand("UPDATE [" + objectQualifier + "MediaComments] set [PortalID] = @PortalID, [PictureID] = @PictureID, [UserID] = @UserID, [AuthorName] = @AuthorName, [RawComment] = @RawComment, [FormatedComment] = @FormatedComment, [GoodVotes] = @GoodVotes, [BadVotes] = @BadVotes, [Approved] = @Approved, [AuthorEmail] = @AuthorEmail, [IsAuthorRegistrated] = @IsAuthorRegistrated, [AuthorIP] = @AuthorIP WHERE [" + objectQualifier + "MediaComments].[PortalID] = @PortalID AND [" + objectQualifier + "MediaComments].[CommentID] = @CommentID", conn);

                    cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = mc.CommentID;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = mc.PortalID;
                    cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = mc.PictureID;

                    // Same rule as Insert: null or -1 becomes a database NULL.
                    if (mc.UserID.HasValue && mc.UserID != -1)
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = mc.UserID;
                    else
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = DBNull.Value;

                    cmd.Parameters.Add("@AuthorName", SqlDbType.NVarChar, 100).Value = mc.AuthorName;
                    cmd.Parameters.Add("@RawComment", SqlDbType.NVarChar).Value = mc.RawComment;
                    cmd.Parameters.Add("@FormatedComment", SqlDbType.NVarChar).Value = mc.FormatedComment;
                    cmd.Parameters.Add("@GoodVotes", SqlDbType.Int).Value = mc.GoodVotes;
                    cmd.Parameters.Add("@BadVotes", SqlDbType.Int).Value = mc.BadVotes;
                    cmd.Parameters.Add("@Approved", SqlDbType.Bit).Value = mc.Approved;
                    cmd.Parameters.Add("@AuthorEmail", SqlDbType.NVarChar, 250).Value = mc.AuthorEmail;
                    cmd.Parameters.Add("@IsAuthorRegistrated", SqlDbType.Bit).Value = mc.IsAuthorRegistrated;
                    cmd.Parameters.Add("@AuthorIP", SqlDbType.NVarChar, 50).Value = mc.AuthorIP;

                    rowsaffected = cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch
            {
                return rowsaffected;
            }
            return rowsaffected;
        }

        /// <summary>
        /// Removes a comment in one three-statement batch. First the comment's vote rows go, then
        /// the comment itself, then any replies that pointed at it have ParentCommentID set to
        /// NULL. Those replies are kept as top-level comments rather than deleted. Returns the
        /// ExecuteNonQuery result, or -1 when an exception is caught, which callers can tell apart
        /// from 0 (nothing matched).
        /// </summary>
        public static int Delete(int CommentID)
        {
            int RowsAffected = 0;
            String objectQualifier = ConnectionManager.GetObjectQualifier();
            try
            {
                using (SqlConnection conn = ConnectionManager.GetDBConnection())
                {
                    // The statements run in this order inside one command, so vote rows are gone
                    // before the comment row is removed. Replies are only detached after their
                    // parent is deleted, and the batch reuses the single @CommentID parameter in
                    // all three statements.
                    SqlCommand cmd = new SqlCommand("DELETE FROM [" + objectQualifier + "MediaCommentsVotes] WHERE [" + objectQualifier + "MediaCommentsVotes].[CommentID] = @CommentID; DELETE FROM [" + objectQualifier + "MediaComments] WHERE [" + objectQualifier + "MediaComments].[CommentID] = @CommentID; UPDATE [" + objectQualifier + "MediaComments] SET [ParentCommentID] = NULL WHERE [ParentCommentID] = @CommentID AND [CommentID] IN (SELECT CommentID FROM [" + objectQualifier + "MediaComments] WHERE [" + objectQualifier + "MediaComments].[ParentCommentID] = @CommentID)", conn);
                    cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;

                    RowsAffected = cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch
            {
                RowsAffected = -1;
            }

            return RowsAffected;
        }

        /// <summary>
        /// Reads one comment by CommentID with no portal filter. When no row matches, the returned
        /// object is a fresh MediaComment with none of its fields loaded from the database, not
        /// null, so callers must check the fields rather than test for null.
        /// </summary>
        public static MediaComment GetComment(int CommentID)
        {
            MediaComment media = new MediaComment();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT * FROM [" + ConnectionManager.GetObjectQualifier() + "MediaComments] WHERE [CommentID] = @CommentID", conn);
                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;

                // SingleRow tells the provider that at most one row is wanted, which fits a lookup
                // on CommentID.
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                if (dr.HasRows)
                {
                    dr.Read();

                    media.CommentID = CommentID;
                    media.PortalID = (int)dr["PortalID"];
                    media.PictureID = (int)dr["PictureID"];

                    // UserID is set only when the column is not NULL, which mirrors how Insert and
                    // Update store anonymous authors; the property otherwise keeps its default.
                    if (dr["UserID"] != DBNull.Value) media.UserID = (int)dr["UserID"];

                    media.AuthorName = (string)dr["AuthorName"];
                    media.RawComment = (string)dr["RawComment"];
                    media.FormatedComment = (string)dr["FormatedComment"];
                    media.DateAdded = (DateTime)dr["DateAdded"];
                    media.GoodVotes = (int)dr["GoodVotes"];
                    media.BadVotes = (int)dr["BadVotes"];
                    media.Approved = (bool)dr["Approved"];
                    media.AuthorEmail = (string)dr["AuthorEmail"];
                    media.IsAuthorRegistrated = (bool)dr["IsAuthorRegistrated"];
                    media.AuthorIP = (string)dr["AuthorIP"];
                    // ParentCommentID is copied only for replies; a top-level comment leaves it
                    // unset.
                    if (dr["ParentCommentID"] != DBNull.Value)
                    {
                        media.ParentCommentID = (int)dr["ParentCommentID"];
                    }
                    media.NestedLevel = (int)dr["NestedLevel"];
                    media.IsDeleted = (bool)dr["IsDeleted"];

                    dr.Close();
                }
                cmd.Dispose();
            }
            return media;
        }

        /// <summary>
        /// Returns every comment of one picture in the portal, newest first, in a DataSet table
        /// named "Comments". The LEFT JOIN to MediaCommentsVotes yields one row per vote row, so a
        /// comment with three vote rows appears three times and one with none appears once, with
        /// NULL vote columns.
        /// </summary>
        public static DataSet GetCommentsByPictureID(int PortalID, int PictureID)
        {
            String objectQualifier = ConnectionManager.GetObjectQualifier();
            DataSet ds = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string SELECT = "SELECT * FROM [" + objectQualifier + "MediaComments] LEFT JOIN [" + objectQualifier + "MediaCommentsVotes] ON [" + objectQualifier + "MediaComments].[CommentID] = [" + objectQualifier + "MediaCommentsVotes].[CommentID] WHERE [" + objectQualifier + "MediaComments].[PortalID] = @PortalID AND [" + objectQualifier + "MediaComments].[PictureID] = @PictureID ORDER BY [DateAdded] DESC";
                SqlCommand cmd = new SqlCommand(SELECT, conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "Comments");
            }
            return ds;
        }

        /// <summary>
        /// The result is cached per portal and picture under
        /// "OTM={PortalID}_{PictureID}_NestedComments". For example, portal 0 and picture 15 use
        /// "OTM=0_15_NestedComments". Later calls return the cached DataSet without going to the
        /// database, until a write clears the portal's gallery cache.
        /// </summary>
        public static DataSet GetNestedCommentsByPictureID(int PortalID, int PictureID)
        {
            // The key includes both IDs, so each picture in each portal has its own cache entry
            // and a hit skips the SQL entirely.
            string cacheKey = string.Format("OTM={0}_{1}_NestedComments", PortalID, PictureID);
            DataSet dsResult = (DataSet)DataCache.GetCache(cacheKey);
            if (dsResult != null)
            {
                return dsResult;
            }
            dsResult = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // CommentParents is a common table expression over the picture's root comments.
                // The UNION removes duplicate rows between its two SELECTs, and the outer UNION
                // ALL appends the direct replies to those roots.
                String objectQualifier = ConnectionManager.GetObjectQualifier();
                // The columns are named as the social media box's comment list reads them (CommentID is the author's user id, AuthorId the comment's id).
                string SELECT = @"WITH [CommentParents] AS
	(
	 SELECT C.PortalID, C.CommentID, C.NestedLevel, C.UserID, C.AuthorName, C.RawComment, C.FormatedComment, C.DateAdded, C.GoodVotes, C.BadVotes, C.Approved, C.AuthorEmail, C.IsAuthorRegistrated, C.AuthorIP, C.ParentCommentID FROM [" + objectQualifier + @"MediaComments] AS C INNER JOIN [" + objectQualifier + @"MediaComments] AS PC ON C.CommentID = PC.ParentCommentID WHERE C.PortalID = @PortalID AND C.PictureID = @PictureID AND C.NestedLevel = 0 AND C.ParentCommentID IS NULL
	 UNION
	 SELECT C.PortalID, C.CommentID, C.NestedLevel, C.UserID, C.AuthorName, C.RawComment, C.FormatedComment, C.DateAdded, C.GoodVotes, C.BadVotes, C.Approved, C.AuthorEmail, C.IsAuthorRegistrated, C.AuthorIP, C.ParentCommentID FROM [" + objectQualifier + @"MediaComments] AS C WHERE C.PortalID = @PortalID AND C.PictureID = @PictureID AND C.NestedLevel = 0 AND C.ParentCommentID IS NULL
	 )
SELECT DISTINCT [UserID] AS [CommentID], [CommentID] AS [AuthorId], [AuthorName] AS [Comment], [AuthorEmail] AS [EmailAddress], CAST(CASE WHEN [ParentCommentID] IS NULL THEN 0 ELSE 1 END AS BIT) AS [IsReply], [Approved], [DateAdded] AS [AddedOn], [FormatedComment], [RawComment] AS [CommentShort], [ParentCommentID] FROM
	(
	SELECT RC.PortalID, RC.CommentID, RC.NestedLevel, RC.UserID, RC.AuthorName, RC.RawComment, RC.FormatedComment, RC.DateAdded, RC.GoodVotes, RC.BadVotes, RC.Approved, RC.AuthorEmail, RC.IsAuthorRegistrated, RC.AuthorIP, RC.ParentCommentID FROM [CommentParents] AS RC
	UNION ALL
	SELECT A.PortalID, A.CommentID, A.NestedLevel, A.UserID, A.AuthorName, A.RawComment, A.FormatedComment, A.DateAdded, A.GoodVotes, A.BadVotes, A.Approved, A.AuthorEmail, A.IsAuthorRegistrated, A.AuthorIP, A.ParentCommentID FROM [" + objectQualifier + @"MediaComments] AS A WHERE [NestedLevel] > 0 AND [ParentCommentID] IN (SELECT [CommentID] FROM [CommentParents])
	) AS [AllComments] WHERE PortalID = @PortalID ORDER BY [ParentCommentID], [AddedOn] DESC";
                // ORDER BY [ParentCommentID] puts rows whose parent is NULL (the roots) first,
                // because SQL Server sorts NULL lowest in ascending order. Replies follow, grouped
                // by parent, with [AddedOn] DESC putting the newest first within each group. For
                // example, roots 5 and 9 come first, then the replies to 5, then the replies to 9.
                SqlCommand cmd = new SqlCommand(SELECT, conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dsResult, "Comments");
            }
            // Only a completed query is cached, so an exception from the database leaves nothing
            // stored for this key.
            CacheController.SetCache(cacheKey, dsResult);
            return dsResult;
        }

        /// <summary>
        /// Same query and row multiplication as GetCommentsByPictureID, but mapped into
        /// MediaComment objects in DateAdded-descending order. An empty list is returned when the
        /// picture has no comments.
        /// </summary>
        public static List<MediaComment> GetMediaCommentsByPictureID(int PortalID, int PictureID)
        {
            String objectQualifier = ConnectionManager.GetObjectQualifier();
            List<MediaComment> result = new List<MediaComment>();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string SELECT = "SELECT * FROM [" + objectQualifier + "MediaComments] LEFT JOIN [" + objectQualifier + "MediaCommentsVotes] ON [" + objectQualifier + "MediaComments].[CommentID] = [" + objectQualifier + "MediaCommentsVotes].[CommentID] WHERE [" + objectQualifier + "MediaComments].[PortalID] = @PortalID AND [" + objectQualifier + "MediaComments].[PictureID] = @PictureID ORDER BY [DateAdded] DESC";
                SqlCommand cmd = new SqlCommand(SELECT, conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;

                // The joined result carries a CommentID column from each table. Reading by name
                // returns the first matching column, which is the MediaComments one because its
                // columns come first in SELECT *.
                SqlDataReader readerResult = cmd.ExecuteReader();
                if (readerResult.HasRows)
                {
                    while (readerResult.Read())
                    {
                        MediaComment comment = new MediaComment();
                        comment.CommentID = (int)readerResult["CommentID"];
                        comment.PictureID = (int)readerResult["PictureID"];

                        if (readerResult["UserID"] != DBNull.Value) comment.UserID = (int)readerResult["UserID"];

                        comment.IsAuthorRegistrated = (bool)readerResult["IsAuthorRegistrated"];
                        comment.AuthorEmail = (string)readerResult["AuthorEmail"];
                        comment.AuthorName = (string)readerResult["AuthorName"];
                        comment.RawComment = (string)readerResult["RawComment"];
                        comment.FormatedComment = (string)readerResult["FormatedComment"];
                        comment.DateAdded = (DateTime)readerResult["DateAdded"];
                        comment.GoodVotes = (int)readerResult["GoodVotes"];
                        comment.BadVotes = (int)readerResult["BadVotes"];
                        comment.Approved = (bool)readerResult["Approved"];
                        if (readerResult["AuthorEmail"] != DBNull.Value) comment.AuthorEmail = (string)readerResult["AuthorEmail"];
                        if (readerResult["ParentCommentID"] != DBNull.Value)
                        {
                            comment.ParentCommentID = (int)readerResult["ParentCommentID"];
                        }
                        // NestedLevel and IsDeleted are cast directly, so these columns must be
                        // non-NULL in every row read here.
                        comment.NestedLevel = (int)readerResult["NestedLevel"];
                        comment.IsDeleted = (bool)readerResult["IsDeleted"];
                        result.Add(comment);
                    }
                }
                cmd.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Returns the same two-level tree as GetNestedCommentsByPictureID, but with the table's
        /// own column names and mapped to MediaComment objects. It is cached under a key without
        /// the "OTM=" prefix, for example "0_15_NestedMediaComments" for portal 0 and picture 15,
        /// so the two readers never share an entry.
        /// </summary>
        public static List<MediaComment> GetNestedMediaCommentsByPictureID(int PortalID, int PictureID)
        {
            string cacheKey = string.Format("{0}_{1}_NestedMediaComments", PortalID, PictureID);
            List<MediaComment> lResult = (List<MediaComment>)DataCache.GetCache(cacheKey);
            if (lResult != null)
            {
                return lResult;
            }
            lResult = new List<MediaComment>();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                String objectQualifier = ConnectionManager.GetObjectQualifier();
                // Unlike the DataSet version, this query also selects PictureID and IsDeleted and
                // filters the outer result on PictureID as well as PortalID. The columns keep
                // their names, so the mapping below can read them directly.
                string SELECT = @"WITH [CommentParents] AS
	(
	 SELECT C.PortalID, C.CommentID, C.NestedLevel, C.UserID, C.AuthorName, C.RawComment, C.FormatedComment, C.DateAdded, C.GoodVotes, C.BadVotes, C.Approved, C.AuthorEmail, C.IsAuthorRegistrated, C.AuthorIP, C.ParentCommentID, C.PictureID, C.IsDeleted FROM [" + objectQualifier + @"MediaComments] AS C INNER JOIN [" + objectQualifier + @"MediaComments] AS PC ON C.CommentID = PC.ParentCommentID WHERE C.PortalID = @PortalID AND C.PictureID = @PictureID AND C.NestedLevel = 0 AND C.ParentCommentID IS NULL
	 UNION
	 SELECT C.PortalID, C.CommentID, C.NestedLevel, C.UserID, C.AuthorName, C.RawComment, C.FormatedComment, C.DateAdded, C.GoodVotes, C.BadVotes, C.Approved, C.AuthorEmail, C.IsAuthorRegistrated, C.AuthorIP, C.ParentCommentID, C.PictureID, C.IsDeleted FROM [" + objectQualifier + @"MediaComments] AS C WHERE C.PortalID = @PortalID AND C.PictureID = @PictureID AND C.NestedLevel = 0 AND C.ParentCommentID IS NULL
	 )
SELECT DISTINCT * FROM
	(
	SELECT RC.PortalID, RC.CommentID, RC.NestedLevel, RC.UserID, RC.AuthorName, RC.RawComment, RC.FormatedComment, RC.DateAdded, RC.GoodVotes, RC.BadVotes, RC.Approved, RC.AuthorEmail, RC.IsAuthorRegistrated, RC.AuthorIP, RC.ParentCommentID, RC.PictureID, RC.IsDeleted FROM [CommentParents] AS RC
	UNION ALL
	SELECT A.PortalID, A.CommentID, A.NestedLevel, A.UserID, A.AuthorName, A.RawComment, A.FormatedComment, A.DateAdded, A.GoodVotes, A.BadVotes, A.Approved, A.AuthorEmail, A.IsAuthorRegistrated, A.AuthorIP, A.ParentCommentID, A.PictureID, A.IsDeleted FROM [" + objectQualifier + @"MediaComments] AS A WHERE [NestedLevel] > 0 AND [ParentCommentID] IN (SELECT [CommentID] FROM [CommentParents])
	) AS [AllComments] WHERE PortalID = @PortalID AND PictureID = @PictureID ORDER BY [ParentCommentID], [DateAdded] DESC";
                // The ordering puts root comments (NULL ParentCommentID) first, then replies
                // grouped by parent, newest first within each group.
                SqlCommand cmd = new SqlCommand(SELECT, conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;

                SqlDataReader readerResult = cmd.ExecuteReader();
                if (readerResult.HasRows)
                {
                    while (readerResult.Read())
                    {
                        MediaComment comment = new MediaComment();
                        comment.CommentID = (int)readerResult["CommentID"];
                        comment.PictureID = (int)readerResult["PictureID"];

                        if (readerResult["UserID"] != DBNull.Value) comment.UserID = (int)readerResult["UserID"];

                        comment.IsAuthorRegistrated = (bool)readerResult["IsAuthorRegistrated"];
                        comment.AuthorEmail = (string)readerResult["AuthorEmail"];
                        comment.AuthorName = (string)readerResult["AuthorName"];
                        comment.RawComment = (string)readerResult["RawComment"];
                        comment.FormatedComment = (string)readerResult["FormatedComment"];
                        comment.DateAdded = (DateTime)readerResult["DateAdded"];
                        comment.GoodVotes = (int)readerResult["GoodVotes"];
                        comment.BadVotes = (int)readerResult["BadVotes"];
                        comment.Approved = (bool)readerResult["Approved"];
                        if (readerResult["AuthorEmail"] != DBNull.Value) comment.AuthorEmail = (string)readerResult["AuthorEmail"];
                        if (readerResult["ParentCommentID"] != DBNull.Value)
                        {
                            comment.ParentCommentID = (int)readerResult["ParentCommentID"];
                        }
                        comment.NestedLevel = (int)readerResult["NestedLevel"];
                        comment.IsDeleted = (bool)readerResult["IsDeleted"];
                        lResult.Add(comment);
                    }
                }
                cmd.Dispose();
            }

            // The list is cached after the reader loop finishes, so an exception during the read
            // leaves nothing cached for this key.
            CacheController.SetCache(cacheKey, lResult);
            return lResult;
        }

        /// <summary>
        /// Selects comments by JournalID instead of PictureID, with no vote join, so each comment
        /// appears once, newest first, in a table named "Comments".
        /// </summary>
        public static DataSet GetJournalCommentsByJournalID(int PortalID, int journalID)
        {
            String objectQualifier = ConnectionManager.GetObjectQualifier();
            DataSet ds = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                string SELECT = "SELECT * FROM [" + objectQualifier + "MediaComments] WHERE [" + objectQualifier + "MediaComments].[PortalID] = @PortalID AND [" + objectQualifier + "MediaComments].[JournalID] = @JournalID ORDER BY [DateAdded] DESC";
                SqlCommand cmd = new SqlCommand(SELECT, conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@JournalID", SqlDbType.Int).Value = journalID;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "Comments");
            }
            return ds;
        }

        /// <summary>
        /// Adds one good vote by incrementing the column inside the UPDATE itself. The new value is
        /// computed by the database from the stored value, with no read-then-write in application
        /// code; an unknown CommentID updates nothing.
        /// </summary>
        public static void AddCommentVoteUp(int CommentID)
        {
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("UPDATE [" + ConnectionManager.GetObjectQualifier() + "MediaComments] SET [GoodVotes] = [GoodVotes] + 1 WHERE [CommentID] = @CommentID", conn);
                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;

                int rowsAffected = cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Counterpart of AddCommentVoteUp that adds one to BadVotes in the same single-statement
        /// way.
        /// </summary>
        public static void AddCommentVoteDown(int CommentID)
        {
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("UPDATE [" + ConnectionManager.GetObjectQualifier() + "MediaComments] SET [BadVotes] = [BadVotes] + 1 WHERE [CommentID] = @CommentID", conn);
                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;

                int rowsAffected = cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds both counts in one UPDATE. For example, GoodVote 1 and BadVote 0 raises GoodVotes
        /// by one and leaves BadVotes unchanged, and the values are added as given, with no range
        /// check here.
        /// </summary>
        public static void VoteOnComment(int CommentID, int GoodVote, int BadVote)
        {
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("UPDATE [" + ConnectionManager.GetObjectQualifier() + "MediaComments] SET [GoodVotes] = [GoodVotes] + @GoodVotes, [BadVotes] = [BadVotes] + @BadVotes WHERE [CommentID] = @CommentID", conn);
                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;
                cmd.Parameters.Add("@GoodVotes", SqlDbType.Int).Value = GoodVote;
                cmd.Parameters.Add("@BadVotes", SqlDbType.Int).Value = BadVote;

                int rowsAffected = cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns one page of comments from the galleries named in galleryList, newest first. The
        /// pager bounds turn a zero-based start and a page size into inclusive row numbers, so
        /// startRowIndex 20 with maximumRows 10 gives rows 21 to 30.
        /// </summary>
        public static DataSet GetAllComments(int PortalID, String galleryList, int PictureID, bool showOnlyUnapproved, int maximumRows, int startRowIndex)
        {
            String objectQualifier = ConnectionManager.GetObjectQualifier();
            DataSet ds = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(String.Empty, conn);
                // ROW_NUMBER is computed after the WHERE filters, so paging counts only matching
                // comments. The votes join uses DISTINCT CommentID so each comment yields one row,
                // and only MediaComments.* is selected besides [row]. The PictureID and unapproved
                // clauses are appended only when PictureID is positive or showOnlyUnapproved is
                // set.
                cmd.CommandText = "SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY [DateAdded] DESC) AS [row], [" + objectQualifier + "MediaComments].* FROM [" + objectQualifier + "MediaComments] LEFT JOIN (SELECT DISTINCT [CommentID] FROM [" + objectQualifier + "MediaCommentsVotes]) AS [" + objectQualifier + "MediaCommentsVotes] ON [" + objectQualifier + "MediaComments].[CommentID] = [" + objectQualifier + "MediaCommentsVotes].[CommentID] WHERE [" + objectQualifier + "MediaComments].[PortalID] = @PortalID AND [" + objectQualifier + "MediaComments].[PictureID] IN (SELECT [" + objectQualifier + "Media].[PictureID] FROM [" + objectQualifier + "Media] WHERE [" + objectQualifier + "Media].[GalleryName] IN (" + AddGalleryListParameters(cmd, galleryList) + ")" + ((PictureID > 0) ? " AND PictureID = @PictureID" : "") + ((showOnlyUnapproved) ? " AND Approved = 'false' " : "") + ")) AS [temp] WHERE [row] <= @UpperBound AND [row] >= @LowerBound ORDER BY [row] ASC";
                cmd.Parameters.Add("@UpperBound", SqlDbType.Int).Value = startRowIndex + maximumRows;
                cmd.Parameters.Add("@LowerBound", SqlDbType.Int).Value = startRowIndex + 1;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                // @PictureID is always added, even when PictureID is 0 or less and the text has no
                // @PictureID reference.
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // The finally block disposes the adapter whether Fill succeeds or throws; the
                // connection is still released by the outer using.
                try
                {
                    da.Fill(ds, "Comments");
                }
                finally
                {
                    if (da != null) da.Dispose();
                }
                cmd.Dispose();
            }
            return ds;
        }

        /// <summary>
        /// Counts comments with the same portal, gallery, picture and approval filter as
        /// GetAllComments, without the paging bounds, so the result is the total across all pages.
        /// maximumRows and startRowIndex do not enter the query.
        /// </summary>
        public static int SelectTotalNumberOfComments(int PortalID, String galleryList, int PictureID, bool showOnlyUnapproved, int maximumRows, int startRowIndex)
        {
            int rowsTotal = 0;
            String objectQualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(String.Empty, conn);
                cmd.CommandText = "SELECT TotalRows = COUNT(*) FROM [" + objectQualifier + "MediaComments] WHERE [" + objectQualifier + "MediaComments].[PortalID] = @PortalID AND [" + objectQualifier + "MediaComments].[PictureID] IN (SELECT [" + objectQualifier + "Media].[PictureID] FROM [" + objectQualifier + "Media] WHERE [" + objectQualifier + "Media].[GalleryName] IN (" + AddGalleryListParameters(cmd, galleryList) + ")" + ((PictureID > 0) ? " AND PictureID = @PictureID" : "") + ((showOnlyUnapproved) ? " AND Approved = 'false' " : "") + ")";
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;

                // COUNT(*) returns an int, so the direct cast of the scalar matches its type.
                rowsTotal = (int)cmd.ExecuteScalar();
                cmd.Dispose();
            }
            return rowsTotal;
        }

        private static string AddGalleryListParameters(SqlCommand cmd, String galleryList)
        {
            List<string> names = new List<string>();
            if (!String.IsNullOrEmpty(galleryList))
            {
                string[] items = galleryList.Split(',');
                for (int i = 0; i < items.Length; i++)
                {
                    string name = "@Gallery" + i;
                    // Whitespace is trimmed first, then single quotes at either end, so both
                    // quoted and unquoted names give the same value.
                    cmd.Parameters.Add(name, SqlDbType.NVarChar, 4000).Value = items[i].Trim().Trim('\'');
                    names.Add(name);
                }
            }
            return String.Join(", ", names.ToArray());
        }

        /// <summary>
        /// Replaces the raw text and rebuilds the formatted copy from it; the other fields of the
        /// comment are left unchanged.
        /// </summary>
        public static void UpdateCommentText(int commentId, string rawComment)
        {
            String objectQualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("UPDATE [" + objectQualifier + "MediaComments] set RawComment = @RawComment, FormatedComment = @FormatedComment WHERE [" + objectQualifier + "MediaComments].[CommentID] = @CommentID", conn);
                try
                {
                    cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = commentId;
                    cmd.Parameters.Add("@RawComment", SqlDbType.NVarChar).Value = rawComment;
                    // The text is HTML-encoded before the paragraph tags are inserted, so the tags
                    // added here stay markup while anything in the comment is escaped. Encoding
                    // leaves "\r\n" in place for the Replace, so "Hi\r\nthere" becomes
                    // "<p>Hi</p><p>there</p>". A lone "\n" does not start a new paragraph.
                    cmd.Parameters.Add("@FormatedComment", SqlDbType.NVarChar).Value = "<p>" + HttpUtility.HtmlEncode(rawComment).Replace("\r\n", "</p><p>") + "</p>";

                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
        }
        /// <summary>
        /// Sets the Approved flag of one comment to trueFalse; approving and unapproving share this
        /// one statement, and an unknown CommentID updates nothing.
        /// </summary>
        public static void CommentApproveUnApprove(int CommentID, bool trueFalse)
        {
            String objectQualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("UPDATE [" + objectQualifier + "MediaComments] SET [Approved] = @Approved WHERE [CommentID] = @CommentID", conn);
                try
                {
                    cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;
                    cmd.Parameters.Add("@Approved", SqlDbType.Bit).Value = trueFalse;

                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    // The command is disposed even if ExecuteNonQuery throws, while the exception
                    // still reaches the caller.
                    if (cmd != null) cmd.Dispose();
                }
            }
        }

    }
}
