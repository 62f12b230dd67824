/*
 * Declares an internal ModuleInitializer with an empty static Initialize method and a static flag.
 */
namespace Startup
{
internal class ModuleInitializer {
  internal static void Initialize(){}private static bool initialized;
}
}
