/*
 * Builds a fixed-size window in code. In Load it fills the connector and tracker lists from their
 * configurators and subscribes to the tip and player-list events. Each player-list event replaces
 * players and shownPlayerIndexes, and the selection handlers then read these to map a row to a
 * player index. User actions go straight to the singletons (moving a device, switching a player's
 * connector, enabling a tracker), and all trackers are unloaded when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SpecificComponents
{
    /// <summary>
    /// Shows the player slots, the connector plugin of the selected player, the tracker plugins
    /// and the tip of the day. Events from tracker threads and timers are marshalled with
    /// BeginInvoke, so a tracker thread never waits for the UI thread.
    /// </summary>
    class MainForm : Form
    {
        private ListBox playerListBox = new ListBox();
        private ComboBox connectorComboBox = new ComboBox();
        private Button upButton = new Button();
        private Button downButton = new Button();
        private CheckedListBox trackerCheckedListBox = new CheckedListBox();
        private Label tipLabel = new Label();

        private PlayersManager playersManager;
        private Dictionary<int, Player> players = new Dictionary<int, Player>();
        // Player index of each row in playerListBox.
        private List<int> shownPlayerIndexes = new List<int>();

        public MainForm()
        {
            Text = "Tracker";
            ClientSize = new System.Drawing.Size(560, 330);
            playerListBox.Bounds = new System.Drawing.Rectangle(10, 10, 330, 250);
            connectorComboBox.Bounds = new System.Drawing.Rectangle(350, 10, 200, 25);
            connectorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            upButton.Bounds = new System.Drawing.Rectangle(350, 45, 95, 28);
            upButton.Text = "Up";
            downButton.Bounds = new System.Drawing.Rectangle(455, 45, 95, 28);
            downButton.Text = "Down";
            trackerCheckedListBox.Bounds = new System.Drawing.Rectangle(350, 85, 200, 175);
            trackerCheckedListBox.CheckOnClick = true;
            tipLabel.Bounds = new System.Drawing.Rectangle(10, 270, 540, 50);
            Controls.AddRange(new Control[] { playerListBox, connectorComboBox, upButton, downButton, trackerCheckedListBox, tipLabel });

            Load += MainForm_Load;
            FormClosing += (object sender, FormClosingEventArgs e) => TrackerPluginKonfigurator.getInstance().unloadAllTrackers();
            playerListBox.SelectedIndexChanged += (object sender, EventArgs e) => showSelectedPlayer();
            connectorComboBox.SelectionChangeCommitted += ConnectorComboBox_SelectionChangeCommitted;
            upButton.Click += (object sender, EventArgs e) => playersManager.moveDeviceUpForPlayerIndex(getSelectedPlayerIndex());
            downButton.Click += (object sender, EventArgs e) => playersManager.moveDeviceDownForPlayerIndex(getSelectedPlayerIndex());
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            foreach (ConnectorPluginKonfiguratorInfo info in ConnectorPluginKonfigurator.getInstance().getKnownPluginInfos())
            {
                connectorComboBox.Items.Add(info.pluginIdentifier);
            }

            foreach (TrackingPluginKonfiguratorInfo info in TrackerPluginKonfigurator.getInstance().getTrackerPluginList())
            {
                trackerCheckedListBox.Items.Add(info.trackerInfo.name, info.enabled);
            }
            // Attached after the items are added, so building the list never reaches
            // setEnabledStatus.
            trackerCheckedListBox.ItemCheck += TrackerCheckedListBox_ItemCheck;

            TipOfTheDay.getInstance().onChangeTip += (string tip) => BeginInvoke(new Action(() => tipLabel.Text = tip));

            playersManager = PlayersManager.getInstance();
            playersManager.onPlayerListChanged += (Dictionary<int, Player> playerList, int totalPlayerCount, int? scrollToPlayerIndex) =>
            {
                BeginInvoke(new Action(() => showPlayers(playerList, scrollToPlayerIndex)));
            };
            // Runs after the handler is attached. The list it raises reaches showPlayers through
            // the queued BeginInvoke, after Load has returned.
            playersManager.listKnownPlayers();
        }

        private void showPlayers(Dictionary<int, Player> playerList, int? scrollToPlayerIndex)
        {
            players = playerList;
            // Rows are sorted by player index. For keys {2, 0}, row 0 is player 0 and row 1 is
            // player 2, labelled "Player 3" because labels count from 1.
            shownPlayerIndexes = playerList.Keys.OrderBy((int playerIndex) => playerIndex).ToList();
            // Clearing the items drops the selection, and it is restored only when
            // scrollToPlayerIndex is given.
            playerListBox.Items.Clear();
            foreach (int playerIndex in shownPlayerIndexes)
            {
                Player player = playerList[playerIndex];
                string device = player.deviceIsConnected ? "device " + player.actualUsedDeviceSettings.deviceId : "no device";
                playerListBox.Items.Add("Player " + (playerIndex + 1) + ": " + device + ", " + player.actualPlayerSetting.selectedConnectorPlugin);
            }
            if (scrollToPlayerIndex.HasValue)
            {
                // IndexOf gives -1 for a player not in the list, which leaves no row selected.
                playerListBox.SelectedIndex = shownPlayerIndexes.IndexOf(scrollToPlayerIndex.Value);
            }
            // Brings the connector box and buttons in line with the new selection, or with no
            // selection.
            showSelectedPlayer();
        }

        private int getSelectedPlayerIndex()
        {
            // Maps the selected row back through shownPlayerIndexes. With no row selected,
            // SelectedIndex is -1 and the list indexer throws.
            return shownPlayerIndexes[playerListBox.SelectedIndex];
        }

        private void showSelectedPlayer()
        {
            bool playerSelected = playerListBox.SelectedIndex != -1;
            // With no selection, player stays null and each && below stops before touching it.
            Player player = playerSelected ? players[getSelectedPlayerIndex()] : null;
            connectorComboBox.Enabled = playerSelected;
            connectorComboBox.SelectedItem = playerSelected ? player.actualPlayerSetting.selectedConnectorPlugin : null;
            // Up needs a player above, so player index 0 cannot move up. Down has no upper limit
            // here.
            upButton.Enabled = playerSelected && player.deviceIsConnected && getSelectedPlayerIndex() > 0;
            downButton.Enabled = playerSelected && player.deviceIsConnected;
        }

        /// <summary>
        /// Raised only for a choice the user commits, not when showSelectedPlayer sets
        /// SelectedItem, so refreshing the box does not re-enter this handler.
        /// </summary>
        private void ConnectorComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            int playerIndex = getSelectedPlayerIndex();
            PlayerSetting playerSetting = players[playerIndex].actualPlayerSetting;
            playerSetting.selectedConnectorPlugin = (string)connectorComboBox.SelectedItem;
            // The choice is saved through PlayerKonfigurator first. The manager then swaps the
            // running connector, and the list is redrawn with the same player still selected.
            PlayerKonfigurator.getInstance().setPlayerSettingByIndex(playerIndex, playerSetting);
            playersManager.setConnectorPluginWrapperForPlayer(playerIndex, playerSetting.selectedConnectorPlugin);
            showPlayers(players, playerIndex);
        }

        /// <summary>
        /// A tracker in conflict with an enabled one stays off.
        /// </summary>
        private void TrackerCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the check state changes, so setting NewValue to Unchecked
            // below keeps the box off. Unchecking skips the conflict check and is always passed
            // on.
            bool enable = e.NewValue == CheckState.Checked;
            TrackerPluginKonfigurator trackerPluginKonfigurator = TrackerPluginKonfigurator.getInstance();
            List<TrackingPluginKonfiguratorInfo> conflictingPlugins = trackerPluginKonfigurator.getActualConflictingPlugins(e.Index);
            if (enable && conflictingPlugins.Count > 0)
            {
                e.NewValue = CheckState.Unchecked;
                MessageBox.Show("Conflicts with: " + string.Join(", ", conflictingPlugins.Select((TrackingPluginKonfiguratorInfo info) => info.trackerInfo.name)));
                return;
            }
            // e.Index is the row, which follows the order getTrackerPluginList gave in Load.
            trackerPluginKonfigurator.setEnabledStatus(e.Index, enable);
        }
    }
}
