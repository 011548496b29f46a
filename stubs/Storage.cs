// Stand-in for the console's storage device (Microsoft.Xna.Framework.Storage), which MonoGame
// lacks: the one device is a folder, by default under the user's local application data, or
// the folder named by the STORAGE_DEVICE_PATH environment variable. When the folder can't be
// made, the selector hands back no device, as a cancelled selector does on the console.
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly string path;

        StorageDevice(string path)
        {
            this.path = path;
        }

        public bool IsConnected
        {
            get { return Directory.Exists(path); }
        }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            // The player is ignored and no selector appears; the result is complete, with its
            // callback run, on return, unlike XNA, which shows the guide's device selector.
            return BeginShowSelector(callback, state);
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            string path = Environment.GetEnvironmentVariable("STORAGE_DEVICE_PATH");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                                                              Environment.SpecialFolderOption.Create), "StorageDevice");
            StorageDevice device = null;
            try
            {
                Directory.CreateDirectory(path);
                device = new StorageDevice(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return new CompletedResult(device, callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return new CompletedResult(new StorageContainer(Path.Combine(path, displayName)), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Result;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string path;

        internal StorageContainer(string path)
        {
            this.path = path;
            Directory.CreateDirectory(path);
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(path, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(path, file), mode);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(path, file));
        }

        /// <summary>
        /// Empty here, since files go straight to the folder; in XNA, disposing the container
        /// commits its changes.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
