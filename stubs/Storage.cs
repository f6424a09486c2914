// Stand-in for XNA's Microsoft.Xna.Framework.Storage (the storage device): a container is a folder
// on disk, <base>/<titleName>, created if missing. <base> is the PUSHY3D_STORAGE environment
// variable, or ~/.local/share when it is unset.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public StorageContainer OpenContainer(string titleName)
        {
            string root = Environment.GetEnvironmentVariable("PUSHY3D_STORAGE");
            if (string.IsNullOrEmpty(root))
                root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            return new StorageContainer(System.IO.Path.Combine(root, titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        private string path;

        internal StorageContainer(string path)
        {
            Directory.CreateDirectory(path);
            this.path = path;
        }

        public string Path
        {
            get { return path; }
        }

        public void Dispose()
        {
            // Files are written straight to the folder, so there is nothing to commit.
        }
    }
}
