// Stand-in for Jot's Jot.Storage.JsonFileStoreFactory: one JSON file per tracked object (<type name>.json) in the given folder.
using System.IO;
using Newtonsoft.Json;

namespace Jot.Storage
{
    public interface IStore
    {
        void Read(object target);

        void Write(object target);
    }

    public interface IStoreFactory
    {
        IStore CreateStore(string id);
    }

    public class JsonFileStoreFactory : IStoreFactory
    {
        private readonly string _storeFolderPath;

        public JsonFileStoreFactory(string storeFolderPath)
        {
            _storeFolderPath = storeFolderPath;
        }

        public IStore CreateStore(string id) => new JsonFileStore(Path.Combine(_storeFolderPath, id + ".json"));

        private class JsonFileStore : IStore
        {
            private readonly string _path;

            public JsonFileStore(string path)
            {
                _path = path;
            }

            // Fills the existing object (and the objects its properties hold) from the file, if there is one.
            public void Read(object target)
            {
                if (File.Exists(_path))
                {
                    JsonConvert.PopulateObject(File.ReadAllText(_path), target);
                }
            }

            public void Write(object target)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonConvert.SerializeObject(target, Formatting.Indented));
            }
        }
    }
}
