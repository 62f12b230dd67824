using LanraVex.Modules.LanraVexGallery.Services;
using Xunit;

namespace LanraVexGallery.Tests
{
    public class EditMediaDataTests
    {
        [Fact]
        public void GateRefusesUnknownCommandMissingModuleAndAnonymousUser()
        {
            Assert.Contains("Unsupported command", HandlerCall.Run(() => new EditMediaData(), "Services/EditMediaData.ashx", "command=Nope&moduleId=1"));
            Assert.Contains("No module id", HandlerCall.Run(() => new EditMediaData(), "Services/EditMediaData.ashx", "command=GetMediaData&moduleId=x"));
            Assert.Contains("portal settings were not found", HandlerCall.Run(() => new EditMediaData(), "Services/EditMediaData.ashx", "command=GetMediaData&moduleId=1"));
        }
    }
}
