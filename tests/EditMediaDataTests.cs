using Xunit;

namespace LanraVexGallery.Tests
{
    public class EditMediaDataTests
    {
        const string Handler = "/DesktopModules/LanraVexGallery/Services/EditMediaData.ashx";

        [Fact]
        public void GateRefusesUnknownCommandBadModuleAndAnonymousUser()
        {
            Assert.Contains("Unsupported command", Site.As("admin").Get(Handler + "?command=Nope&moduleId=10"));
            Assert.Contains("No module id", Site.As("admin").Get(Handler + "?command=GetMediaData&moduleId=x"));
            Assert.Contains("must be logged in", Site.As(null).Get(Handler + "?command=GetMediaData&moduleId=10"));
        }
    }
}
