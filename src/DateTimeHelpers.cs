/*
 * Converts times between UTC and a portal's configured time zone, and between DateTime values and
 * whole seconds since the Unix epoch; the epoch's Kind is chosen by the caller and defaults to
 * UTC.
 */
using System;
using System.Web;
using DotNetNuke.Entities.Portals;

namespace LanraVex.Modules.LanraVexGallery
{
    public class DateTimeHelpers
    {
        public static DateTime GetTimeFromUtc(DateTime oDateTime, PortalSettings portalSettings)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(oDateTime), portalSettings.TimeZone);
        }
        public static DateTime ConvertDateTimeToUTC(DateTime dateTime, PortalSettings portalsettings)
        {
            return TimeZoneInfo.ConvertTimeToUtc(dateTime, portalsettings.TimeZone);
        }
        public static double ToTimestamp(DateTime date)
        {
            return ToTimestamp(date, DateTimeKind.Utc);
        }
        public static double ToTimestamp(DateTime date, DateTimeKind dateTimeKind)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0, dateTimeKind);
            // Subtracting DateTime values compares ticks and ignores Kind, so the date must
            // already be on the epoch's clock. Floor drops fractions toward negative infinity: 1.9
            // seconds gives 1, and -0.5 gives -1.
            return Math.Floor((date - epoch).TotalSeconds);
        }
        public static DateTime FromTimestamp(double timestamp)
        {
            return FromTimestamp(timestamp, DateTimeKind.Utc);
        }
        public static DateTime FromTimestamp(double timestamp, DateTimeKind dateTimeKind)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0, dateTimeKind);
            // The result takes its Kind from the epoch, so FromTimestamp(0) returns the epoch
            // marked as UTC.
            return epoch.AddSeconds(timestamp);
        }
    }
}
