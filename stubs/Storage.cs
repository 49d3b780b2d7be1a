// Stand-in for XNA 4's Microsoft.Xna.Framework.Storage, which MonoGame does not have. There is one
// storage device on this machine, picked without a selector screen; a container is a folder, named
// by its display name, under the user's local application data folder. Calls complete before they
// return, with the callback run on the calling thread. Only the members the game calls are here.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public bool IsConnected
        {
            get { return true; }
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return CompletedResult.Complete(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), displayName);
            Directory.CreateDirectory(folder);
            return CompletedResult.Complete(new StorageContainer(this, folder), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Value;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string folder;

        internal StorageContainer(StorageDevice device, string folder)
        {
            StorageDevice = device;
            this.folder = folder;
        }

        public StorageDevice StorageDevice { get; private set; }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Path.Combine(folder, file), fileMode);
        }

        public Stream OpenFile(string file, FileMode fileMode, FileAccess fileAccess)
        {
            return File.Open(Path.Combine(folder, file), fileMode, fileAccess);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(folder, file));
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        /// <summary>
        /// Names are relative to the container, so they can be passed back to OpenFile.
        /// </summary>
        public string[] GetFileNames(string searchPattern)
        {
            return Directory.GetFiles(folder, searchPattern).Select(Path.GetFileName).ToArray();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The result of a call that finished before its Begin method returned.
    /// </summary>
    internal sealed class CompletedResult : IAsyncResult
    {
        public object Value { get; private set; }
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        public static IAsyncResult Complete(object value, AsyncCallback callback, object state)
        {
            var result = new CompletedResult { Value = value, AsyncState = state };
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }
    }
}
