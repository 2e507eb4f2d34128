/*
 * A Web API route constraint that accepts a route only when the named parameter is present and not
 * null, and its whole string form matches a fixed character pattern.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http.Routing;

namespace LMServerService.Routing
{
    internal class AlphanumericConstraint : IHttpRouteConstraint
    {
        public bool Match(HttpRequestMessage request, IHttpRoute route, string parameterName,
            IDictionary<string, object> values, HttpRouteDirection routeDirection)
        {
            object value;
            // A missing key or a null value rejects the route. Otherwise the value is converted to
            // a string, and the pattern is anchored with ^ and $, so every character must match.
            if (values.TryGetValue(parameterName, out value) && value != null)
            {
                if (!values.TryGetValue(parameterName, out value) || value == null)
                    return false;
                else
                    return Regex.Match(Convert.ToString(value), @"^[a-zA-Z\d-_]+$").Success;
            }
            else
            {
                return false;
            }
        }
    }
}
