// Stand-in for Microsoft.Owin.FileSystems (package Microsoft.Owin.FileSystems): a folder on disk, given relative to
// the program's folder, possibly with Windows separators (@".\Web", @".\firmware").
using System;
using System.IO;

namespace Microsoft.Owin.FileSystems
{
    /// <summary>
    /// A folder on disk looked up by request path; unlike Microsoft.Owin.FileSystems, this
    /// IFileSystem has no TryGetDirectoryContents and this IFileInfo has no PhysicalPath, so
    /// callers can only fetch single files.
    /// </summary>
    public interface IFileSystem
    {
        bool TryGetFileInfo(string subpath, out IFileInfo fileInfo);
    }

    public interface IFileInfo
    {
        string Name { get; }
        long Length { get; }
        DateTime LastModified { get; }
        bool IsDirectory { get; }
        Stream CreateReadStream();
    }

    public class PhysicalFileSystem : IFileSystem
    {
        public PhysicalFileSystem(string root)
        {
            string full = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, root.Replace('\\', '/')));
            Root = full.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        public string Root { get; private set; }

        // subpath is a request path such as "/type/1.2/fw.bin"; files outside Root are never found.
        public bool TryGetFileInfo(string subpath, out IFileInfo fileInfo)
        {
            string full = Path.GetFullPath(Path.Combine(Root, subpath.TrimStart('/')));
            fileInfo = full.StartsWith(Root, StringComparison.Ordinal) && File.Exists(full) ? new PhysicalFileInfo(new FileInfo(full)) : null;
            return fileInfo != null;
        }

        private class PhysicalFileInfo : IFileInfo
        {
            private readonly FileInfo info;

            public PhysicalFileInfo(FileInfo info)
            {
                this.info = info;
            }

            public string Name => info.Name;
            public long Length => info.Length;
            public DateTime LastModified => info.LastWriteTimeUtc;
            public bool IsDirectory => false;
            public Stream CreateReadStream() => info.OpenRead();
        }
    }
}
