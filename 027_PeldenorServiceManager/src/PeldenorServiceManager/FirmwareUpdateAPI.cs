/*
 * Sets up an OWIN pipeline that serves files from a local firmware folder and hands all other
 * requests to Web API controllers. The HttpListener picks an authentication scheme for each
 * request. A path that maps to an existing file (not a directory) in that folder is allowed
 * anonymously, and everything else needs Windows authentication. The file server is registered
 * before Web API, so static files are tried first.
 */
using System.Net;
using System.Web.Http;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Owin;
namespace Peldenor.Infrastructure.ServiceManager
{
    public class FirmwareUpdateAPI
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            var config = new HttpConfiguration();

            config.Routes.MapHttpRoute("FirmewareAPI",
                "{controller}/{action}/{id}",
                new {id = RouteParameter.Optional});

            //Adds the ability to serve files from disk
            var fileSystem = new PhysicalFileSystem(@".\firmware");
            var options = new FileServerOptions {EnableDefaultFiles = true, FileSystem = fileSystem};
            options.StaticFileOptions.FileSystem = fileSystem;
            options.StaticFileOptions.ServeUnknownFileTypes = true;
            appBuilder.UseFileServer(options);

            // Casts the host's listener from the OWIN properties, which only works when the app
            // runs on the HttpListener-based server.
            var listener = (HttpListener)appBuilder.Properties["System.Net.HttpListener"];
            listener.AuthenticationSchemes =
                AuthenticationSchemes.IntegratedWindowsAuthentication;
            listener.AuthenticationSchemeSelectorDelegate = request =>
            {
                IFileInfo fileInfo;
                // The URL path is unescaped so that encoded names match files on disk; for example
                // "/fw%20v2.bin" is looked up as "/fw v2.bin".
                return fileSystem.TryGetFileInfo(System.Uri.UnescapeDataString(request.Url.AbsolutePath), out fileInfo) && !fileInfo.IsDirectory
                    ? AuthenticationSchemes.Anonymous
                    : AuthenticationSchemes.IntegratedWindowsAuthentication;
            };



            //Setup the web api
            appBuilder.UseWebApi(config);
        }
    }
}
