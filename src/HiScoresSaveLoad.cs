using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;

namespace AvatarRailPanic
{
    /// <summary>
    /// The hi-score table and its file in a container of the storage device.
    /// </summary>
    static class HiScoresSaveLoad
    {
        public const int MaxHiScore = 10;

        const string containerName = "HiScores";
        const string fileName = "hiscores.xml";

        static HiScoreData[] data;
        static bool loaded;

        /// <summary>
        /// Back to the default table, which any fair run can beat, not yet loaded.
        /// </summary>
        public static void Init()
        {
            data = new HiScoreData[MaxHiScore];
            for (int i = 0; i < MaxHiScore; i++)
            {
                data[i].gamerTag = "-----";
                data[i].score = (MaxHiScore - i) * 100;
            }
            loaded = false;
        }

        public static bool Loaded()
        {
            return loaded;
        }

        public static HiScoreData[] GetDataLoaded()
        {
            return data;
        }

        public static bool CheckStorageDevice(StorageDevice device)
        {
            return device != null && device.IsConnected;
        }

        /// <summary>
        /// Reads the table from the device; with no file yet the defaults stay.
        /// </summary>
        public static void Load(StorageDevice device)
        {
            using (StorageContainer container = OpenContainer(device))
            {
                if (container.FileExists(fileName))
                {
                    using (Stream stream = container.OpenFile(fileName, FileMode.Open))
                    {
                        data = (HiScoreData[])new XmlSerializer(typeof(HiScoreData[])).Deserialize(stream);
                    }
                }
            }
            loaded = true;
        }

        public static void Save(StorageDevice device, HiScoreData[] hiScores)
        {
            using (StorageContainer container = OpenContainer(device))
            using (Stream stream = container.CreateFile(fileName))
            {
                new XmlSerializer(typeof(HiScoreData[])).Serialize(stream, hiScores);
            }
        }

        static StorageContainer OpenContainer(StorageDevice device)
        {
            IAsyncResult result = device.BeginOpenContainer(containerName, null, null);
            result.AsyncWaitHandle.WaitOne();
            return device.EndOpenContainer(result);
        }
    }
}
