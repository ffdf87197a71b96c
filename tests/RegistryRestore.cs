/*
 * Snapshots HKEY_CURRENT_USER\Software and the file list of the default data folder before the
 * tests of the "current data file" collection run, and puts both back when disposed. xUnit creates
 * this fixture once for the collection and disposes it after the collection's last test. Read
 * copies values into mKeys key by key, keyed by path. Restore then walks the live registry tree
 * and compares it against that snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using sellenor.Utilities;
using Xunit;

namespace sellenor.Tests
{
    /// <summary>
    /// Test classes marked [Collection("current data file")] share this one fixture and are not run
    /// in parallel with each other.
    /// </summary>
    [CollectionDefinition("current data file")]
    public class CurrentDataFileCollection : ICollectionFixture<RegistryRestore>
    {
    }

    /// <summary>
    /// Tests that choose the current data file, or read the licence, write to the user's registry
    /// and to the default data folder; this puts back what they found there.
    /// </summary>
    public class RegistryRestore : IDisposable
    {
        /// <summary>
        /// Maps registry paths such as "Software\\X" to their value names and values.
        /// </summary>
        readonly Dictionary<string, Dictionary<string, object>> mKeys = new Dictionary<string, Dictionary<string, object>>();
        readonly string mDefaultFolder;
        readonly bool mDefaultFolderExisted;
        readonly HashSet<string> mDefaultFiles = new HashSet<string>();

        public RegistryRestore()
        {
            using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software"))
                Read(software, "Software");
            // The default folder is the directory of the current data file path at the time of the
            // snapshot.
            mDefaultFolder = Path.GetDirectoryName(CommandoTool.GetCurrentDataFile());
            mDefaultFolderExisted = Directory.Exists(mDefaultFolder);
            if (mDefaultFolderExisted)
                mDefaultFiles.UnionWith(Directory.GetFiles(mDefaultFolder, "*", SearchOption.AllDirectories));
        }

        void Read(RegistryKey key, string path)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (string name in key.GetValueNames())
                values[name] = key.GetValue(name);
            mKeys[path] = values;
            foreach (string name in key.GetSubKeyNames())
                using (RegistryKey subKey = key.OpenSubKey(name))
                    Read(subKey, path + "\\" + name);
        }

        void Restore(RegistryKey key, string path)
        {
            // Subkeys missing from the snapshot are deleted with their whole tree, and known
            // subkeys are restored recursively.
            foreach (string name in key.GetSubKeyNames())
            {
                if (mKeys.ContainsKey(path + "\\" + name))
                    using (RegistryKey subKey = key.OpenSubKey(name, true))
                        Restore(subKey, path + "\\" + name);
                else
                    key.DeleteSubKeyTree(name);
            }
            Dictionary<string, object> values = mKeys[path];
            // Values added since the snapshot are removed, then every snapshotted value is written
            // back.
            foreach (string name in key.GetValueNames())
                if (!values.ContainsKey(name))
                    key.DeleteValue(name);
            foreach (KeyValuePair<string, object> value in values)
                key.SetValue(value.Key, value.Value);
        }

        public void Dispose()
        {
            using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true))
                Restore(software, "Software");
            if (!Directory.Exists(mDefaultFolder))
                return;
            // A folder that did not exist before is deleted entirely. Otherwise, only files that
            // were not in the snapshot list are removed.
            if (!mDefaultFolderExisted)
                Directory.Delete(mDefaultFolder, true);
            else
                foreach (string file in Directory.GetFiles(mDefaultFolder, "*", SearchOption.AllDirectories))
                    if (!mDefaultFiles.Contains(file))
                        File.Delete(file);
        }
    }
}
