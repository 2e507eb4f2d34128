// Stand-in for the OWIN abstractions (Owin.IAppBuilder) and the app-builder extensions of Microsoft.Owin.Cors
// (UseCors) and Microsoft.AspNet.SignalR (MapSignalR), which NuGet does not serve here. Only what the product calls.
using System.Collections.Generic;
using Microsoft.AspNet.SignalR;
using Microsoft.Owin.Cors;

namespace Owin
{
    /// <summary>
    /// Collects what a startup class configures; WebApp.Start serves it.
    /// </summary>
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    internal class AppBuilder : IAppBuilder
    {
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }

    public static class CorsExtensions
    {
        /// <summary>
        /// Accepted; the edges' .NET client sends no cross-origin requests.
        /// </summary>
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app;
        }
    }

    public static class OwinExtensions
    {
        /// <summary>
        /// Serves every Hub class of the loaded assemblies at the default path "/signalr".
        /// </summary>
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            app.Properties["signalr.Server"] = new HubServer("/signalr");
            return app;
        }
    }
}

namespace Microsoft.Owin.Cors
{
    /// <summary>
    /// Stand-in for Microsoft.Owin.Cors.CorsOptions: AllowAll, which UseCors accepts (origins are not checked).
    /// </summary>
    public class CorsOptions
    {
        public static readonly CorsOptions AllowAll = new CorsOptions();
    }
}
