using Newtonsoft.Json;
using SharedGenericComponents;
using System.Collections.Generic;

namespace SpecificComponents
{
    public class PlayerSetting
    {
        public string selectedConnectorPlugin;
        public string preferedDeviceId = "";
    }

    /// <summary>
    /// Player settings keyed by player index, stored as JSON in the ini file and written back on
    /// every change.
    /// </summary>
    class PlayerKonfigurator
    {
        private IniFile settings;

        private Dictionary<int, PlayerSetting> playerSettingList = new Dictionary<int, PlayerSetting>();

        #region Singelton
        private static PlayerKonfigurator instance;

        public static PlayerKonfigurator getInstance()
        {
            if (instance == null)
            {
                instance = new PlayerKonfigurator(
                    IniSettings.getInstance()
                );
            }
            return instance;
        }
        #endregion Singelton

        #region constructor
        private PlayerKonfigurator(IniFile settings)
        {
            this.settings = settings;
            checkKeysExists();
            playerSettingList = JsonConvert.DeserializeObject<Dictionary<int, PlayerSetting>>(settings.Read("playerSettings", "player"));
        }
        #endregion constructor

        #region Functions
        /// <summary>
        /// Seeds an empty player list and the "remember devices" switch on the first run.
        /// </summary>
        private void checkKeysExists()
        {
            if (!settings.KeyExists("playerSettings", "player"))
            {
                settings.Write("playerSettings", "{}", "player");
            }
            if (!settings.KeyExists("rememberDevices", "player"))
            {
                settings.Write("rememberDevices", "true", "player");
            }
        }

        public bool getPlayerRememberDevices()
        {
            bool rememberDevices;
            return bool.TryParse(settings.Read("rememberDevices", "player"), out rememberDevices) && rememberDevices;
        }

        /// <summary>
        /// Returns the saved setting, or else a new unsaved one that uses the first known connector
        /// plugin.
        /// </summary>
        public PlayerSetting getPlayerSettingByIndex(int playerIndex)
        {
            if (doesConfigExistsForPlayerIndex(playerIndex))
            {
                return playerSettingList[playerIndex];
            }

            PlayerSetting playerSetting = new PlayerSetting();
            playerSetting.selectedConnectorPlugin = ConnectorPluginKonfigurator.getInstance().getKnownPluginInfos()[0].pluginIdentifier;
            return playerSetting;
        }

        /// <summary>
        /// Stores the setting under the index and saves; both forms, with or without the third
        /// parameter, do the same.
        /// </summary>
        public void setPlayerSettingByIndex(int playerIndex, PlayerSetting playerSetting, bool swapped = false)
        {
            playerSettingList[playerIndex] = playerSetting;
            settings.Write("playerSettings", JsonConvert.SerializeObject(playerSettingList), "player");
        }

        public bool doesConfigExistsForPlayerIndex(int playerIndex)
        {
            return playerSettingList.ContainsKey(playerIndex);
        }

        /// <summary>
        /// The highest saved player index + 1.
        /// </summary>
        public int getKnownPlayerCount()
        {
            int result = 0;
            foreach (int playerIndex in playerSettingList.Keys)
            {
                if (playerIndex + 1 > result)
                {
                    result = playerIndex + 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns -1 when no player remembers the device.
        /// </summary>
        public int getPlayerIndexForRememberedDevice(string deviceId)
        {
            foreach (KeyValuePair<int, PlayerSetting> entry in playerSettingList)
            {
                if (entry.Value.preferedDeviceId == deviceId)
                {
                    return entry.Key;
                }
            }
            return -1;
        }
        #endregion Functions
    }
}
