// Stand-in for the extension methods UseWebApi (package Microsoft.AspNet.WebApi.Owin) and UseFileServer
// (package Microsoft.Owin.StaticFiles), both in namespace Owin.
using System.Web.Http;
using Microsoft.Owin.StaticFiles;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            // Any IAppBuilder other than this stub's AppBuilder fails this cast, unlike the
            // package's extension methods.
            var builder = (AppBuilder)app;
            var handler = new WebApiHandler(configuration);
            builder.Handlers.Add(handler.Answer);
            builder.Disposables.Add(handler);
            return app;
        }
    }

    public static class FileServerExtensions
    {
        public static IAppBuilder UseFileServer(this IAppBuilder app, FileServerOptions options)
        {
            ((AppBuilder)app).Handlers.Add(new FileServer(options).Answer);
            return app;
        }
    }
}
