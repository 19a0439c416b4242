/*
 * Serves static files from a Web folder under the working directory and hosts Web API controllers
 * in one OWIN pipeline, with the HttpListener demanding integrated Windows authentication. The
 * file server is registered before Web API, so a request matching a file is answered before
 * reaching controllers.
 */
using Owin;
using System.Web.Http;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using System.Net;

namespace Peldenor.Infrastructure.ServiceManager
{
    public class GatewayAPI
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            HttpConfiguration config = new HttpConfiguration();
            config.MapHttpAttributeRoutes();
            // A path such as Devices/Get/5 selects controller Devices, action Get, id 5; the id
            // may be omitted.
            config.Routes.MapHttpRoute(name: "DefaultApi", routeTemplate: "{controller}/{action}/{id}", defaults: new { id = RouteParameter.Optional });

            var pf = new PhysicalFileSystem(@".\Web");
            FileServerOptions fso = new FileServerOptions()
            {   
                EnableDefaultFiles = true,
                FileSystem = pf
            };
            // Shares the same folder so file serving uses the folder searched for default files,
            // and files of unknown extension are still served.
            fso.StaticFileOptions.FileSystem = pf;                      
            { fso.StaticFileOptions.ServeUnknownFileTypes = true; };
            // A request for a directory, such as the root, returns devicemon.html from it.
            fso.DefaultFilesOptions.DefaultFileNames = new[] { "devicemon.html" };                        
            appBuilder.UseFileServer(fso);
          
            // Setup Windows Authentication
            // http://aspnetidentity.codeplex.com/wikipage?title=NTLM&referringTitle=Documentation
                        
            HttpListener listener = (HttpListener)appBuilder.Properties[typeof(HttpListener).FullName];
            // Set on the listener, so Windows authentication is negotiated before any middleware
            // runs.
            listener.AuthenticationSchemes = AuthenticationSchemes.IntegratedWindowsAuthentication;
            
            appBuilder.UseWebApi(config);
        }
    }
}
