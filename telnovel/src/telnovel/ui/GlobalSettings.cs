/*
 * Keeps key/value settings in two matching collections: a dictionary for lookup by key and a list
 * that is the XML-serialized form, stored as globalsettings.xml in the workspace app-data folder.
 * AddSetting and RemoveSetting update both together. LoadSettings replaces the list from the file
 * and rebuilds the dictionary from it. Clone copies each entry through AddSetting.
 */
namespace telnovel.ui
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.IO;
    using seldetro;
    using System.ComponentModel.Composition;
    using telnovel.ui;

    public class GlobalSettings : ICloneable
    {
        public Object Clone()
        {
            GlobalSettings other = new GlobalSettings();

            foreach (var s in settinglist)
            {
                other.AddSetting(s.key, s.value);
            }

            return other;
        }
        /// <summary>
        /// Index over settinglist. Each Setting object is shared by both collections, which is why
        /// a setting can be removed from the list by reference.
        /// </summary>
        Dictionary<String, Setting> settings = new Dictionary<String, Setting>();

        [XmlArray("Settings")]
        public List<Setting> settinglist = new List<Setting>();

        public GlobalSettings()
        {
        }
        public void AddSetting(String key, String value)
        {
            // Replacing an existing key first removes the old Setting from both collections, so
            // the new one moves to the end of the list rather than keeping its position.
            if (settings.ContainsKey(key))
            {
                settinglist.Remove(settings[key]);
                settings.Remove(key);
            }
            Setting newsetting = new Setting(key, value);
            settings.Add(key, newsetting);
            settinglist.Add(newsetting);
        }
        public void RemoveSetting(string key)
        {
            if (settings.ContainsKey(key))
            {
                settinglist.Remove(settings[key]);
                settings.Remove(key);
            }
        }
        public String GetSetting(String key)
        {
            if (settings.ContainsKey(key))
            {
                return settings[key].value;
            }
            else
            {
                return null;
            }
        }
        public void SaveSettings()
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            XmlSerializer xs = new XmlSerializer(settinglist.GetType());
            // Overwrites any existing file, and the list is written in its current order.
            TextWriter tw = new StreamWriter(WorkspaceManager.AppDataFolder + "globalsettings.xml");

            xs.Serialize(tw, settinglist, ns);
            tw.Close();
        }
        public void LoadSettings()
        {
            // The reader is opened outside the try, so a missing file throws to the caller.
            using (StreamReader r = new StreamReader(WorkspaceManager.AppDataFolder + "globalsettings.xml"))
            {
                XmlSerializer xs = new XmlSerializer(settinglist.GetType());

                try
                {
                    // A malformed file is ignored, but a file that fails after the list is
                    // assigned leaves a partial dictionary; a duplicate key in the file throws
                    // from Add and stops there. Entries from before the load are dropped.
                    settinglist = (List<Setting>)xs.Deserialize(r);
                    settings.Clear();
                    foreach (Setting setting in settinglist)
                    {
                        settings.Add(setting.key, setting);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
