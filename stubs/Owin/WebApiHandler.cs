// Stand-in for the Web API Owin glue (package Microsoft.AspNet.WebApi.Owin): hands an HttpListener request to
// Web API's own HttpServer and writes its answer back.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Hosting;

namespace Owin
{
    internal class WebApiHandler : IDisposable
    {
        private readonly HttpMessageInvoker invoker;

        public WebApiHandler(HttpConfiguration configuration)
        {
            invoker = new HttpMessageInvoker(new HttpServer(configuration), true);
        }

        public async Task<bool> Answer(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            using (var request = new HttpRequestMessage(new HttpMethod(req.HttpMethod), req.Url))
            {
                request.Content = new StreamContent(req.InputStream);
                foreach (string name in req.Headers.AllKeys)
                {
                    if (!request.Headers.TryAddWithoutValidation(name, req.Headers[name]) && request.Content != null)
                        request.Content.Headers.TryAddWithoutValidation(name, req.Headers[name]);
                }
                request.Properties[HttpPropertyKeys.IsLocalKey] = new Lazy<bool>(() => req.IsLocal);

                using (HttpResponseMessage response = await invoker.SendAsync(request, CancellationToken.None))
                {
                    HttpListenerResponse res = context.Response;
                    res.StatusCode = (int)response.StatusCode;
                    if (response.ReasonPhrase != null)
                        res.StatusDescription = response.ReasonPhrase;
                    foreach (var header in response.Headers.Where(h => h.Key != "Transfer-Encoding"))
                        foreach (string value in header.Value)
                            res.AppendHeader(header.Key, value);

                    byte[] body = new byte[0];
                    if (response.Content != null)
                    {
                        body = await response.Content.ReadAsByteArrayAsync();
                        foreach (var header in response.Content.Headers.Where(h => h.Key != "Content-Length"))
                            foreach (string value in header.Value)
                                res.AppendHeader(header.Key, value);
                    }
                    res.ContentLength64 = body.Length;
                    if (req.HttpMethod != "HEAD")
                        await res.OutputStream.WriteAsync(body, 0, body.Length);
                    res.Close();
                }
            }
            // This always returns true, so handlers added after Web API never get a request, while
            // the package's adapter passes a 404 for an unmatched route on to the next middleware.
            return true;
        }

        public void Dispose()
        {
            invoker.Dispose();
        }
    }
}
