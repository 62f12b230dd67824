// Stand-in for DotNetNuke (DNN host): Roles.Internal namespace, written from the module's calls.
using DotNetNuke.Framework;

namespace DotNetNuke.Security.Roles.Internal
{
    /// <summary>The role controller as reached through the internal namespace.</summary>
    public class TestableRoleController : ServiceLocator<IRoleController, TestableRoleController>
    {
        protected override System.Func<IRoleController> GetFactory()
        {
            return () => new RoleController();
        }
    }
}
