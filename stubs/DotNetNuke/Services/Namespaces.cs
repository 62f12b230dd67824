// Stand-in for DotNetNuke (DNN host): the Services namespaces that src/ names in `using` lines but takes no type from, written from the module's calls.
// Each holds only an internal marker so that the `using` line resolves; nothing in src calls into them.
namespace DotNetNuke.Services { internal class ServicesNamespace { } }
namespace DotNetNuke.Services.Authentication { internal class AuthenticationNamespace { } }
namespace DotNetNuke.Services.Cache { internal class CacheNamespace { } }
namespace DotNetNuke.Services.ClientCapability { internal class ClientCapabilityNamespace { } }
namespace DotNetNuke.Services.Exceptions { internal class ExceptionsNamespace { } }
namespace DotNetNuke.Services.FileSystem { internal class FileSystemNamespace { } }
namespace DotNetNuke.Services.FileManagement { internal class FileManagementNamespace { } }
namespace DotNetNuke.Services.Images { internal class ImagesNamespace { } }
namespace DotNetNuke.Services.Mail { internal class MailNamespace { } }
namespace DotNetNuke.Services.Sitemap { internal class SitemapNamespace { } }
namespace DotNetNuke.Services.Social { internal class SocialNamespace { } }
namespace DotNetNuke.Services.Social.Internal { internal class SocialInternalNamespace { } }
namespace DotNetNuke.Services.Social.Messaging { internal class MessagingNamespace { } }
namespace DotNetNuke.Services.Social.Messaging.Internal.Views { internal class MessagingViewsNamespace { } }
namespace DotNetNuke.Services.Tokens { internal class ServicesTokensNamespace { } }
