/*
 * Bridges HttpListener to ASP.NET Web API in one process: Start opens the listener and starts a
 * background accept loop, each accepted request is copied into an HttpRequestMessage and run
 * through the HttpServer built from the configuration, and the response's status, headers and body
 * are copied back before the connection is closed. Stop closes the listener, which ends the accept
 * loop, then disposes the invoker and with it the server. Requests are served concurrently, one
 * task each.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using LMServerService.Logger;

namespace LMServerService
{
    /// <summary>
    /// Serves Web API over HttpListener: each request received on the prefix is handed to the
    /// HttpServer of the configuration and its response is written back.
    /// </summary>
    internal class HttpListenerHost
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly HttpMessageInvoker _invoker;

        public HttpListenerHost(string prefix, HttpConfiguration config)
        {
            _listener.Prefixes.Add(prefix);
            // Passing true lets the invoker dispose the HttpServer when the invoker is disposed in
            // Stop.
            _invoker = new HttpMessageInvoker(new HttpServer(config), true);
        }

        public void Start()
        {
            _listener.Start();
            // The accept loop runs on the thread pool, so Start returns at once.
            Task.Run(() => ListenAsync());
        }

        public void Stop()
        {
            _listener.Close();
            _invoker.Dispose();
        }

        private async Task ListenAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                // Each request gets its own task and is not awaited, so a slow request does not
                // hold up accepting the next one.
                var _ = Task.Run(() => ProcessAsync(context));
            }
        }

        private async Task ProcessAsync(HttpListenerContext context)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url))
                {
                    if (context.Request.HasEntityBody)
                    {
                        request.Content = new StreamContent(context.Request.InputStream);
                    }
                    foreach (string name in context.Request.Headers.AllKeys)
                    {
                        string[] values = context.Request.Headers.GetValues(name);
                        // Content headers such as Content-Type are refused on the request headers,
                        // so they go onto the content instead; when there is no body they are
                        // dropped.
                        if (!request.Headers.TryAddWithoutValidation(name, values) && request.Content != null)
                        {
                            request.Content.Headers.TryAddWithoutValidation(name, values);
                        }
                    }

                    using (HttpResponseMessage response = await _invoker.SendAsync(request, CancellationToken.None))
                    {
                        context.Response.StatusCode = (int)response.StatusCode;
                        context.Response.StatusDescription = response.ReasonPhrase ?? string.Empty;
                        foreach (var header in response.Headers)
                        {
                            context.Response.Headers.Add(header.Key, string.Join(",", header.Value));
                        }
                        if (response.Content != null)
                        {
                            byte[] body = await response.Content.ReadAsByteArrayAsync();
                            // Content-Length is skipped because ContentLength64 below sets it from
                            // the buffered body.
                            foreach (var header in response.Content.Headers.Where(h => h.Key != "Content-Length"))
                            {
                                context.Response.Headers.Add(header.Key, string.Join(",", header.Value));
                            }
                            context.Response.ContentLength64 = body.Length;
                            await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PrilaRiaLogger.Instance.log?.Error(ex, "[HttpListenerHost] Error serving {0}", context.Request.Url);
                // Setting the status can throw once headers have been sent, so that error is
                // swallowed.
                try { context.Response.StatusCode = (int)HttpStatusCode.InternalServerError; } catch { }
            }
            finally
            {
                // Close ends the response in every case, success or failure, releasing the
                // connection.
                try { context.Response.Close(); } catch { }
            }
        }
    }
}
