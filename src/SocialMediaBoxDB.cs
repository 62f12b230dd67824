/*
 * Reads stored social media boxes joined to their journal types for one portal, in three scopes:
 * portal-wide entries, one profile's entries or one group's entries. Each method calls
 * checkFollowingMyself once and builds its SQL with the object qualifier in front of every table
 * name. When that check passes, it adds a filter on followed users. It then fills a new DataSet
 * table named SocialMediaBoxes over a connection that is disposed when the call ends. The methods
 * keep no state between calls.
 */
using DotNetNuke.Services.Journal;
using DotNetNuke.Services.Social;
using DotNetNuke.Common.Utilities;
using System.Data;
using System.Data.SqlClient;

namespace LanraVex.Modules.LanraVexGallery
{
    public class SocialMediaBoxDB
    {
        /// <summary>
        /// Reports true only when the platform version can be read and is 7.0.0.1 or later;
        /// any read failure counts as false.
        /// </summary>
        private static bool checkFollowingMyself()
        {
            int major, minor, build, revision;
            if (LanraVex.Modules.LanraVexGallery.Common.General.SafeDNNVersion(out major, out minor, out build, out revision))
            {
                // The parts are compared in order, so 7.0.0 fails while 8.1.0 and 7.2.0 pass.
                if (major > 7 || (major == 7 && (minor > 0 || build > 0 || revision >= 1)))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Portal-wide scope: a row needs the given PortalID, and both its ProfileID and GroupID
        /// must be NULL.
        /// </summary>
        public static DataSet Journal_ListForSummary(int PortalID, int ModuleId, int CurrentUserId, string JournalIds)
        {
            // The qualifier goes before every table name so that the query finds the tables under
            // the install's configured prefix.
            string q = ConnectionManager.GetObjectQualifier();
            DataSet dt = new DataSet();

            // When true, each half also drops rows whose journal type UserID is a ProfileID that
            // the current user follows in Social_Following. Under SQL NOT IN rules, a NULL
            // ProfileID in that follow list makes every row drop out.
            bool isFollowingMyself = checkFollowingMyself();

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // The two halves of the UNION are the same query, and UNION removes duplicate
                // rows, so the result is the distinct set of joined rows. The ORDER BY sorts that
                // whole result, highest SocialMediaBoxID first.
                string sqlSelect =
                    @"SELECT *
                FROM " + q + @"LanraVexGallery_SocialMediaBox AS SMB
                INNER JOIN " + q + @"JournalType AS J
                ON SMB.JournalTypeID = J.JournalTypeID
                WHERE J.PortalID = @PortalID AND J.ProfileID IS NULL AND J.GroupID IS NULL "
                    + (isFollowingMyself ? @" AND J.UserID NOT IN (SELECT ProfileID FROM " + q + @"Social_Following WHERE UserID = @CurrentUserId)" : "")
                    + @" UNION "
                    + @"SELECT *
                FROM " + q + @"LanraVexGallery_SocialMediaBox AS SMB
                INNER JOIN " + q + @"JournalType AS J
                ON SMB.JournalTypeID = J.JournalTypeID
                WHERE J.PortalID = @PortalID AND J.ProfileID IS NULL AND J.GroupID IS NULL "
                    + (isFollowingMyself ? @" AND J.UserID NOT IN (SELECT ProfileID FROM " + q + @"Social_Following WHERE UserID = @CurrentUserId)" : "") + @" ORDER BY SMB.SocialMediaBoxID DESC";

                // Values travel as parameters; only the qualifier is spliced into the SQL text.
                SqlCommand cmd = new SqlCommand(sqlSelect, conn);
                cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@ModuleId", System.Data.SqlDbType.Int).Value = ModuleId;
                cmd.Parameters.Add("@CurrentUserId", System.Data.SqlDbType.Int).Value = CurrentUserId;
                cmd.Parameters.Add("@JournalIds", System.Data.SqlDbType.NVarChar, 1000).Value = JournalIds;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                // If the connection is closed, Fill opens it and closes it again afterwards. The
                // rows go into a table named SocialMediaBoxes.
                sda.Fill(dt, "SocialMediaBoxes");
            }

            return dt;
        }

        public static DataSet Journal_ListForProfile(int ProfileId, int PortalID, int ModuleId, int CurrentUserId, string JournalIds)
        {
            string q = ConnectionManager.GetObjectQualifier();
            DataSet dt = new DataSet();
            // The version check and follow filter are the same as in the summary query; only the
            // WHERE scope differs.
            bool isFollowingMyself = checkFollowingMyself();

            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // Both halves of the UNION keep to the given portal.
                string sqlSelect =
                    @"SELECT *
                FROM " + q + @"LanraVexGallery_SocialMediaBox AS SMB
                INNER JOIN " + q + @"JournalType AS J
                ON SMB.JournalTypeID = J.JournalTypeID
                WHERE J.ProfileID = @ProfileId AND J.PortalID = @PortalID AND J.GroupID IS NULL "
                    + (isFollowingMyself ? @" AND J.UserID NOT IN (SELECT ProfileID FROM " + q + @"Social_Following WHERE UserID = @CurrentUserId)" : "")
                    + @" UNION "
                    + @"SELECT *
                FROM " + q + @"LanraVexGallery_SocialMediaBox AS SMB
                INNER JOIN " + q + @"JournalType AS J
                ON SMB.JournalTypeID = J.JournalTypeID
                WHERE J.ProfileID = @ProfileId AND J.PortalID = @PortalID AND J.GroupID IS NULL "
                    + (isFollowingMyself ? @" AND J.UserID NOT IN (SELECT ProfileID FROM " + q + @"Social_Following WHERE UserID = @CurrentUserId)" : "") + @" ORDER BY SMB.SocialMediaBoxID DESC";

                // A row must match this ProfileID and have GroupID NULL, so rows that also carry a
                // group are not returned.
                SqlCommand cmd = new SqlCommand(sqlSelect, conn);
                cmd.Parameters.Add("@ProfileID", System.Data.SqlDbType.Int).Value = ProfileId;
                cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@ModuleId", System.Data.SqlDbType.Int).Value = ModuleId;
                cmd.Parameters.Add("@CurrentUserId", System.Data.SqlDbType.Int).Value = CurrentUserId;
                cmd.Parameters.Add("@JournalIds", System.Data.SqlDbType.NVarChar, 1000).Value = JournalIds;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                // When no rows match, the result holds an empty SocialMediaBoxes table rather than
                // null.
                sda.Fill(dt, "SocialMediaBoxes");
            }

            return dt;
        }


        public static DataSet Journal_ListForGroup(int GroupId, int PortalID, int ModuleId, int CurrentUserId, string JournalIds)
        {
            string q = ConnectionManager.GetObjectQualifier();
            DataSet dt = new DataSet();
            bool isFollowingMyself = checkFollowingMyself();

            // The connection from ConnectionManager is disposed at the end of this block, even if
            // Fill throws.
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                // As with profiles, both halves of the UNION keep to the given portal.
                string sqlSelect =
                    @"SELECT *
                FROM " + q + @"LanraVexGallery_SocialMediaBox AS SMB
                INNER JOIN " + q + @"JournalType AS J
                ON SMB.JournalTypeID = J.JournalTypeID
                WHERE J.GroupId = @GroupId AND J.PortalID = @PortalID AND J.ProfileID IS NULL "
                     + (isFollowingMyself ? @" AND J.UserID NOT IN (SELECT ProfileID FROM " + q + @"Social_Following WHERE UserID = @CurrentUserId)" : "")
                    + @" UNION "
                    + @"SELECT *
                FROM " + q + @"LanraVexGallery_SocialMediaBox AS SMB
                INNER JOIN " + q + @"JournalType AS J
                ON SMB.JournalTypeID = J.JournalTypeID
                WHERE J.GroupId = @GroupId AND J.PortalID = @PortalID AND J.ProfileID IS NULL "
                    + (isFollowingMyself ? @" AND J.UserID NOT IN (SELECT ProfileID FROM " + q + @"Social_Following WHERE UserID = @CurrentUserId)" : "") + @" ORDER BY SMB.SocialMediaBoxID DESC";

                // This mirrors the profile query with the roles swapped: a row must match GroupId
                // and have a NULL ProfileID.
                SqlCommand cmd = new SqlCommand(sqlSelect, conn);
                cmd.Parameters.Add("@GroupID", System.Data.SqlDbType.Int).Value = GroupId;
                cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@ModuleId", System.Data.SqlDbType.Int).Value = ModuleId;
                cmd.Parameters.Add("@CurrentUserId", System.Data.SqlDbType.Int).Value = CurrentUserId;
                cmd.Parameters.Add("@JournalIds", System.Data.SqlDbType.NVarChar, 1000).Value = JournalIds;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt, "SocialMediaBoxes");
            }

            return dt;
        }
    }
}
