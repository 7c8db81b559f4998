/*
 * The phone API's record stores on isolated storage, one file <name>.rms per store. Record IDs
 * start at 1 and are never reused; each change is written to the file at once. getRecord returns a
 * copy. openRecordStore gives null for a store that does not exist when it is not to be created
 * (the game tests for that null).
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

namespace midp
{
    public class RecordStore
    {
        private const string EXTENSION = ".rms";

        private string m_name;
        private int m_nextId = 1;
        private SortedDictionary<int, byte[]> m_records = new SortedDictionary<int, byte[]>();

        private RecordStore(string name)
        {
            m_name = name;
        }

        private static IsolatedStorageFile storage()
        {
            return IsolatedStorageFile.GetUserStoreForApplication();
        }

        public static RecordStore openRecordStore(string name, bool createIfNecessary)
        {
            RecordStore store = new RecordStore(name);
            using (IsolatedStorageFile files = storage())
            {
                if (!files.FileExists(name + EXTENSION))
                {
                    if (!createIfNecessary)
                        return null;
                    store.save();
                    return store;
                }
                using (BinaryReader reader = new BinaryReader(files.OpenFile(name + EXTENSION, FileMode.Open, FileAccess.Read)))
                {
                    store.m_nextId = reader.ReadInt32();
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        int id = reader.ReadInt32();
                        store.m_records[id] = reader.ReadBytes(reader.ReadInt32());
                    }
                }
            }
            return store;
        }

        public static void deleteRecordStore(string name)
        {
            using (IsolatedStorageFile files = storage())
            {
                files.DeleteFile(name + EXTENSION);
            }
        }

        /// <summary>
        /// The names of all stores, or null where there is none.
        /// </summary>
        public static string[] listRecordStores()
        {
            using (IsolatedStorageFile files = storage())
            {
                string[] names = files.GetFileNames("*" + EXTENSION);
                if (names.Length == 0)
                    return null;
                for (int i = 0; i < names.Length; i++)
                    names[i] = Path.GetFileNameWithoutExtension(names[i]);
                return names;
            }
        }

        /// <summary>
        /// Stores numBytes bytes of data from offset as a new record and returns its ID.
        /// </summary>
        public int addRecord(byte[] data, int offset, int numBytes)
        {
            int id = m_nextId++;
            m_records[id] = copy(data, offset, numBytes);
            save();
            return id;
        }

        public void setRecord(int recordId, byte[] newData, int offset, int numBytes)
        {
            if (!m_records.ContainsKey(recordId))
                throw new KeyNotFoundException("record " + recordId);
            m_records[recordId] = copy(newData, offset, numBytes);
            save();
        }

        public byte[] getRecord(int recordId)
        {
            byte[] record = m_records[recordId];
            return copy(record, 0, record.Length);
        }

        public int getNumRecords()
        {
            return m_records.Count;
        }

        /// <summary>
        /// Every change is already in the file, so closing only lets go of the store.
        /// </summary>
        public void closeRecordStore()
        {
            m_records = null;
        }

        private static byte[] copy(byte[] data, int offset, int numBytes)
        {
            byte[] result = new byte[numBytes];
            global::System.Array.Copy(data, offset, result, 0, numBytes);
            return result;
        }

        private void save()
        {
            using (IsolatedStorageFile files = storage())
            using (BinaryWriter writer = new BinaryWriter(files.OpenFile(m_name + EXTENSION, FileMode.Create, FileAccess.Write)))
            {
                writer.Write(m_nextId);
                writer.Write(m_records.Count);
                foreach (KeyValuePair<int, byte[]> record in m_records)
                {
                    writer.Write(record.Key);
                    writer.Write(record.Value.Length);
                    writer.Write(record.Value);
                }
            }
        }
    }
}
