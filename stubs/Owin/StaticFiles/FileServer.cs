// Stand-in for the file server of Microsoft.Owin.StaticFiles (UseFileServer): answers GET/HEAD for files found under
// the options' folder, a directory path ("/", "/a/") with its default file; anything else goes on to the next handler.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin.FileSystems;

namespace Microsoft.Owin.StaticFiles
{
    /// <summary>
    /// Unlike Katana's static file middleware, this stub sends no ETag, ignores conditional and
    /// Range request headers, and never redirects a directory path that lacks its final slash.
    /// </summary>
    internal class FileServer
    {
        private readonly FileServerOptions options;

        public FileServer(FileServerOptions options)
        {
            this.options = options;
        }

        public async Task<bool> Answer(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            if (req.HttpMethod != "GET" && req.HttpMethod != "HEAD")
                return false;
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath);
            IFileInfo file;
            if (options.EnableDefaultFiles && path.EndsWith("/") && options.DefaultFilesOptions.FileSystem != null)
            {
                foreach (string name in options.DefaultFilesOptions.DefaultFileNames)
                {
                    if (options.DefaultFilesOptions.FileSystem.TryGetFileInfo(path + name, out file))
                    {
                        path += name;
                        break;
                    }
                }
            }
            if (options.StaticFileOptions.FileSystem == null || !options.StaticFileOptions.FileSystem.TryGetFileInfo(path, out file))
                return false;
            string contentType = MimeMapping.GetMimeMapping(file.Name);
            if (contentType == "application/octet-stream" && !options.StaticFileOptions.ServeUnknownFileTypes)
                return false;

            HttpListenerResponse res = context.Response;
            res.ContentType = contentType;
            res.ContentLength64 = file.Length;
            res.AppendHeader("Last-Modified", file.LastModified.ToString("R"));
            if (req.HttpMethod == "GET")
            {
                using (Stream stream = file.CreateReadStream())
                    await stream.CopyToAsync(res.OutputStream);
            }
            res.Close();
            return true;
        }
    }
}
