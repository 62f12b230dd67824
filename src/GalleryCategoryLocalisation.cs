/*
 * Holds one locale's title and description for a gallery category as a plain mutable object:
 * private fields behind getters and setters, with no logic of its own.
 */
using DotNetNuke.Entities.Host;
using System.Web;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using System.IO.Compression;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Portals;

namespace LanraVex.Modules.LanraVexGallery {
    public class GalleryCategoryLocalisation {
        private string localeCode;
        private string localeString;
        private string title;
        private string description;

        /// <summary>
        /// The constructor leaves LocaleCode and LocaleString null until they are assigned.
        /// </summary>
        public string LocaleCode {
            get {
                return localeCode;   
            }
            set
            {
                localeCode = value;
            }
        }

        public string LocaleString {
            get {
                return localeString;   
            }
            set
            {
                localeString = value;
            }
        }

        public string Title {
            get {
                return title;   
            }
            set
            {
                title = value;
            }
        }

        public string Description {
            get {
                return description;   
            }
            set
            {
                description = value;
            }
        }

        /// <summary>
        /// Title and Description start as empty strings, so readers get a non-null value even when
        /// no localised text was set.
        /// </summary>
        public GalleryCategoryLocalisation()
        {
            title = string.Empty;
            description = string.Empty;
        }

    }
}
