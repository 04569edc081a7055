using System.Collections.Generic;

namespace ClassLibraryPlugin
{
    public delegate void DelegateOnDevice(string deviceId, TrackerInfo trackerInfo);
    public delegate void DelegateOnDeviceUpdate(string deviceId, DeviceInfo deviceInfo, TrackerInfo trackerInfo);
    public delegate void DelegateOnUpdateConnectorStatus(ConnectorStatus connectorStatus);

    /// <summary>
    /// A tracker plugin reports devices. The type "Identifier.Identifier" in
    /// TrackerPlugins\Identifier.ltplugin implements it.
    /// </summary>
    public interface TrackerPlugin
    {
        event DelegateOnDevice onDeviceConnected;
        event DelegateOnDevice onDeviceDisconnected;
        event DelegateOnDeviceUpdate onDeviceUpdate;
        event DelegateOnDevice onTriggerJumpToTab;

        TrackerInfo getTrackerInfo();
        void onTrackerInit();
        void onTrackerDeInit();
        void updateAppInfo(AppInfo appInfo);
        void updatePlayerInfoForDevice(string deviceId, PlayerInfoForDevice playerInfoForDevice);
        void updateConnectorStatusInfoForDevice(string deviceId, ConnectorStatus connectorStatus);
    }

    /// <summary>
    /// A connector plugin receives the updates of one player's device. The type
    /// "Identifier.Identifier" in ConnectorPlugins\Identifier.cplugin implements it.
    /// </summary>
    public interface ConnectorPlugin
    {
        event DelegateOnUpdateConnectorStatus onUpdateConnectorStatus;

        bool isInitialized();
        void onConnectorInit(int playerIndex, TrackerInfoList trackerInfoList);
        void onConnectorDeInit();
        void updateDeviceInfo(DeviceInfo deviceInfo, TrackerInfo trackerInfo);
    }

    /// <summary>
    /// name is the plugin identifier.
    /// </summary>
    public class TrackerInfo
    {
        public string name;
        public List<string> incompatibleIdentifiers = new List<string>();
    }

    /// <summary>
    /// Keeps every identifier and info pair added, a repeated identifier too.
    /// </summary>
    public class TrackerInfoList : List<KeyValuePair<string, TrackerInfo>>
    {
        public void Add(string identifier, TrackerInfo trackerInfo)
        {
            Add(new KeyValuePair<string, TrackerInfo>(identifier, trackerInfo));
        }
    }

    public class DeviceInfo
    {
        public double x;
        public double y;
    }

    public class ConnectorStatus
    {
        public string status;
    }

    public class AppInfo
    {
        public string version;
    }

    public class PlayerInfoForDevice
    {
        public int playerIndex;
    }
}
