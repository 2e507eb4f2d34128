/*
 * A Web API route constraint that passes only when the named route value equals one allowed
 * version string, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http.Routing;

namespace LMServerService.Routing
{
    internal class ApiVersionConstraint : IHttpRouteConstraint
    {
        public ApiVersionConstraint(string allowedVersion)
        {
            // The allowed version is lower-cased once here, so Match only has to lower the
            // incoming value. A null allowedVersion throws at construction.
            AllowedVersion = allowedVersion.ToLowerInvariant();
        }

        public string AllowedVersion { get; private set; }

        public bool Match(HttpRequestMessage request, IHttpRoute route, string parameterName,
            IDictionary<string, object> values, HttpRouteDirection routeDirection)
        {
            object value;
            // Example: AllowedVersion "v1" with route value "V1" gives true. A missing or null
            // value gives false.
            return values.TryGetValue(parameterName, out value) && value != null &&
                   AllowedVersion.Equals(value.ToString().ToLowerInvariant());
        }
    }
}
