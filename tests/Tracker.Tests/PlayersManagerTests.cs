/*
 * Drives PlayersManager against StubTracker and the stub connectors. Each test resets the
 * environment, lists device ids in the tracker's devices file, waits until the player-list event
 * shows the expected slots, and then checks what the plugins printed and what settings.ini holds.
 * Every list event overwrites devices and playerCount, so the assertions always read the latest
 * list.
 */
using Newtonsoft.Json;
using SharedGenericComponents;
using SpecificComponents;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tracker.Tests
{
    public class PlayersManagerTests
    {
        private PlayersManager playersManager;
        // Device id of each player when the list last changed, null for a player without one.
        private Dictionary<int, string> devices = new Dictionary<int, string>();
        private int playerCount;

        private void start(bool rememberDevices, string playerSettings = "")
        {
            // rememberDevices is written with bool.ToString, giving "True" or "False". StubTracker
            // is enabled in the saved settings, and playerSettings is appended unchanged as
            // further lines of the [player] section.
            TestEnvironment.reset("[trackerPlugin]\ntrackerPluginSettings=[{\"identifier\":\"StubTracker\",\"enabled\":true}]\n[player]\nrememberDevices=" + rememberDevices + "\n" + playerSettings);
            playersManager = PlayersManager.getInstance();
            playersManager.onPlayerListChanged += (Dictionary<int, Player> playerList, int totalPlayerCount, int? scrollToPlayerIndex) =>
            {
                playerCount = totalPlayerCount;
                devices = playerList.ToDictionary((KeyValuePair<int, Player> entry) => entry.Key, (KeyValuePair<int, Player> entry) => entry.Value.deviceIsConnected ? entry.Value.actualUsedDeviceSettings.deviceId : null);
            };
        }

        private string deviceOf(int playerIndex)
        {
            return devices.ContainsKey(playerIndex) ? devices[playerIndex] : null;
        }

        private string connectorOf(int playerIndex)
        {
            // The type name of the connector running for the player. Comparing it keeps the tests
            // independent of which connector a player gets by default.
            return playersManager.getConnectorPluginWrapperForPlayerIndex(playerIndex).connectorPlugin.GetType().Name;
        }

        private string savedPreferedDeviceId(int playerIndex)
        {
            // A fresh IniFile reads what is on disk, so this checks what PlayersManager has saved.
            string saved = new IniFile(TestEnvironment.baseDirectory + "settings.ini").Read("playerSettings", "player");
            return JsonConvert.DeserializeObject<Dictionary<int, PlayerSetting>>(saved)[playerIndex].preferedDeviceId;
        }

        [Fact]
        public void connectedDevicesTakeTheLowestFreeSlotsAndFeedOnlyTheirPlayersConnector()
        {
            start(false);
            TestEnvironment.writeDevices("StubTracker", "gunA", "gunB");
            // gunA and gunB, listed in this order, take players 0 and 1.
            TestEnvironment.waitFor(() => deviceOf(0) == "gunA" && deviceOf(1) == "gunB");

            Assert.Equal(2, playerCount);
            // The tracker is told each device's player index and the device is saved in
            // settings.ini. With rememberDevices off, player 1's preferred device stays empty.
            Assert.Contains("StubTracker: updatePlayerInfoForDevice gunB playerIndex 1", TestEnvironment.printed());
            Assert.Contains("{\"deviceId\":\"gunB\"}", File.ReadAllText(TestEnvironment.baseDirectory + "settings.ini"));
            Assert.Equal("", savedPreferedDeviceId(1));
            // gunB's updates reach player 1's connector with playerIndex 1. That connector's
            // status text, which counts players from 1, is relayed back to the tracker for gunB.
            TestEnvironment.waitFor(() => TestEnvironment.printed().Contains(connectorOf(1) + ": updateDeviceInfo playerIndex 1 tracker StubTracker"));
            TestEnvironment.waitFor(() => TestEnvironment.printed().Contains("StubTracker: updateConnectorStatusInfoForDevice gunB status " + connectorOf(1) + " feeds player 2"));

            TestEnvironment.writeDevices("StubTracker", "gunB");
            // Without remembering, removing gunA frees player 0 and the next new device, gunC,
            // takes it.
            TestEnvironment.waitFor(() => deviceOf(0) == null);
            TestEnvironment.writeDevices("StubTracker", "gunB", "gunC");
            TestEnvironment.waitFor(() => deviceOf(0) == "gunC");
        }

        [Fact]
        public void aRememberedDeviceComesBackToItsSlotAfterADisconnect()
        {
            start(true);
            TestEnvironment.writeDevices("StubTracker", "gunA", "gunB");
            TestEnvironment.waitFor(() => deviceOf(0) == "gunA" && deviceOf(1) == "gunB");

            TestEnvironment.writeDevices("StubTracker", "gunB");
            // With rememberDevices on, player 0 is left without a device while gunB keeps player
            // 1. A new gunC goes to player 2, and gunA gets its old player 0 back when it returns.
            TestEnvironment.waitFor(() => deviceOf(0) == null);
            Assert.Equal("gunB", deviceOf(1));

            TestEnvironment.writeDevices("StubTracker", "gunB", "gunC");
            TestEnvironment.waitFor(() => deviceOf(2) == "gunC");
            TestEnvironment.writeDevices("StubTracker", "gunB", "gunC", "gunA");
            TestEnvironment.waitFor(() => deviceOf(0) == "gunA");
        }

        [Fact]
        public void theConnectorPluginOfAPlayerCanBeChanged()
        {
            start(false);
            TestEnvironment.writeDevices("StubTracker", "gunA");
            TestEnvironment.waitFor(() => deviceOf(0) == "gunA");
            string oldConnector = connectorOf(0);
            // Switches to whichever stub connector the player does not have yet.
            string newConnector = oldConnector == "StubConnector" ? "StubConnectorB" : "StubConnector";

            playersManager.setConnectorPluginWrapperForPlayer(0, newConnector);

            // The swap is synchronous: when the call returns, the old connector has been
            // de-initialized and the new one is in place, and the new one then receives updates
            // for player 0.
            Assert.Equal(newConnector, connectorOf(0));
            Assert.Contains(oldConnector + ": onConnectorDeInit playerIndex 0", TestEnvironment.printed());
            TestEnvironment.waitFor(() => TestEnvironment.printed().Contains(newConnector + ": updateDeviceInfo playerIndex 0"));
        }

        [Fact]
        public void movingADeviceDownAndUpSwapsItWithTheNextPlayerOncePerSecond()
        {
            start(true);
            TestEnvironment.writeDevices("StubTracker", "gunA", "gunB");
            TestEnvironment.waitFor(() => deviceOf(0) == "gunA" && deviceOf(1) == "gunB");

            playersManager.moveDeviceDownForPlayerIndex(0);
            // The move raises the list event synchronously. gunA and gunB trade players, both
            // preferred devices are saved swapped, and the tracker learns gunA's new index.
            Assert.Equal(new[] { "gunB", "gunA" }, new[] { deviceOf(0), deviceOf(1) });
            Assert.Equal(new[] { "gunB", "gunA" }, new[] { savedPreferedDeviceId(0), savedPreferedDeviceId(1) });
            Assert.Contains("StubTracker: updatePlayerInfoForDevice gunA playerIndex 1", TestEnvironment.printed());

            // A second move within a second of the first is ignored, so gunB stays at player 0.
            playersManager.moveDeviceUpForPlayerIndex(1);
            Assert.Equal("gunB", deviceOf(0));

            // Waiting past one second lets the next move through, and it swaps the devices back.
            Thread.Sleep(1100);
            playersManager.moveDeviceUpForPlayerIndex(1);
            Assert.Equal(new[] { "gunA", "gunB" }, new[] { deviceOf(0), deviceOf(1) });
            Assert.Equal(new[] { "gunA", "gunB" }, new[] { savedPreferedDeviceId(0), savedPreferedDeviceId(1) });

            TestEnvironment.writeDevices("StubTracker", "gunB");
            TestEnvironment.waitFor(() => deviceOf(0) == null);
            // Each later move waits 1.1 s so the once-per-second limit cannot swallow it. Moving
            // gunB down into the empty player 1 and back up shows that a move also works with a
            // player who has no device.
            Thread.Sleep(1100);
            playersManager.moveDeviceDownForPlayerIndex(0);
            Assert.Equal(new[] { "gunB", null }, new[] { deviceOf(0), deviceOf(1) });
            Thread.Sleep(1100);
            playersManager.moveDeviceUpForPlayerIndex(1);
            Assert.Equal(new[] { null, "gunB" }, new[] { deviceOf(0), deviceOf(1) });
        }

        [Fact]
        public void knownPlayersAreListedOnStartOnlyWhenRemembering()
        {
            string knownPlayers = "playerSettings={\"0\":{\"selectedConnectorPlugin\":\"StubConnectorB\",\"preferedDeviceId\":\"gunA\"},\"1\":{\"selectedConnectorPlugin\":\"StubConnector\",\"preferedDeviceId\":\"gunB\"}}\n";

            start(true, knownPlayers);
            playersManager.listKnownPlayers();
            // With remembering on, listing alone shows both saved players, each still without a
            // device and each with its saved connector.
            Assert.Equal(new[] { 0, 1 }, devices.Keys.OrderBy((int playerIndex) => playerIndex));
            Assert.Null(deviceOf(0));
            Assert.Equal("StubConnectorB", connectorOf(0));

            // This second start makes new singletons. With remembering off, listing raises an
            // empty list, so the saved players do not appear.
            start(false, knownPlayers);
            playersManager.listKnownPlayers();
            Assert.Empty(devices);
        }
    }
}
