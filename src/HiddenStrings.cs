// Stand-in for an obfuscator's string table and start-up stub. The calls below
// (ProtectedStrings.Get, StringTable.Get, QKNelhCHb4dSwiyVMA.Gt5sXFukE4 and
// d7Uv8w78EMAEsvh6jN.C8GpwD7zasiMs) read strings that an obfuscator moved out of the
// code into its own encrypted table. That table is not part of this source, so this file
// only keeps the called signatures: it holds no strings, every lookup returns null and the
// start-up stub does nothing. A job that needs one of these strings is blocked by it.

namespace LanraVex.Core
{
    /// <summary>Obfuscator's string table (not in this source): returns null.</summary>
    public static class ProtectedStrings
    {
        public static string Get(int id)
        {
            return null;
        }
    }
}

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>Obfuscator's string table (not in this source): returns null.</summary>
    public static class StringTable
    {
        public static string Get(int id)
        {
            return null;
        }
    }
}

namespace da9ppXZmLtJx6BPDX4
{
    /// <summary>Obfuscator's string table (not in this source): returns null.</summary>
    public static class QKNelhCHb4dSwiyVMA
    {
        public static string Gt5sXFukE4(int id)
        {
            return null;
        }
    }
}

namespace CJSUD5kV1lPxc1ZDAx
{
    /// <summary>Obfuscator's start-up stub (not in this source): does nothing.</summary>
    public static class d7Uv8w78EMAEsvh6jN
    {
        public static void C8GpwD7zasiMs()
        {
        }
    }
}
