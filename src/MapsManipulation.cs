/*
 * Converts a degrees/minutes/seconds coordinate into signed decimal degrees.
 */
using System;
using System.Data.SqlClient;
using System.Web.UI.HtmlControls;

namespace LanraVex.Modules.LanraVexGallery
{
    public  class MapsManipulation
    {
        public static float ConvertDegreeAngleToDouble(double degrees, double minutes, double seconds, string reference)
        {
            // For example, 40, 30 and 36 give 40 + 0.5 + 0.01 = 40.51.
            float dDegrees = (float)(degrees + (minutes / 60) + (seconds / 3600));
            // "W" and "S" in either case make the value negative, and any other reference leaves
            // it positive.
            if (reference.ToLower() == "w" || reference.ToLower() == "s")
            {
                dDegrees = -dDegrees;
            }

            return dDegrees;
        }
    }
}
