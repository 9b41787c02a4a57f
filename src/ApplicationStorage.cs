using System;
using System.Collections;
using System.IO.IsolatedStorage;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Reflection;

namespace FieldUpgrade
{
    /// <summary>
    /// Marked Serializable and given the protected serialization constructor below, so
    /// BinaryFormatter can write this settings table and read it back.
    /// </summary>
    [Serializable()]
    public class ApplicationStorage : Hashtable
    {
        /// <summary>
        /// Computed once per process from the entry assembly's name, so every instance reads and
        /// writes the same file.
        /// </summary>
        static String settingsFileName = Assembly.GetEntryAssembly().GetName().Name + ".dat";

        public ApplicationStorage() : base()
        {
            // Loads any saved settings at once, so a new instance starts with the persisted
            // values.
            LoadData();
        }

        /// <summary>
        /// Used during deserialization; it does not call LoadData, so the file is not read again
        /// here.
        /// </summary>
        protected ApplicationStorage(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {
        }

        private void LoadData()
        {
            // Per-user, per-assembly store; Save opens the same scope, so both reach the same
            // file.
            IsolatedStorageFile fileStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

            // With no saved file the table is left unchanged, which is empty right after
            // construction.
            if (fileStore.GetFileNames(settingsFileName).Length == 0)
                return;

            Stream stream = new IsolatedStorageFileStream(settingsFileName, FileMode.OpenOrCreate, fileStore);

            if (stream != null)
            {
                try
                {
                    IFormatter formatter = new BinaryFormatter();
                    Hashtable ht = (Hashtable)formatter.Deserialize(stream);

                    IDictionaryEnumerator de = ht.GetEnumerator();

                    while (de.MoveNext())
                    {
                        // Merges by key: loaded values overwrite existing keys, but keys missing
                        // from the file stay, so ReLoad keeps entries added since the last save.
                        this[de.Key] = de.Value;
                    }

                }
                finally
                {
                    // Runs even when deserialization throws; the exception still reaches the
                    // caller.
                    stream.Close();
                }
            }
        }

        public void ReLoad()
        {
            LoadData();
        }

        /// <summary>
        /// Returns "" on success or the exception message when serialization fails. The settings
        /// are serialized in memory first, so a failure leaves the earlier file as it was; only
        /// then does FileMode.Create replace it.
        /// </summary>
        public String Save()
        {
            IsolatedStorageFile fileStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
            MemoryStream buffer = new MemoryStream();
            IFormatter formatter = new BinaryFormatter();
            try
            {
                // Serializes every entry, so one value that cannot be serialized makes this throw
                // and is reported by the catch below.
                formatter.Serialize(buffer, this);
            }
            catch (Exception ex)
            {
                return (ex.Message);
            }
            Stream stream = new IsolatedStorageFileStream(settingsFileName, FileMode.Create, fileStore);
            if (stream != null)
            {
                try
                {
                    buffer.WriteTo(stream);
                }
                finally
                {
                    stream.Close();
                }
            }

            return ("");
        }
    }
}
