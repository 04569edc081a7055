// Stand-in for a connector plug-in, the part that feeds a player's device to a game. It prints
// what it gets and reports a status text on the first update after each init.
using ClassLibraryPlugin;
using System;
using System.Collections.Generic;

namespace StubConnector
{
    /// <summary>
    /// Prints each call it gets and, on the first updateDeviceInfo after each onConnectorInit,
    /// raises onUpdateConnectorStatus once with a status that counts players from one (playerIndex
    /// 0 gives "player 1"); StubConnectorB changes only the printed identifier.
    /// </summary>
    public class StubConnector : ConnectorPlugin
    {
        public event DelegateOnUpdateConnectorStatus onUpdateConnectorStatus;

        protected string identifier = "StubConnector";
        private bool initialized;
        private bool statusReported;
        private int playerIndex;

        public bool isInitialized()
        {
            return initialized;
        }

        public void onConnectorInit(int playerIndex, TrackerInfoList trackerInfoList)
        {
            List<string> trackerNames = new List<string>();
            foreach (KeyValuePair<string, TrackerInfo> entry in trackerInfoList)
            {
                trackerNames.Add(entry.Value.name);
            }
            Console.WriteLine(identifier + ": onConnectorInit playerIndex " + playerIndex + " trackers " + string.Join(", ", trackerNames));
            this.playerIndex = playerIndex;
            statusReported = false;
            initialized = true;
        }

        public void onConnectorDeInit()
        {
            Console.WriteLine(identifier + ": onConnectorDeInit playerIndex " + playerIndex);
            initialized = false;
        }

        public void updateDeviceInfo(DeviceInfo deviceInfo, TrackerInfo trackerInfo)
        {
            Console.WriteLine(identifier + ": updateDeviceInfo playerIndex " + playerIndex + " tracker " + trackerInfo.name + " x " + deviceInfo.x + " y " + deviceInfo.y);
            if (!statusReported)
            {
                statusReported = true;
                ConnectorStatus connectorStatus = new ConnectorStatus();
                connectorStatus.status = identifier + " feeds player " + (playerIndex + 1);
                onUpdateConnectorStatus?.Invoke(connectorStatus);
            }
        }
    }
}

namespace StubConnectorB
{
    public class StubConnectorB : StubConnector.StubConnector
    {
        public StubConnectorB()
        {
            identifier = "StubConnectorB";
        }
    }
}
