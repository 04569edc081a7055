/*
 * Keeps the per-device settings as a JSON array in the ini key trackerPluginDeviceSettings of
 * section trackerPlugin. The constructor first seeds an empty array when the key is missing, then
 * loads the list. A lookup for an unknown id creates and saves a new entry. Each save rewrites the
 * whole array.
 */
using Newtonsoft.Json;
using SharedGenericComponents;
using System;
using System.Collections.Generic;

namespace SpecificComponents
{
    public class TrackerPluginDeviceSetting
    {
        public string deviceId;

        public TrackerPluginDeviceSetting(string deviceId)
        {
            this.deviceId = deviceId;
        }
    }

    class TrackerPluginDeviceKonfigurator
    {
        private IniFile settings;

        private List<TrackerPluginDeviceSetting> deviceSettingList = new List<TrackerPluginDeviceSetting>();

        #region Singelton
        private static TrackerPluginDeviceKonfigurator instance;
        private static int instanceCreateCount = 0;

        public static TrackerPluginDeviceKonfigurator getInstance()
        {
            if (instance == null)
            {
                instance = new TrackerPluginDeviceKonfigurator(
                    IniSettings.getInstance()
                );
            }
            return instance;
        }
        #endregion Singelton

        #region constructor
        private TrackerPluginDeviceKonfigurator(IniFile settings)
        {
            this.settings = settings;
            // Seeding must come before loadSettings, which would otherwise read a missing key.
            checkKeysExists();
            loadSettings();
        }
        #endregion constructor

        #region Functions

        private void checkKeysExists()
        {
            if(!settings.KeyExists("trackerPluginDeviceSettings", "trackerPlugin"))
            {
                settings.Write("trackerPluginDeviceSettings", "[]", "trackerPlugin");
            } 
        }

        private void saveIniSettings()
        {
            settings.Write("trackerPluginDeviceSettings", JsonConvert.SerializeObject(deviceSettingList), "trackerPlugin");
        }

        private void loadSettings()
        {
            // Replaces the in-memory list with whatever the ini value holds.
            deviceSettingList = JsonConvert.DeserializeObject<List<TrackerPluginDeviceSetting>>(settings.Read("trackerPluginDeviceSettings", "trackerPlugin"));
        }

        /// <summary>
        /// Returns the first setting with this id. An unknown id gets a new setting that is added
        /// and saved at once, so callers receive a stored entry.
        /// </summary>
        public TrackerPluginDeviceSetting getDeviceSettingByPlayerDeviceId(string deviceId)
        {
            TrackerPluginDeviceSetting result = deviceSettingList.Find((TrackerPluginDeviceSetting setting) => {
                return (setting.deviceId == deviceId);
            });

            if (result == null)
            {
                result = new TrackerPluginDeviceSetting(deviceId);
                deviceSettingList.Add(result);
                saveIniSettings();
            }

            return result;
        }
        
        /// <summary>
        /// Replaces the stored entry with the same device id. Ids that are not yet stored are
        /// rejected with an exception rather than added.
        /// </summary>
        public void saveSetting(TrackerPluginDeviceSetting setting)
        {
            int deviceIndex = deviceSettingList.FindIndex((TrackerPluginDeviceSetting settingItem) => {
                return (settingItem.deviceId == setting.deviceId);
            });

            if (deviceIndex == -1){
                throw new Exception("TrackerPluginDeviceKonfigurator: can't save setting because does not exist");
            }

            deviceSettingList[deviceIndex] = setting;

            // The whole list is serialized and written, not only the changed entry.
            saveIniSettings();
        }
        #endregion Functions
    }
}
