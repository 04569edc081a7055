/*
 * Keeps a table of player slots, each pairing a Player with a loaded connector plugin, and keeps
 * it in step with the device connect, disconnect and update events from TrackerPluginEventHandler.
 * A newly connected device goes to the connected player that already holds it, else to a
 * remembered slot, else to the first free slot. Its connector plugin is then loaded through
 * setConnectorPluginWrapperForPlayer, and the tracker plugin is told the device's player index.
 * Device updates are forwarded to the connector plugin of the slot holding that device. Moving a
 * device up or down swaps devices between neighbouring slots and reloads both connector plugins,
 * and slot changes are reported through onPlayerListChanged.
 */
using ClassLibraryPlugin;
using SharedGenericComponents;
using System.Collections.Generic;

namespace SpecificComponents
{
    class PlayersManager
    {
        #region Singelton
        private TrackerPluginEventHandler trackerPluginEventHandler;
        private TrackerPluginKonfigurator trackerPluginKonfigurator;
        private PlayerKonfigurator playerKonfigurator;
        private ConnectorPluginDllLoader connectorPluginDllLoader;
        /// <summary>
        /// Created lazily by getInstance; the constructor subscribes to tracker events, so the
        /// first getInstance call is what starts the manager listening.
        /// </summary>
        private static PlayersManager instance;
        private static int instanceCreateCount = 0;

        /// <summary>
        /// The dependencies are fetched from their own singletons, except the DLL loader, for which
        /// create() is called once, when the instance is first built.
        /// </summary>
        public static PlayersManager getInstance()
        {
            if (instance == null)
            {
                instance = new PlayersManager(
                    TrackerPluginEventHandler.getInstance(),
                    PlayerKonfigurator.getInstance(),
                    ConnectorPluginDllLoader.create(),
                    TrackerPluginKonfigurator.getInstance()
                );
            }
            return instance;
        }
        #endregion Singelton

        #region Properties
        // Player list key ist player index, e.g. playerIndex: 0 means Player 1
        private Dictionary<int, Player> playersList = new Dictionary<int, Player>();
        /// <summary>
        /// Keyed by the same player index as playersList. An entry appears when
        /// setConnectorPluginWrapperForPlayer runs for that index and is removed only by
        /// deleteConnectorPluginWrapperForDevice.
        /// </summary>
        private Dictionary<int, ConnectorPluginWrapper> connectorPluginList = new Dictionary<int, ConnectorPluginWrapper>();
        /// <summary>
        /// One debouncer is shared by both move methods, so a move up and a move down go through
        /// the same executeFirst gate.
        /// </summary>
        private EventDebouncer movePlayerEventDebouncer = EventDebouncer.create(1000);
        #endregion Properties

        #region Constructor
        private PlayersManager(
            TrackerPluginEventHandler trackerPluginEventHandler,
            PlayerKonfigurator playerKonfigurator,
            ConnectorPluginDllLoader connectorPluginDllLoader,
            TrackerPluginKonfigurator trackerPluginKonfigurator
        )
        {
            this.trackerPluginEventHandler = trackerPluginEventHandler;
            this.playerKonfigurator = playerKonfigurator;
            this.connectorPluginDllLoader = connectorPluginDllLoader;
            this.trackerPluginKonfigurator = trackerPluginKonfigurator;
            // Runs once per instance, so each tracker event reaches this manager through exactly
            // one handler.
            initEvents();
        }
        #endregion Constructor

        #region Events
        /// <summary>
        /// Raised at the end of setConnectorPluginWrapperForPlayer with the slot index whose
        /// connector plugin was just replaced.
        /// </summary>
        public event DelegateOnConnectorPluginChangedForPlayer onConnectorPluginChangedForPlayer;
        public delegate void DelegateOnConnectorPluginChangedForPlayer(int playerIndex);

        private void initEvents()
        {
            trackerPluginEventHandler.onDeviceConnected += TrackerPluginEventHandler_onDeviceConnected;
            trackerPluginEventHandler.onDeviceDisconnected += TrackerPluginEventHandler_onDeviceDisconnected;
            trackerPluginEventHandler.onDeviceUpdate += TrackerPluginEventHandler_onDeviceUpdate;
        }

        /// <summary>
        /// Routes a device update to the connector plugin of the slot currently holding that
        /// device. It reads connectorPluginList by index, so the slot is expected to have a loaded
        /// plugin.
        /// </summary>
        private void TrackerPluginEventHandler_onDeviceUpdate(
            string deviceId,
            DeviceInfo deviceInfo,
            TrackerPluginDeviceSetting deviceSetting,
            TrackerInfo trackerInfo,
            string trackerPluginIdentifier
        )
        {
            //Player with the attached device has to send the update
            int playerIndex = getPlayerIndexByDeviceId(deviceId);
            // -1 means no connected player holds this device id, so the update is dropped.
            if (playerIndex == -1)
            {
                return;
            }

            //Send update data to the right connector plugin for the player
            ConnectorPluginWrapper connectorPluginWrapper = connectorPluginList[playerIndex];
            // Updates that arrive before the connector plugin reports itself initialized are
            // discarded, not queued.
            if (connectorPluginWrapper.connectorPlugin.isInitialized())
            {
                connectorPluginWrapper.connectorPlugin.updateDeviceInfo(deviceInfo, trackerInfo);
            }
        }

        /// <summary>
        /// Uses the dictionary indexer, so an index with no loaded plugin throws
        /// KeyNotFoundException.
        /// </summary>
        public ConnectorPluginWrapper getConnectorPluginWrapperForPlayerIndex(int playerIndex)
        {
            return this.connectorPluginList[playerIndex];
        }

        /// <summary>
        /// Replaces the connector plugin of a slot. The old plugin is deinitialized before the new
        /// one is loaded and initialized, so two plugins never run for the same slot. The slot must
        /// already exist in playersList, otherwise reading its tracker plugin identifier throws.
        /// </summary>
        public void setConnectorPluginWrapperForPlayer(int playerIndex, string connectorPluginIdentifier)
        {
            // Read before anything changes, so the status handler below stays bound to the tracker
            // plugin the slot had when this connector plugin was loaded.
            string trackerPluginIdentifier = playersList[playerIndex].trackerPluginIdentifier;

            // On the first load for a slot there is no entry, so there is nothing to deinitialize.
            if (connectorPluginList.ContainsKey(playerIndex))
            {
                connectorPluginList[playerIndex].connectorPlugin.onConnectorDeInit();
            }


            connectorPluginList[playerIndex] = connectorPluginDllLoader.loadDll(connectorPluginIdentifier);
            // The new plugin receives its slot index and the full tracker info list, so it knows
            // which player it serves.
            connectorPluginList[playerIndex].connectorPlugin.onConnectorInit(playerIndex, trackerPluginKonfigurator.trackerInfoList);

            //Connect to status update event if supported,
            //its needed to display it in the tracker gui
            if (trackerPluginIdentifier != null)
            {
                // The lambda captures playerIndex and the tracker identifier. The handler is
                // attached to the fresh plugin instance only, so reloading a slot leaves one
                // active status handler per plugin.
                connectorPluginList[playerIndex].connectorPlugin.onUpdateConnectorStatus += (ConnectorStatus connectorStatus) => {
                    // Looked up on every status event, so status is forwarded only while the slot
                    // still has a connected device.
                    string deviceId = getDeviceIdByPlayerIndex(playerIndex);

                    if (deviceId != null)
                    {
                        TrackerPlugin trackerPlugin = TrackerPluginDLLInstancePool.getInstance(trackerPluginIdentifier);
                        trackerPlugin.updateConnectorStatusInfoForDevice(deviceId, connectorStatus);
                    }
                };
            }

            if (onConnectorPluginChangedForPlayer != null)
            {
                onConnectorPluginChangedForPlayer.Invoke(playerIndex);
            }
        }

        /// <summary>
        /// Deinitializes and drops the connector plugin of the slot that holds this device. It does
        /// nothing when no connected player holds the device or when the slot has no plugin.
        /// </summary>
        private void deleteConnectorPluginWrapperForDevice(string deviceId)
        {
            int playerIndex = getPlayerIndexByDeviceId(deviceId);

            if (playerIndex == -1)
            {
                return;
            }

            if (connectorPluginList.ContainsKey(playerIndex))
            {
                connectorPluginList[playerIndex].connectorPlugin.onConnectorDeInit();
                connectorPluginList.Remove(playerIndex);
            }
        }

        private void TrackerPluginEventHandler_onDeviceConnected(
            string deviceId,
            TrackerPluginDeviceSetting deviceSetting,
            TrackerInfo trackerInfo,
            string trackerPluginIdentifier
        )
        {
            addNewDevice(deviceId, deviceSetting, trackerInfo, trackerPluginIdentifier);
        }

        /// <summary>
        /// removeDevice finds the slot through deviceSetting.deviceId; the event handler looked
        /// that setting up by this same device id.
        /// </summary>
        private void TrackerPluginEventHandler_onDeviceDisconnected(
            string deviceId,
            TrackerPluginDeviceSetting deviceSetting,
            TrackerInfo trackerInfo,
            string trackerPluginIdentifier
        )
        {
            removeDevice(deviceSetting, trackerInfo, trackerPluginIdentifier);
        }

        public event DelegateOnPlayerListChanged onPlayerListChanged;
        /// <summary>
        /// Receivers get the live dictionary, getPseudoPlayerCount() as the slot count, and the
        /// index the list should scroll to.
        /// </summary>
        public delegate void DelegateOnPlayerListChanged(
            Dictionary<int, Player> playerList,
            int totalPlayerCount,
            int? scrollToPlayerIndex
        );
        #endregion Events

        #region Functions

        /// <summary>
        /// Returns the device id only for a slot whose player is connected, otherwise null. A
        /// missing slot throws KeyNotFoundException.
        /// </summary>
        private string getDeviceIdByPlayerIndex(int playerIndex)
        {
            if (playersList[playerIndex].deviceIsConnected)
            {
                return playersList[playerIndex].actualUsedDeviceSettings.deviceId;
            }
            return null;
        }

        /// <summary>
        /// Linear scan over all slots; returns -1 when no connected player uses this device id.
        /// </summary>
        private int getPlayerIndexByDeviceId(string deviceId)
        {
            int result = -1;
            foreach (KeyValuePair<int, Player> entry in playersList)
            {
                // deviceIsConnected is tested first, so a disconnected player's leftover device
                // settings never match.
                if (entry.Value.deviceIsConnected && entry.Value.actualUsedDeviceSettings.deviceId == deviceId)
                {
                    result = entry.Key; //Found player
                }
            }

            return result;
        }

        /// <summary>
        /// Only marks the player disconnected. The Player entry and its connector plugin stay in
        /// place, so the slot and its settings remain listed and can be reconnected.
        /// </summary>
        private void removeDevice(
            TrackerPluginDeviceSetting deviceSetting,
            TrackerInfo trackerInfo,
            string trackerPluginIdentifier
        )
        {
            //Check if the device is linked to a player
            int playerIndex = getPlayerIndexByDeviceId(deviceSetting.deviceId);
            if (playerIndex == -1)
            {
                return; //Device is not linked to any player
            }
            
            playersList[playerIndex].disconnectDevice();

            //Inform player list picture boxes about the change
            if (onPlayerListChanged != null)
            {
                onPlayerListChanged.Invoke(playersList, getPseudoPlayerCount(), playerIndex);
            }
        }

        /// <summary>
        /// Returns the highest player index plus one, for example 3 for keys {0, 1, 2}, and 0 for
        /// an empty list.
        /// </summary>
        private int getPseudoPlayerCount()
        {
            int result = -1;

            foreach (KeyValuePair<int, Player> entry in playersList)
            {
                if (entry.Key > result)
                {
                    result = entry.Key;
                }
            }

            return result + 1;
        }

        /// <summary>
        /// Chooses a slot in this order: a connected player already holding the device id; when
        /// devices are remembered, the slot the configuration remembers for it; otherwise the first
        /// index below MAX_PLAYER_COUNT with no player or a disconnected one. The slot's Player is
        /// then built, its connector plugin loaded, its settings saved, and the tracker plugin told
        /// the index.
        /// </summary>
        private void addNewDevice(
            string deviceId,
            TrackerPluginDeviceSetting deviceSetting,
            TrackerInfo trackerInfo,
            string trackerPluginIdentifier
        )
        {
            int playerIndex = getPlayerIndexByDeviceId(deviceId);
            // A connected player already owns this id, so the device is reapplied to that slot and
            // its connector plugin is reloaded. Settings are left untouched and nothing is added.
            if (playerIndex != -1)
            {
                playersList[playerIndex].applyDeviceToPlayer(deviceSetting, trackerPluginIdentifier);
                //Inform player list picture boxes about the change
                if (onPlayerListChanged != null)
                {
                    onPlayerListChanged.Invoke(playersList, getPseudoPlayerCount(), playerIndex);
                }

                TrackerPlugin trackerPlugin = TrackerPluginDLLInstancePool.getInstance(trackerPluginIdentifier);
                PlayerInfoForDevice reconnectedPlayerInfoForDevice = new PlayerInfoForDevice();
                reconnectedPlayerInfoForDevice.playerIndex = playerIndex;
                trackerPlugin.updatePlayerInfoForDevice(deviceSetting.deviceId, reconnectedPlayerInfoForDevice);

                setConnectorPluginWrapperForPlayer(playerIndex, playersList[playerIndex].actualPlayerSetting.selectedConnectorPlugin);
                return; //Device was already connected once
            }

            // A -1 result from the remembered lookup falls through to the free-slot search below.
            if (playerKonfigurator.getPlayerRememberDevices())
            {
                //Check if device was connected before, if config setting is set to true this usualy pics a left over settings
                //for a lender device
                playerIndex = playerKonfigurator.getPlayerIndexForRememberedDevice(deviceSetting.deviceId);
            }
            
            if (playerIndex == -1)
            {
                // Find next available player slot
                for (int i = 0; i < MAX_PLAYER_COUNT; i++)
                {
                    // Example with remembering off: keys {0, 1}, where 0 is connected and 1 is
                    // not, selects index 1. With remembering on and a non-empty preferedDeviceId
                    // saved for index 1, the search skips to index 2.
                    bool playerSlotIsEmpty = !playersList.ContainsKey(i) || playersList[i].deviceIsConnected == false;
                    if (playerSlotIsEmpty)
                    {
                        if (playerKonfigurator.getPlayerRememberDevices())
                        {
                            //Don't use the player if a config exists for it. Its remembered and reconnect is possible by user decision
                            if (playerKonfigurator.doesConfigExistsForPlayerIndex(i) &&
                                playerKonfigurator.getPlayerSettingByIndex(i).preferedDeviceId != "")
                            {
                                continue;
                            }
                            else
                            {
                                playerIndex = i;
                                break;
                            }
                        }
                        else
                        {
                            playerIndex = i;
                            break;
                        }
                    }
                }
            }

            PlayerSetting playerSetting = playerKonfigurator.getPlayerSettingByIndex(playerIndex);

            // Replaces any Player already stored at this index, including a disconnected one kept
            // by removeDevice.
            Player newPlayer = new Player(playerSetting, deviceSetting, trackerPluginIdentifier);
            playersList[playerIndex] = newPlayer;
            // Must come after the Player is stored, because setConnectorPluginWrapperForPlayer
            // reads playersList[playerIndex].trackerPluginIdentifier.
            setConnectorPluginWrapperForPlayer(playerIndex, newPlayer.actualPlayerSetting.selectedConnectorPlugin);

            if (playerKonfigurator.getPlayerRememberDevices())
            {
                // The slot now remembers this device, so a later reconnect can be sent back here
                // by getPlayerIndexForRememberedDevice.
                playerSetting.preferedDeviceId = deviceSetting.deviceId;
            }
            // The setting is saved even when remembering is off, with its preferred device id
            // unchanged.
            playerKonfigurator.setPlayerSettingByIndex(playerIndex, playerSetting);

            //Save linked device to player in tracking plugin device – remembered for disconnect.
            //When disconnected the tracking pluin does not know to which player it sends the device last
            //was connected
            TrackerPlugin plugin = TrackerPluginDLLInstancePool.getInstance(trackerPluginIdentifier);
            PlayerInfoForDevice playerInfoForDevice = new PlayerInfoForDevice();
            playerInfoForDevice.playerIndex = playerIndex;
            plugin.updatePlayerInfoForDevice(deviceSetting.deviceId, playerInfoForDevice);

            if (playerKonfigurator.getPlayerRememberDevices())
            {
                // Fills any index below the known player count that has no entry with a
                // device-less Player from its stored settings, so every remembered slot is listed
                // and has a connector plugin.
                for (int knownPlayerIndex = 0; knownPlayerIndex < playerKonfigurator.getKnownPlayerCount(); knownPlayerIndex++)
                {
                    if (playersList.ContainsKey(knownPlayerIndex) == false)
                    {
                        PlayerSetting knownPlayerSettings = playerKonfigurator.getPlayerSettingByIndex(knownPlayerIndex);
                        Player knownPlayer = new Player(knownPlayerSettings);
                        playersList[knownPlayerIndex] = knownPlayer;
                        setConnectorPluginWrapperForPlayer(knownPlayerIndex, knownPlayer.actualPlayerSetting.selectedConnectorPlugin);
                    }
                }
            }

            // Scrolls the listing to the slot the device was just given.
            if (onPlayerListChanged != null)
            {
                onPlayerListChanged.Invoke(playersList, getPseudoPlayerCount(), playerIndex);
            }
        }

        /// <summary>
        /// Upper bound of the free-slot search in addNewDevice, which checks indices 0 to
        /// MAX_PLAYER_COUNT - 1.
        /// </summary>
        public static int MAX_PLAYER_COUNT = 99;

        /// <summary>
        /// With remembering on, this performs the same gap filling as the end of addNewDevice. It
        /// raises onPlayerListChanged in every case and scrolls to index 0.
        /// </summary>
        public void listKnownPlayers()
        {
            if (playerKonfigurator.getPlayerRememberDevices())
            {
                // We could have more players in config than in playersList
                // We show all known player in config
                for (int playerIndex = 0; playerIndex < playerKonfigurator.getKnownPlayerCount(); playerIndex++)
                {
                    if (playersList.ContainsKey(playerIndex) == false)
                    {
                        PlayerSetting playerSettings = playerKonfigurator.getPlayerSettingByIndex(playerIndex);
                        Player player = new Player(playerSettings);
                        playersList[playerIndex] = player;
                        setConnectorPluginWrapperForPlayer(playerIndex, player.actualPlayerSetting.selectedConnectorPlugin);
                    }
                }
            }

            if (onPlayerListChanged != null)
            {
                onPlayerListChanged.Invoke(playersList, getPseudoPlayerCount(), 0);
            }
        }

        /// <summary>
        /// Swaps the devices of playerIndex and playerIndex + 1. Inside the debounced action,
        /// playerIndex must exist in playersList; the slot below it is created when missing.
        /// </summary>
        public void moveDeviceDownForPlayerIndex(int playerIndex)
        {
            movePlayerEventDebouncer.executeFirst(() =>
            {
                // If no playerList entry exists for playerIndex+1, show config for player with playerIndex+1,
                // for device attached to playerIndex
                if (playersList.ContainsKey(playerIndex + 1) == false)
                {
                    // Builds a device-less Player from the stored settings for the next index, so
                    // the swap always has a target slot.
                    PlayerSetting playerSettings = playerKonfigurator.getPlayerSettingByIndex(playerIndex + 1);
                    Player player = new Player(playerSettings);
                    playersList[playerIndex + 1] = player;
                    setConnectorPluginWrapperForPlayer(playerIndex + 1, player.actualPlayerSetting.selectedConnectorPlugin);
                }

                // The preferred device ids are swapped so remembered assignments follow the move;
                // both settings are then written back.
                if (playerKonfigurator.getPlayerRememberDevices())
                {
                    PlayerSetting currentPlayerSetting = playerKonfigurator.getPlayerSettingByIndex(playerIndex);
                    PlayerSetting targetPlayerSetting = playerKonfigurator.getPlayerSettingByIndex(playerIndex + 1);
                    string currentPlayerSettingPreferedDeviceId = currentPlayerSetting.preferedDeviceId;
                    string targetPlayerSettingPreferedDeviceId = targetPlayerSetting.preferedDeviceId;

                    currentPlayerSetting.preferedDeviceId = targetPlayerSettingPreferedDeviceId;
                    targetPlayerSetting.preferedDeviceId = currentPlayerSettingPreferedDeviceId;

                    playerKonfigurator.setPlayerSettingByIndex(playerIndex, currentPlayerSetting, true);
                    playerKonfigurator.setPlayerSettingByIndex(playerIndex + 1, targetPlayerSetting, true);
                }

                // Both sides are read before either is changed, because applyDeviceToPlayer and
                // disconnectDevice overwrite the player's device settings.
                TrackerPluginDeviceSetting currentDeviceSetting = playersList[playerIndex].actualUsedDeviceSettings;
                string currentTrackerPluginIdentifier = playersList[playerIndex].trackerPluginIdentifier;

                TrackerPluginDeviceSetting targetDeviceSetting = playersList[playerIndex + 1].actualUsedDeviceSettings;
                string targetTrackerPluginIdentifier = playersList[playerIndex + 1].trackerPluginIdentifier;

                // Example: slot 0 holds device A and slot 1 holds B, so afterwards slot 0 holds B
                // and slot 1 holds A. If slot 1 held nothing, slot 0 is disconnected and slot 1
                // receives A.
                if (targetDeviceSetting == null)
                {
                    //Is a device really connected to playerIndex + 1, if not disconnect the current player in list and delete his device id
                    playersList[playerIndex].disconnectDevice();
                }
                else
                {
                    //Take device from player after and give it to first player in list
                    playersList[playerIndex].applyDeviceToPlayer(
                        targetDeviceSetting,
                        targetTrackerPluginIdentifier
                    );

                    PlayerInfoForDevice playerInfoForDeviceA = new PlayerInfoForDevice();
                    playerInfoForDeviceA.playerIndex = playerIndex;
                    // The identifier is read after applyDeviceToPlayer, so this is the tracker
                    // plugin that owns the device moved into this slot.
                    TrackerPlugin trackerPluginForPlayerA = TrackerPluginDLLInstancePool.getInstance(playersList[playerIndex].trackerPluginIdentifier);
                    trackerPluginForPlayerA.updatePlayerInfoForDevice(targetDeviceSetting.deviceId, playerInfoForDeviceA);
                }

                if (currentDeviceSetting == null)
                {
                    playersList[playerIndex + 1].disconnectDevice();
                }
                else
                {
                    //Take device from player before and give it to player after in player list
                    playersList[playerIndex + 1].applyDeviceToPlayer(
                        currentDeviceSetting,
                        currentTrackerPluginIdentifier
                    );

                    PlayerInfoForDevice playerInfoForDeviceB = new PlayerInfoForDevice();
                    playerInfoForDeviceB.playerIndex = playerIndex + 1;
                    TrackerPlugin trackerPluginForPlayerB = TrackerPluginDLLInstancePool.getInstance(playersList[playerIndex + 1].trackerPluginIdentifier);
                    trackerPluginForPlayerB.updatePlayerInfoForDevice(currentDeviceSetting.deviceId, playerInfoForDeviceB);
                }


                // Both connector plugins are reloaded, so each is deinitialized and initialized
                // again with its slot's index and that slot's current tracker identifier.
                setConnectorPluginWrapperForPlayer(playerIndex, playersList[playerIndex].actualPlayerSetting.selectedConnectorPlugin);
                setConnectorPluginWrapperForPlayer(playerIndex + 1, playersList[playerIndex + 1].actualPlayerSetting.selectedConnectorPlugin);

                // Scrolls the listing to the slot the device moved down into.
                onPlayerListChanged(playersList, getPseudoPlayerCount(), playerIndex + 1);
            });
        }

        /// <summary>
        /// Mirror of moveDeviceDownForPlayerIndex for the slot above. No placeholder is created
        /// here, so playerIndex must be at least 1 and both playerIndex and playerIndex - 1 must
        /// already exist in playersList.
        /// </summary>
        public void moveDeviceUpForPlayerIndex(int playerIndex)
        {
            //Debounce so that on too fast clicking player order is in a consitant state
            movePlayerEventDebouncer.executeFirst(() =>
            {
                if (playerKonfigurator.getPlayerRememberDevices())
                {
                    PlayerSetting currentPlayerSetting = playerKonfigurator.getPlayerSettingByIndex(playerIndex);
                    PlayerSetting targetPlayerSetting = playerKonfigurator.getPlayerSettingByIndex(playerIndex - 1);
                    string currentPlayerSettingPreferedDeviceId = currentPlayerSetting.preferedDeviceId;
                    string targetPlayerSettingPreferedDeviceId = targetPlayerSetting.preferedDeviceId;

                    currentPlayerSetting.preferedDeviceId = targetPlayerSettingPreferedDeviceId;
                    targetPlayerSetting.preferedDeviceId = currentPlayerSettingPreferedDeviceId;

                    playerKonfigurator.setPlayerSettingByIndex(playerIndex, currentPlayerSetting, true);
                    playerKonfigurator.setPlayerSettingByIndex(playerIndex - 1, targetPlayerSetting, true);
                }

                // Both sides are read before either changes, for the same reason as in the
                // move-down case.
                TrackerPluginDeviceSetting currentDeviceSetting = playersList[playerIndex].actualUsedDeviceSettings;
                string currentTrackerPluginIdentifier = playersList[playerIndex].trackerPluginIdentifier;

                TrackerPluginDeviceSetting targetDeviceSetting = playersList[playerIndex - 1].actualUsedDeviceSettings;
                string targetTrackerPluginIdentifier = playersList[playerIndex - 1].trackerPluginIdentifier;

                // Example: slot 2 holds device A and slot 1 holds B, so afterwards slot 2 holds B
                // and slot 1 holds A. If slot 1 held nothing, slot 2 is disconnected and slot 1
                // receives A.
                if (targetDeviceSetting == null)
                {
                    //Is a device really connected to playerIndex - 1, if not disconnect the current player in list and delete his device id
                    playersList[playerIndex].disconnectDevice();
                }
                else
                {
                    //Take device from player before and give it to player after in player list
                    playersList[playerIndex].applyDeviceToPlayer(
                        targetDeviceSetting,
                        targetTrackerPluginIdentifier
                    );

                    PlayerInfoForDevice playerInfoForDeviceA = new PlayerInfoForDevice();
                    playerInfoForDeviceA.playerIndex = playerIndex;
                    TrackerPlugin trackerPluginForPlayerA = TrackerPluginDLLInstancePool.getInstance(playersList[playerIndex].trackerPluginIdentifier);
                    trackerPluginForPlayerA.updatePlayerInfoForDevice(targetDeviceSetting.deviceId, playerInfoForDeviceA);
                }

                if (currentDeviceSetting == null)
                {
                    playersList[playerIndex - 1].disconnectDevice();
                }
                else
                {
                    //Take device from player after and give it to first player in list
                    playersList[playerIndex - 1].applyDeviceToPlayer(
                        currentDeviceSetting,
                        currentTrackerPluginIdentifier
                    );

                    PlayerInfoForDevice playerInfoForDeviceB = new PlayerInfoForDevice();
                    playerInfoForDeviceB.playerIndex = playerIndex - 1;
                    TrackerPlugin trackerPluginForPlayerB = TrackerPluginDLLInstancePool.getInstance(playersList[playerIndex - 1].trackerPluginIdentifier);
                    trackerPluginForPlayerB.updatePlayerInfoForDevice(currentDeviceSetting.deviceId, playerInfoForDeviceB);
                }


                // Both connector plugins are reloaded so each is initialized for its slot's new
                // index and tracker plugin.
                setConnectorPluginWrapperForPlayer(playerIndex, playersList[playerIndex].actualPlayerSetting.selectedConnectorPlugin);
                setConnectorPluginWrapperForPlayer(playerIndex - 1, playersList[playerIndex - 1].actualPlayerSetting.selectedConnectorPlugin);

                // Scrolls the listing to the slot the device moved up into.
                onPlayerListChanged(playersList, getPseudoPlayerCount(), playerIndex - 1);
            });
        }
        #endregion Functions
    }
}
