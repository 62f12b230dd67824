using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Builds a gallery module's preset export as one XML-like string: settings, gallery ids,
    /// category ids, optional lightbox settings, permissions and theme.
    /// </summary>
    public class GravityPresetController
    {

        /// <summary>
        /// Serializes any object through XmlSerializer with no namespace declarations and no XML
        /// declaration. This lets several serialized fragments be concatenated into one document.
        /// </summary>
        public static string SerializeToString(object value)
        {
          
            // create an empty namespace so we don't get the extra ns in xml
            System.Xml.Serialization.XmlSerializerNamespaces ns = new System.Xml.Serialization.XmlSerializerNamespaces(new[] { System.Xml.XmlQualifiedName.Empty });

            // build the serializer    
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(value.GetType());

            // set the xml writer settings
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.Indent = true;
            // Without this, each fragment would begin with its own <?xml?> declaration, which is
            // not allowed in the middle of the combined export.
            settings.OmitXmlDeclaration = true;

            // create a writer instance
            using (var stream = new System.IO.StringWriter())
            {
                // decorate our writer
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(stream, settings))
                {
                    // serailize tot he writer
                    serializer.Serialize(writer, value, ns);

                    // return the xml
                    return stream.ToString();
                }
            }
         
        }
        /// <summary>
        /// The fragments are appended in a fixed order: comments, module settings, galleries,
        /// categories, lightbox settings, permissions and theme. Any reader of this export expects
        /// that order.
        /// </summary>
        public static StringBuilder CreateGravityPresetXML(PortalSettings portalSettings, GravityGallerySettings gravitySettings)
        {
            // create a stringbuilder for our output
            StringBuilder SB = new StringBuilder();

            // dump any instance specific settings
            SB.Append("<!-- Instance Specific Gallery Settings Go Here (ex. GalleryID) -->");                
            SB.Append("<!-- Gallery Settings -->");
            SB.Append(SerializeToString(gravitySettings));
            
            // list of exportable galleries that weren't defined as instance specific

            // dummy first element
            string galleryData = "<int>0</int>";

            // iterate over
            DataSet GPDS = DataAcess.GetModuleGalleries(gravitySettings.ModuleID);
            // Each GalleryID is appended after the dummy <int>0</int> element as its own <int>
            // element, inside one ArrayOfInt element.
            foreach (DataRow R in GPDS.Tables[0].Rows)
            {
                // add each gallery  to the export
                galleryData += "<int>" + R["GalleryID"].ToString() + "</int>";
            }
            SB.Append("<ArrayOfInt>" + galleryData + "</ArrayOfInt>");


            // list of exportable categories that weren't defined as instance specific

            DataSet GPDS2 = DataAcess.GetModuleCategories(gravitySettings.ModuleID);

            // dummy first element
            string categoryData = "<int>0</int>";


            // iterate over 
            foreach (DataRow R in GPDS2.Tables[0].Rows)
            {
                // add each category to the export
                categoryData += "<int>" + R["CategoryID"].ToString() + "</int>";
            }
            SB.Append("<ArrayOfInt>" + categoryData + "</ArrayOfInt>");


            // Lightbox settings are exported only when the lightbox type is SocialMediaBox, so
            // other exports have no such fragment.
            SmbSettings SMBS;

            if (gravitySettings.LightboxType == LightBoxType.SocialMediaBox)
            {
                SMBS = SocialMediaBoxController.GetSmbSettings(portalSettings.PortalId, gravitySettings.ModuleID);
                SB.Append( SerializeToString(SMBS));
            }
            SB.Append("<!-- Permission Export would start here but is not enabled in this version -->");

            // get permissions from the module export to preset


            System.Data.DataSet RS = LanraVex.Modules.LanraVexGallery.PermissionsDB.GetRolePermissionsSettings(portalSettings.PortalId, gravitySettings.ModuleID);

            // The role-permission DataSet is serialized as a whole, including its schema.
            SB.Append("<RolesAndPermissionsData><RolesPermissions>" + SerializeToString(RS) + "</RolesPermissions></RolesAndPermissionsData>");

            SB.Append("<!-- Include Theme Settings Path -->");
            SB.Append("<!-- Note only Instance Specific Theme settings are currently supported -->");

            // The viewer control and the portal GUID are inserted without XML escaping, so
            // characters such as < or & in them would end up in the output unchanged.
            SB.Append("<Theme><string>" + DataAcess.SelectSettingViewerControl(portalSettings.PortalId, gravitySettings.ModuleID) + "</string>");
            SB.Append("<string>" + portalSettings.GUID + "</string></Theme>");


            SB.Append("<!-- End Export -->");
            return SB;
        }
    }
}
