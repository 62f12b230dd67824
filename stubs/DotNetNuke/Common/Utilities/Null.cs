// Stand-in for DotNetNuke (DNN host): Null, written from the module's calls.
using System;

namespace DotNetNuke.Common.Utilities
{
    /// <summary>The "no value" markers DNN uses for value types.</summary>
    public class Null
    {
        public const int NullInteger = -1;
        public const short NullShort = -1;
        public const byte NullByte = 255;
        public const float NullSingle = float.MinValue;
        public const double NullDouble = double.MinValue;
        public const decimal NullDecimal = decimal.MinValue;
        public const bool NullBoolean = false;
        public static readonly DateTime NullDate = DateTime.MinValue;
        public static readonly Guid NullGuid = Guid.Empty;
        public const string NullString = "";

        public static bool IsNull(object value)
        {
            if (value == null || value == DBNull.Value) return true;
            if (value is int) return (int)value == NullInteger;
            if (value is short) return (short)value == NullShort;
            if (value is DateTime) return (DateTime)value == NullDate;
            if (value is Guid) return (Guid)value == NullGuid;
            if (value is string) return (string)value == NullString;
            return false;
        }
    }
}
