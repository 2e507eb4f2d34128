// Stand-in for Microsoft.Owin.Hosting (OWIN self-host over HttpListener), which NuGet does not serve here.
// WebApp.Start<T>(url) runs T.Configuration(IAppBuilder) and serves what it mapped until disposed.
using System;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string url)
        {
            var app = new AppBuilder();
            object startup = Activator.CreateInstance(typeof(TStartup), true);
            MethodInfo configuration = typeof(TStartup).GetMethod("Configuration", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IAppBuilder) }, null);
            if (configuration == null)
            {
                throw new MissingMethodException(typeof(TStartup).FullName, "Configuration");
            }
            configuration.Invoke(startup, new object[] { app });
            return new SelfHost(url, app);
        }
    }

    internal class SelfHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly HubServer hubServer;

        public SelfHost(string url, AppBuilder app)
        {
            object value;
            app.Properties.TryGetValue("signalr.Server", out value);
            hubServer = value as HubServer;

            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "OwinSelfHost" }.Start();
        }

        private void Accept()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                // Only the hub server that MapSignalR stored is served, so anything else a startup
                // would add to the real Katana pipeline never runs, and those requests get 404.
                if (hubServer == null || !hubServer.Handle(context))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                try { context.Response.Abort(); } catch (Exception) { }
            }
        }

        public void Dispose()
        {
            hubServer?.CloseAll();
            listener.Close();
        }
    }
}
