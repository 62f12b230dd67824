// Stand-in for DotNetNuke (DNN host): UserProfile over UserProfile and ProfilePropertyDefinition, written from the module's calls.
using System;
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Users
{
    [Serializable]
    public class UserProfile
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public UserProfile()
        {
        }

        public string FirstName
        {
            get { return GetPropertyValue("FirstName"); }
            set { SetProfileProperty("FirstName", value); }
        }

        public string LastName
        {
            get { return GetPropertyValue("LastName"); }
            set { SetProfileProperty("LastName", value); }
        }

        public string PreferredLocale
        {
            get { return GetPropertyValue("PreferredLocale"); }
            set { SetProfileProperty("PreferredLocale", value); }
        }

        public string Photo
        {
            get { return GetPropertyValue("Photo"); }
            set { SetProfileProperty("Photo", value); }
        }

        /// <summary>The property's value, or null when the user has none.</summary>
        public string GetPropertyValue(string propertyName)
        {
            string value;
            return _properties.TryGetValue(propertyName, out value) ? value : null;
        }

        public void SetProfileProperty(string propertyName, string propertyValue)
        {
            _properties[propertyName] = propertyValue;
        }

        /// <summary>The user's profile values: UserProfile rows named by ProfilePropertyDefinition.PropertyName.</summary>
        internal static UserProfile Load(UserInfo user)
        {
            var profile = new UserProfile();
            if (user == null || user.UserID < 0) return profile;
            try
            {
                DataTable rows = HostData.Table(
                    "SELECT d.PropertyName, p.PropertyValue, p.PropertyText FROM {UserProfile} p " +
                    "INNER JOIN {ProfilePropertyDefinition} d ON d.PropertyDefinitionID = p.PropertyDefinitionID " +
                    "WHERE p.UserID = @UserID", "@UserID", user.UserID);
                foreach (DataRow row in rows.Rows)
                {
                    string value = HostData.Str(row, "PropertyValue");
                    if (value == string.Empty) value = HostData.Str(row, "PropertyText");
                    profile._properties[HostData.Str(row, "PropertyName")] = value;
                }
            }
            catch (Exception)
            {
                // No profile tables reachable: an empty profile.
            }
            if (profile.GetPropertyValue("FirstName") == null) profile._properties["FirstName"] = user.FirstName;
            if (profile.GetPropertyValue("LastName") == null) profile._properties["LastName"] = user.LastName;
            return profile;
        }
    }
}
