// Stand-in for Microsoft.Owin.Hosting.WebApp (packages Microsoft.Owin.Hosting + Microsoft.Owin.Host.HttpListener):
// runs a startup class's Configuration(IAppBuilder) and serves its handlers on a System.Net.HttpListener.
using System;
using System.Net;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    /// <summary>
    /// Unlike Katana, which builds an OWIN middleware pipeline, this stub calls TStartup's instance
    /// Configuration method to fill a list of handlers, then serves each HttpListener request by
    /// asking them in order, with 404 when none answers and 500 when one throws.
    /// </summary>
    public static class WebApp
    {
        // url is an HttpListener prefix, e.g. "http://+:9001/", "http://*:8080/" or "http://127.0.0.1:8080/".
        public static IDisposable Start<TStartup>(string url)
        {
            var host = new ListenerHost(url);
            object startup = Activator.CreateInstance(typeof(TStartup));
            var configuration = (Action<IAppBuilder>)Delegate.CreateDelegate(typeof(Action<IAppBuilder>), startup, "Configuration");
            configuration(host.App);
            host.Start();
            return host;
        }
    }

    internal class ListenerHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public ListenerHost(string url)
        {
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            App.Properties[typeof(HttpListener).FullName] = listener;
        }

        public AppBuilder App { get; } = new AppBuilder();

        public void Start()
        {
            listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                var unused = Task.Run(() => Answer(context));
            }
        }

        private async Task Answer(HttpListenerContext context)
        {
            try
            {
                foreach (var handler in App.Handlers)
                {
                    if (await handler(context))
                        return;
                }
                context.Response.StatusCode = 404;
                context.Response.Close();
            }
            catch (Exception)
            {
                try
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
            foreach (IDisposable disposable in App.Disposables)
                disposable.Dispose();
        }
    }
}
