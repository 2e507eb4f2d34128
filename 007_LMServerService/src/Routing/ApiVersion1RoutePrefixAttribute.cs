using System;
using System.Web.Http;

namespace LMServerService.Routing
{
    // controller level routing prefix attribute that scopes the API to a given version
    // honoring any route prefixes that have been supplied as part of adding the attribute
    internal class ApiVersion1RoutePrefixAttribute : RoutePrefixAttribute
    {
        // base path to v1 of the API should always be this string exactly
        private const string RouteBase = "api/{apiVersion:apiVersionConstraint(v1)}";
        private const string PrefixRouteBase = "api/{apiVersion:apiVersionConstraint(v1)}/";

        /// <summary>
        /// A null or blank prefix gives the bare version base, which avoids a trailing slash;
        /// "licences" gives "api/{apiVersion:...(v1)}/licences".
        /// </summary>
        public ApiVersion1RoutePrefixAttribute(string routePrefix) : base(String.IsNullOrWhiteSpace(routePrefix)
                                                                             ? RouteBase
                                                                             : (PrefixRouteBase + routePrefix))
        {
        }
    }
}
