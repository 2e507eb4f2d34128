using System.Web.Http;
using System.Web.Http.Routing;
using LMServerService.Routing;

namespace LMServerService
{
    /// <summary>
    /// Builds the Web API configuration of the server: virtual root /lms, the route constraints and
    /// the attribute routes of the controllers.
    /// </summary>
    public class StartUp
    {
        public const string VirtualPathRoot = "/lms";

        public static HttpConfiguration CreateConfiguration()
        {
            var config = new HttpConfiguration(new HttpRouteCollection(VirtualPathRoot));

            var constraintResolver = new DefaultInlineConstraintResolver();
            constraintResolver.ConstraintMap.Add("apiVersionConstraint", typeof(ApiVersionConstraint));
            constraintResolver.ConstraintMap.Add("alphanum", typeof(AlphanumericConstraint));
            config.MapHttpAttributeRoutes(constraintResolver);

            config.EnsureInitialized();
            return config;
        }
    }
}
