// Stand-in for a tracker device plug-in (such as a light gun driver). Instead of a device it
// reads TrackerPlugins/<identifier>.devices, one device id a line, every 500 ms while it is
// initialized, and prints every call it gets from the program.
using ClassLibraryPlugin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace StubTracker
{
    /// <summary>
    /// A 500 ms timer, started by onTrackerInit and disposed by onTrackerDeInit, rereads the device
    /// file on each tick: ids no longer listed are removed and reported disconnected, new ones are
    /// reported connected, and every listed id gets an update with x = tick % 100 and y = 50. All
    /// of this runs under the lock on the device list, so a poll that comes after deinit returns at
    /// once. StubTrackerB swaps the name and the incompatible identifier.
    /// </summary>
    public class StubTracker : TrackerPlugin
    {
        public event DelegateOnDevice onDeviceConnected;
        public event DelegateOnDevice onDeviceDisconnected;
        public event DelegateOnDeviceUpdate onDeviceUpdate;
        public event DelegateOnDevice onTriggerJumpToTab;

        protected TrackerInfo trackerInfo = new TrackerInfo();
        private List<string> devices = new List<string>();
        private Timer timer;
        private int tick;

        public StubTracker()
        {
            trackerInfo.name = "StubTracker";
            trackerInfo.incompatibleIdentifiers.Add("StubTrackerB");
        }

        public TrackerInfo getTrackerInfo()
        {
            Console.WriteLine(trackerInfo.name + ": getTrackerInfo");
            return trackerInfo;
        }

        public void onTrackerInit()
        {
            Console.WriteLine(trackerInfo.name + ": onTrackerInit");
            lock (devices)
            {
                if (timer == null)
                {
                    timer = new Timer(poll, null, 500, 500);
                }
            }
        }

        /// <summary>
        /// Stops polling and reports every known device disconnected.
        /// </summary>
        public void onTrackerDeInit()
        {
            Console.WriteLine(trackerInfo.name + ": onTrackerDeInit");
            lock (devices)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
                foreach (string deviceId in devices.ToArray())
                {
                    devices.Remove(deviceId);
                    onDeviceDisconnected?.Invoke(deviceId, trackerInfo);
                }
            }
        }

        public void updateAppInfo(AppInfo appInfo)
        {
            Console.WriteLine(trackerInfo.name + ": updateAppInfo version " + appInfo.version);
        }

        public void updatePlayerInfoForDevice(string deviceId, PlayerInfoForDevice playerInfoForDevice)
        {
            Console.WriteLine(trackerInfo.name + ": updatePlayerInfoForDevice " + deviceId + " playerIndex " + playerInfoForDevice.playerIndex);
        }

        public void updateConnectorStatusInfoForDevice(string deviceId, ConnectorStatus connectorStatus)
        {
            Console.WriteLine(trackerInfo.name + ": updateConnectorStatusInfoForDevice " + deviceId + " status " + connectorStatus.status);
        }

        private void poll(object state)
        {
            lock (devices)
            {
                if (timer == null)
                {
                    return;
                }
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrackerPlugins", trackerInfo.name + ".devices");
                List<string> listedDevices = new List<string>();
                foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
                {
                    if (line.Trim() != "")
                    {
                        listedDevices.Add(line.Trim());
                    }
                }

                foreach (string deviceId in devices.ToArray())
                {
                    if (!listedDevices.Contains(deviceId))
                    {
                        devices.Remove(deviceId);
                        onDeviceDisconnected?.Invoke(deviceId, trackerInfo);
                    }
                }

                tick++;
                foreach (string deviceId in listedDevices)
                {
                    if (!devices.Contains(deviceId))
                    {
                        devices.Add(deviceId);
                        onDeviceConnected?.Invoke(deviceId, trackerInfo);
                    }
                    DeviceInfo deviceInfo = new DeviceInfo();
                    deviceInfo.x = tick % 100;
                    deviceInfo.y = 50;
                    onDeviceUpdate?.Invoke(deviceId, deviceInfo, trackerInfo);
                }
            }
        }
    }
}

namespace StubTrackerB
{
    public class StubTrackerB : StubTracker.StubTracker
    {
        public StubTrackerB()
        {
            trackerInfo.name = "StubTrackerB";
            trackerInfo.incompatibleIdentifiers[0] = "StubTracker";
        }
    }
}
