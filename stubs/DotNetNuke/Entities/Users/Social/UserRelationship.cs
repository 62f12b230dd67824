// Stand-in for DotNetNuke (DNN host): user relationships (friends, followers) over the Relationships and
// UserRelationships tables, written from the module's calls.
using System;
using System.Data;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;

namespace DotNetNuke.Entities.Users.Social
{
    public enum RelationshipStatus
    {
        /// <summary>
        /// DNN's RelationshipStatus also has None = 0, which this stub lacks, so a row read as 0
        /// (the default FromRow passes for Status) becomes an unnamed value here.
        /// </summary>
        Pending = 1,
        Accepted = 2
    }

    /// <summary>The kinds of relationship; their ids are the RelationshipTypeID of a Relationships row.</summary>
    public enum DefaultRelationshipTypes
    {
        Friends = 1,
        Followers = 2
    }

    /// <summary>One relationship between two users: UserId initiated it.</summary>
    [Serializable]
    public class UserRelationship
    {
        /// <summary>
        /// Unlike DNN's UserRelationship, this stub has no RelatedUserId property, so the other
        /// user of a row cannot be read from the object, though the queries filter on the
        /// RelatedUserID column.
        /// </summary>
        public int UserRelationshipId { get; set; }
        public int UserId { get; set; }
        public int RelationshipId { get; set; }
        public RelationshipStatus Status { get; set; }
        public int CreatedByUserID { get; set; }

        internal static UserRelationship FromRow(DataRow row)
        {
            return new UserRelationship
            {
                UserRelationshipId = HostData.Int(row, "UserRelationshipID"),
                UserId = HostData.Int(row, "UserID"),
                RelationshipId = HostData.Int(row, "RelationshipID"),
                Status = (RelationshipStatus)HostData.Int(row, "Status", 0),
                CreatedByUserID = HostData.Int(row, "CreatedByUserID")
            };
        }
    }

    public interface IRelationshipController
    {
        /// <summary>The friendship between the two users, whoever asked for it; null when none.</summary>
        UserRelationship GetFriendRelationship(UserInfo initiatingUser, UserInfo targetUser);

        /// <summary>The row in which targetUser follows initiatingUser; null when none.</summary>
        UserRelationship GetFollowingRelationship(UserInfo initiatingUser, UserInfo targetUser);
    }

    public class RelationshipController : ServiceLocator<IRelationshipController, RelationshipController>, IRelationshipController
    {
        public UserRelationship GetFriendRelationship(UserInfo initiatingUser, UserInfo targetUser)
        {
            if (initiatingUser == null || targetUser == null) return null;
            int relationshipId = RelationshipId(DefaultRelationshipTypes.Friends, initiatingUser);
            DataRow row = HostData.Row(
                "SELECT * FROM {UserRelationships} WHERE RelationshipID = @RelationshipID AND " +
                "((UserID = @UserA AND RelatedUserID = @UserB) OR (UserID = @UserB AND RelatedUserID = @UserA))",
                "@RelationshipID", relationshipId, "@UserA", initiatingUser.UserID, "@UserB", targetUser.UserID);
            return row == null ? null : UserRelationship.FromRow(row);
        }

        public UserRelationship GetFollowingRelationship(UserInfo initiatingUser, UserInfo targetUser)
        {
            if (initiatingUser == null || targetUser == null) return null;
            return GetDirected(DefaultRelationshipTypes.Followers, targetUser.UserID, initiatingUser.UserID, initiatingUser);
        }

        internal static UserRelationship GetDirected(DefaultRelationshipTypes type, int userId, int relatedUserId, UserInfo portalUser)
        {
            DataRow row = HostData.Row(
                "SELECT * FROM {UserRelationships} WHERE RelationshipID = @RelationshipID AND UserID = @UserID AND RelatedUserID = @RelatedUserID",
                "@RelationshipID", RelationshipId(type, portalUser), "@UserID", userId, "@RelatedUserID", relatedUserId);
            return row == null ? null : UserRelationship.FromRow(row);
        }

        /// <summary>The portal's Relationships row of that type (not a user's own list); the type id when none.</summary>
        internal static int RelationshipId(DefaultRelationshipTypes type, UserInfo portalUser)
        {
            PortalSettings settings = PortalSettings.Current;
            int portalId = settings != null ? settings.PortalId : (portalUser != null ? portalUser.PortalID : -1);
            object id = HostData.Scalar(
                "SELECT MIN(RelationshipID) FROM {Relationships} WHERE RelationshipTypeID = @TypeID AND (PortalID = @PortalID OR PortalID IS NULL OR PortalID = -1) AND (UserID IS NULL OR UserID = -1)",
                "@TypeID", (int)type, "@PortalID", portalId);
            return id == null ? (int)type : Convert.ToInt32(id);
        }

        internal static void Add(DefaultRelationshipTypes type, UserInfo user, UserInfo relatedUser, RelationshipStatus status)
        {
            DateTime now = DateTime.Now;
            HostData.Execute(
                "INSERT INTO {UserRelationships} (UserID, RelatedUserID, RelationshipID, Status, CreatedByUserID, CreatedOnDate, LastModifiedByUserID, LastModifiedOnDate) " +
                "VALUES (@UserID, @RelatedUserID, @RelationshipID, @Status, @UserID, @Now, @UserID, @Now)",
                "@UserID", user.UserID, "@RelatedUserID", relatedUser.UserID, "@RelationshipID", RelationshipId(type, user), "@Status", (int)status, "@Now", now);
        }

        internal static void SetStatus(UserRelationship relationship, RelationshipStatus status, UserInfo byUser)
        {
            HostData.Execute("UPDATE {UserRelationships} SET Status = @Status, LastModifiedByUserID = @By, LastModifiedOnDate = @Now WHERE UserRelationshipID = @ID",
                "@Status", (int)status, "@By", byUser.UserID, "@Now", DateTime.Now, "@ID", relationship.UserRelationshipId);
        }

        internal static void Delete(UserRelationship relationship)
        {
            HostData.Execute("DELETE FROM {UserRelationships} WHERE UserRelationshipID = @ID", "@ID", relationship.UserRelationshipId);
        }
    }

    public interface IFriendsController
    {
        void AddFriend(UserInfo targetUser);
        void AcceptFriend(UserInfo targetUser);
        void DeleteFriend(UserInfo targetUser);
    }

    /// <summary>Friendships of the current user (UserController.GetCurrentUserInfo()).</summary>
    public class FriendsController : ServiceLocator<IFriendsController, FriendsController>, IFriendsController
    {
        /// <summary>Asks targetUser for friendship: a Pending row from the current user, unless one exists.</summary>
        public void AddFriend(UserInfo targetUser)
        {
            // This stub only writes the UserRelationships row. DNN's FriendsController also sends
            // the target user a friend-request notification, which is never sent here.
            UserInfo user = UserController.GetCurrentUserInfo();
            if (user.UserID < 0 || targetUser == null || targetUser.UserID == user.UserID) return;
            UserRelationship existing = new RelationshipController().GetFriendRelationship(user, targetUser);
            if (existing == null)
            {
                RelationshipController.Add(DefaultRelationshipTypes.Friends, user, targetUser, RelationshipStatus.Pending);
            }
            else if (existing.Status == RelationshipStatus.Pending && existing.UserId == targetUser.UserID)
            {
                RelationshipController.SetStatus(existing, RelationshipStatus.Accepted, user);
            }
        }

        /// <summary>Accepts targetUser's pending request to the current user.</summary>
        public void AcceptFriend(UserInfo targetUser)
        {
            UserInfo user = UserController.GetCurrentUserInfo();
            if (user.UserID < 0 || targetUser == null) return;
            UserRelationship existing = new RelationshipController().GetFriendRelationship(user, targetUser);
            if (existing != null && existing.Status != RelationshipStatus.Accepted)
            {
                RelationshipController.SetStatus(existing, RelationshipStatus.Accepted, user);
            }
        }

        public void DeleteFriend(UserInfo targetUser)
        {
            UserInfo user = UserController.GetCurrentUserInfo();
            if (user.UserID < 0 || targetUser == null) return;
            UserRelationship existing = new RelationshipController().GetFriendRelationship(user, targetUser);
            if (existing != null) RelationshipController.Delete(existing);
        }
    }

    public interface IFollowersController
    {
        void FollowUser(UserInfo targetUser);
        void UnFollowUser(UserInfo targetUser);
    }

    /// <summary>Follows of the current user (UserController.GetCurrentUserInfo()).</summary>
    public class FollowersController : ServiceLocator<IFollowersController, FollowersController>, IFollowersController
    {
        public void FollowUser(UserInfo targetUser)
        {
            // As with AddFriend, this stub only inserts the row. DNN's FollowersController also
            // sends a follower notification to the target user, which this stub does not send.
            UserInfo user = UserController.GetCurrentUserInfo();
            if (user.UserID < 0 || targetUser == null || targetUser.UserID == user.UserID) return;
            if (RelationshipController.GetDirected(DefaultRelationshipTypes.Followers, user.UserID, targetUser.UserID, user) == null)
            {
                RelationshipController.Add(DefaultRelationshipTypes.Followers, user, targetUser, RelationshipStatus.Accepted);
            }
        }

        public void UnFollowUser(UserInfo targetUser)
        {
            UserInfo user = UserController.GetCurrentUserInfo();
            if (user.UserID < 0 || targetUser == null) return;
            UserRelationship existing = RelationshipController.GetDirected(DefaultRelationshipTypes.Followers, user.UserID, targetUser.UserID, user);
            if (existing != null) RelationshipController.Delete(existing);
        }
    }
}
