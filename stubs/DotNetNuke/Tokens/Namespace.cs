// Stand-in for DotNetNuke (DNN host): the DotNetNuke.Tokens namespace, which src/ names in a `using` line but takes no type from.
namespace DotNetNuke.Tokens { internal class TokensNamespace { } }
