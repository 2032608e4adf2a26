/*
 * Keeps the saved data in one XML file in a folder of the user's, which an uninstall leaves in
 * place. Nothing here throws: a failure is kept in Warning for the card and Settings to show.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace WaterBreak {
    internal sealed class Store {
        readonly string path; readonly DataContractSerializer serializer = new DataContractSerializer(typeof(StoredData));
        /// <summary>
        /// Why the last load or save failed, or null; a good save clears it.
        /// </summary>
        internal string Warning;
        internal Store(string folder) { path = Path.Combine(folder, "settings.xml"); }
        /// <summary>
        /// A missing file gives the defaults; one that can't be read gives them too, with a warning.
        /// </summary>
        internal StoredData Load() {
            if (!File.Exists(path)) return new StoredData();
            try { using (Stream input = File.OpenRead(path)) return (StoredData)serializer.ReadObject(input); }
            catch (Exception error) { Warning = "Saved preferences could not be read, so defaults are in use: " + error.Message; return new StoredData(); }
        }
        /// <summary>
        /// Writes a side file and swaps it in, as Installer.Extract does.
        /// </summary>
        internal void Save(StoredData data) {
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(path)); string temporary = path + ".new";
                using (var output = new FileStream(temporary, FileMode.Create, FileAccess.Write)) { serializer.WriteObject(output, data); output.Flush(true); }
                if (File.Exists(path)) File.Replace(temporary, path, null); else File.Move(temporary, path);
                Warning = null;
            } catch (Exception error) { Warning = "Preferences could not be saved: " + error.Message; }
        }
    }
}
