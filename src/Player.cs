/*
 * Ties a player's settings to the tracker device currently assigned to it, if there is one.
 */
namespace SpecificComponents
{
    class Player
    {
        public PlayerSetting actualPlayerSetting;

        public bool deviceIsConnected;
        public TrackerPluginDeviceSetting actualUsedDeviceSettings;

        public string trackerPluginIdentifier;

        public Player(PlayerSetting actualPlayerSetting, TrackerPluginDeviceSetting actualUsedDeviceSettings, string trackerPluginIdentifier)
        {
            this.actualPlayerSetting = actualPlayerSetting;

            // This constructor starts connected, while the single-argument one leaves
            // deviceIsConnected at its default of false and the device fields null.
            applyDeviceToPlayer(actualUsedDeviceSettings, trackerPluginIdentifier);
        }      
        
        public Player(PlayerSetting actualPlayerSetting)
        {
            this.actualPlayerSetting = actualPlayerSetting;
        }

        /// <summary>
        /// applyDeviceToPlayer and disconnectDevice set or clear the device settings, tracker
        /// identifier and connected flag together, keeping the three in step.
        /// </summary>
        public void applyDeviceToPlayer(TrackerPluginDeviceSetting actualUsedDeviceSettings, string trackerPluginIdentifier)
        {
            this.actualUsedDeviceSettings = actualUsedDeviceSettings;
            this.trackerPluginIdentifier = trackerPluginIdentifier;
            this.deviceIsConnected = true;
        }

        public void disconnectDevice()
        {
            this.actualUsedDeviceSettings = null;
            this.trackerPluginIdentifier = null;
            this.deviceIsConnected = false;
        }
    }
}
