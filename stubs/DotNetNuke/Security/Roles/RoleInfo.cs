// Stand-in for DotNetNuke (DNN host): RoleInfo, written from the module's calls.
using System;
using System.Data;
using DotNetNuke.Data;

namespace DotNetNuke.Security.Roles
{
    [Serializable]
    public class RoleInfo
    {
        public int RoleID { get; set; }
        public string RoleName { get; set; }

        internal static RoleInfo FromRow(DataRow row)
        {
            return new RoleInfo
            {
                RoleID = HostData.Int(row, "RoleID"),
                RoleName = HostData.Str(row, "RoleName")
            };
        }
    }
}
