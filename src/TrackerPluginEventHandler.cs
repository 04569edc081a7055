/*
 * Attaches handlers to every tracker plugin listed by TrackerPluginKonfigurator and re-raises that
 * plugin's device events, adding the device's stored setting and the plugin identifier. A shared
 * list of connected device ids filters out repeated connects and disconnects of unknown devices
 * before forwarding. Plugins marked enabled are started with onTrackerInit once their handlers are
 * attached.
 */
using ClassLibraryPlugin;
using System.Collections.Generic;

namespace SpecificComponents
{
    class TrackerPluginEventHandler
    {
        private TrackerPluginKonfigurator konfigurator;
        private TrackerPluginDeviceKonfigurator deviceKonfigurator;

        #region Singelton
        private static TrackerPluginEventHandler instance;
        private static int instanceCreateCount = 0;

        public static TrackerPluginEventHandler getInstance()
        {
            if(instance == null)
            {
                // The device konfigurator is created here if needed, so its ini seeding and
                // loading run before any plugin event can arrive.
                instance = new TrackerPluginEventHandler(TrackerPluginKonfigurator.getInstance(), TrackerPluginDeviceKonfigurator.getInstance());
            } 
            return instance;
        }
        #endregion Singelton

        #region Properties
        /// <summary>
        /// Device ids currently connected, shared across all tracker plugins; it decides whether a
        /// connect or disconnect is passed on.
        /// </summary>
        private List<string> connectedDevices = new List<string>();
        #endregion Properties

        #region Constructor
        private TrackerPluginEventHandler(
                TrackerPluginKonfigurator konfigurator,
                TrackerPluginDeviceKonfigurator deviceKonfigurator
            )
        {
            this.konfigurator = konfigurator;
            this.deviceKonfigurator = deviceKonfigurator;
            initTrackingPluginEvents();
        }

        private void initTrackingPluginEvents()
        {
            // Handlers are attached to every listed plugin, including disabled ones; only the init
            // call at the end depends on enabled.
            konfigurator.getTrackerPluginList().ForEach(delegate (TrackingPluginKonfiguratorInfo info) {
                TrackerPlugin trackerPlugin = TrackerPluginDLLInstancePool.getInstance(info.pluginIdentifier);

                //Set plugin events.
                trackerPlugin.onDeviceDisconnected += (string deviceId, TrackerInfo trackerInfo) =>
                {
                    // With no subscriber the disconnect is ignored, and the id stays in
                    // connectedDevices.
                    if (onDeviceDisconnected == null)
                    {
                        return;
                    }
                    // A disconnect for an id never recorded as connected is dropped, so each
                    // forwarded disconnect pairs with an earlier forwarded connect.
                    if (connectedDevices.Exists((string knownDeviceId) => {
                        return knownDeviceId == deviceId;
                    }) == false)
                    {
                        return;
                    }
                    connectedDevices.Remove(connectedDevices.Find((string knownDeviceId) => {
                        return knownDeviceId == deviceId;
                    }));

                    // Looking up a device setting can create and persist a new entry for an
                    // unknown id.
                    TrackerPluginDeviceSetting setting = deviceKonfigurator.getDeviceSettingByPlayerDeviceId(deviceId);
                    onDeviceDisconnected(deviceId, setting, trackerInfo, info.pluginIdentifier);
                };

                trackerPlugin.onDeviceConnected += (string deviceId, TrackerInfo trackerInfo) =>
                {
                    // With no subscriber the connect is neither recorded nor forwarded, so a later
                    // connect of the same id still gets through once someone listens.
                    if (onDeviceConnected == null)
                    {
                        return;
                    }
                    // A repeated connect for an id already recorded is dropped, so subscribers see
                    // at most one connect per id until its disconnect.
                    if (connectedDevices.Exists((string knownDeviceId)=> {
                        return knownDeviceId == deviceId;
                    }))
                    {
                        return;
                    }
                    connectedDevices.Add(deviceId);
                    
                    TrackerPluginDeviceSetting setting = deviceKonfigurator.getDeviceSettingByPlayerDeviceId(deviceId);
                    onDeviceConnected(deviceId, setting, trackerInfo, info.pluginIdentifier);
                };

                // Updates are forwarded without checking connectedDevices.
                trackerPlugin.onDeviceUpdate += (string deviceId, DeviceInfo deviceInfo, TrackerInfo trackerInfo) =>
                {
                    if (onDeviceUpdate == null)
                    {
                        return;
                    }

                    TrackerPluginDeviceSetting setting = deviceKonfigurator.getDeviceSettingByPlayerDeviceId(deviceId);
                    onDeviceUpdate(deviceId, deviceInfo, setting, trackerInfo, info.pluginIdentifier);
                };

                trackerPlugin.onTriggerJumpToTab += (string deviceId, TrackerInfo trackerInfo) =>
                {
                    if (onTriggerJumpToTab == null)
                    {
                        return;
                    }

                    TrackerPluginDeviceSetting setting = deviceKonfigurator.getDeviceSettingByPlayerDeviceId(deviceId);
                    onTriggerJumpToTab(deviceId, trackerInfo, setting, info.pluginIdentifier);
                };

                //Check if tracker plugin is enabled

                if (info.enabled)
                {
                    // Called after all handlers are attached, so events raised by the plugin's
                    // start-up reach them.
                    trackerPlugin.onTrackerInit();
                }
            });
        }
        #endregion Constructor

        #region Events
        public delegate void DelegateOnDeviceConnected(
                string deviceId,
                TrackerPluginDeviceSetting deviceSetting,
                TrackerInfo trackerInfo,
                string trackerPluginIdentifier
            );
        /**
         * 
         * Event is send once if new device is connected (reconnected devices will cause this event too)
         * 
         * Der Detail Tracker wird nur dialog verarbeitet, die SubTracker werden im ConnectorPlugin verarbeitet
         * 
         */
        public event DelegateOnDeviceConnected onDeviceConnected;

        public delegate void DelegateOnDeviceDisconnected(
                string deviceId,
                TrackerPluginDeviceSetting deviceSetting,
                TrackerInfo trackerInfo,
                string trackerPluginIdentifier
            );
        /**
         * Will be called on disconnect or device or comm lost
         */
        public event DelegateOnDeviceDisconnected onDeviceDisconnected;

        public delegate void DelegateOnDeviceUpdate(
                string deviceId,
                DeviceInfo deviceInfo,
                TrackerPluginDeviceSetting deviceSetting,
                TrackerInfo trackerInfo,
                string trackerPluginIdentifier
            );
        /**
         * Will be cold for every updated device event
         * This is useful if you want to draw positions on the detection plane
         * 
         */
        public event DelegateOnDeviceUpdate onDeviceUpdate;

        public delegate void DelegateOnTriggerJumpToTab(
                string deviceId,
                TrackerInfo trackerInfo,
                TrackerPluginDeviceSetting deviceSetting,
                string trackerPluginIdentifier
            );
        /**
         * 
         * Tabs werden durch die Connector Plugins verwaltet
         * Haendisch muss je nach auswahl in dem dropdowen in settings das gewünschte connector plugin aufgerufen werden
         * oder man schreibt sich selbst ein skript zum umschalten.
         * 
         */
        public event DelegateOnTriggerJumpToTab onTriggerJumpToTab;
        #endregion Events
    }
}
