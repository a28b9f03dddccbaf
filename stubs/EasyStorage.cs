// Stand-in for the EasyStorage save library (Xbox save devices): only the members the game calls.
// IsolatedStorageSaveDevice hands every call on to .NET's user isolated storage, with the
// container as the top folder. PlayerSaveDevice (the profile device) is never created by the game.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public delegate void FileAction(Stream stream);

    public enum SaveDeviceEventResponse
    {
        Prompt,
        Force,
        Nothing
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public class IsolatedStorageSaveDevice
    {
        IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly();

        public bool IsReady
        {
            get { return true; }
        }

        static string PathOf(string container, string file)
        {
            return container.Length == 0 ? file : container + "/" + file;
        }

        public void CreateDirectory(string container, string path)
        {
            store.CreateDirectory(PathOf(container, path));
        }

        public void Save(string container, string fileName, FileAction action)
        {
            string path = PathOf(container, fileName);
            string dir = Path.GetDirectoryName(path);
            if (dir.Length > 0)
                store.CreateDirectory(dir);
            using (IsolatedStorageFileStream stream = store.OpenFile(path, FileMode.Create, FileAccess.Write))
                action(stream);
        }

        public void Load(string container, string fileName, FileAction action)
        {
            using (IsolatedStorageFileStream stream = store.OpenFile(PathOf(container, fileName), FileMode.Open, FileAccess.Read))
                action(stream);
        }

        public bool FileExists(string container, string fileName)
        {
            return store.FileExists(PathOf(container, fileName));
        }

        /// <summary>
        /// The bare names of the files that match a pattern such as "Saves/Bob/*.Char".
        /// </summary>
        public string[] GetFiles(string container, string pattern)
        {
            string path = PathOf(container, pattern);
            string dir = Path.GetDirectoryName(path);
            if (!store.DirectoryExists(dir))
                return new string[0];
            return store.GetFileNames(path);
        }

        public void Delete(string container, string fileName)
        {
            store.DeleteFile(PathOf(container, fileName));
        }
    }

    public class PlayerSaveDevice : GameComponent
    {
        public bool IsBusy;
        public bool IsReady;
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;

        public PlayerSaveDevice(Game game, PlayerIndex player)
            : base(game)
        {
        }

        public bool FileExists(string container, string fileName)
        {
            return false;
        }
    }
}
