// Stand-in for the options of Microsoft.Owin.StaticFiles (package Microsoft.Owin.StaticFiles), with the members
// GatewayAPI and FirmwareUpdateAPI set.
using System.Collections.Generic;
using Microsoft.Owin.FileSystems;

namespace Microsoft.Owin.StaticFiles
{
    public class FileServerOptions
    {
        public FileServerOptions()
        {
            StaticFileOptions = new StaticFileOptions();
            DefaultFilesOptions = new DefaultFilesOptions();
        }

        /// <summary>
        /// This is false unless set, unlike the library's FileServerOptions, whose constructor sets
        /// it to true.
        /// </summary>
        public bool EnableDefaultFiles { get; set; }

        // The folder both the static files and the default files are looked up in.
        public IFileSystem FileSystem
        {
            get { return StaticFileOptions.FileSystem; }
            set { StaticFileOptions.FileSystem = value; DefaultFilesOptions.FileSystem = value; }
        }

        public StaticFileOptions StaticFileOptions { get; private set; }

        public DefaultFilesOptions DefaultFilesOptions { get; private set; }
    }

    public class StaticFileOptions
    {
        public IFileSystem FileSystem { get; set; }

        // When false, files whose extension has no known content type are not served.
        public bool ServeUnknownFileTypes { get; set; }
    }

    public class DefaultFilesOptions
    {
        public IFileSystem FileSystem { get; set; }

        // Looked for, in order, when a request path ends with "/".
        public IList<string> DefaultFileNames { get; set; } = new List<string> { "default.htm", "default.html", "index.htm", "index.html" };
    }
}
