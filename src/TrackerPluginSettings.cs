/*
 * Loads the tracker plugins' on/off list from the trackerPluginSettings key in the trackerPlugin
 * section and keeps it in memory. Each change reserializes the whole list into the ini file.
 */
using Newtonsoft.Json;
using SharedGenericComponents;
using System.Collections.Generic;

namespace SpecificComponents.TrackerPluginKonfiguratorClasses
{
    public class TrackerPluginSetting
    {
        public string identifier;
        public bool enabled;
    }

    /// <summary>
    /// The on/off state of each tracker plugin, stored as JSON in the ini file. A plugin that was
    /// never saved is disabled.
    /// </summary>
    public class TrackerPluginSettings
    {
        private IniFile settings;
        private List<TrackerPluginSetting> pluginSettingList;

        public static TrackerPluginSettings create()
        {
            return new TrackerPluginSettings(IniSettings.getInstance());
        }

        private TrackerPluginSettings(IniFile settings)
        {
            this.settings = settings;
            // Seeds an empty JSON array so that the first deserialization yields an empty list.
            if (!settings.KeyExists("trackerPluginSettings", "trackerPlugin"))
            {
                settings.Write("trackerPluginSettings", "[]", "trackerPlugin");
            }
            pluginSettingList = JsonConvert.DeserializeObject<List<TrackerPluginSetting>>(settings.Read("trackerPluginSettings", "trackerPlugin"));
        }

        public TrackerPluginSetting getTrackerPluginSetting(string identifier)
        {
            TrackerPluginSetting result = pluginSettingList.Find((TrackerPluginSetting setting) => {
                return (setting.identifier == identifier);
            });

            // A new setting is returned without being stored, so it reads as disabled until
            // setEnabledStatus adds it.
            if (result == null)
            {
                result = new TrackerPluginSetting();
                result.identifier = identifier;
            }
            return result;
        }

        public void setEnabledStatus(string identifier, bool status)
        {
            TrackerPluginSetting setting = getTrackerPluginSetting(identifier);
            setting.enabled = status;
            // Contains compares references, so a setting that came from the list is changed in
            // place and a new one is appended once. For example, an empty list followed by
            // setEnabledStatus("X", true) saves [{"identifier":"X","enabled":true}].
            if (!pluginSettingList.Contains(setting))
            {
                pluginSettingList.Add(setting);
            }
            settings.Write("trackerPluginSettings", JsonConvert.SerializeObject(pluginSettingList), "trackerPlugin");
        }
    }
}
