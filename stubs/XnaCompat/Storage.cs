// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Storage (the Xbox storage devices), which MonoGame
// does not have: one local device, always connected, whose containers are folders named by their
// title under the user's local data folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        internal static readonly StorageDevice Local = new StorageDevice();

        // The local device never changes.
        public static event EventHandler<EventArgs> DeviceChanged { add { } remove { } }

        public bool IsConnected { get { return true; } }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(FolderOf(titleName));
        }

        public void DeleteContainer(string titleName)
        {
            if (Directory.Exists(FolderOf(titleName))) Directory.Delete(FolderOf(titleName), true);
        }

        static string FolderOf(string titleName)
        {
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), titleName);
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
            Directory.CreateDirectory(path);
        }

        public string Path { get; private set; }

        public void Dispose()
        {
        }
    }
}
