/*
 * These tests check tracker and connector plugin discovery against stub plugins on disk. Each case
 * first calls TestEnvironment.reset with a configuration text, and the tests then expect
 * getInstance to build a fresh konfigurator from that state. The tracker tests check the stubs'
 * info and their saved enabled state, starting and stopping a tracker, and the conflicts that
 * follow. The connector test checks that an empty plugin folder is an error.
 */
using SpecificComponents;
using SpecificComponents.TrackerPluginKonfiguratorClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tracker.Tests
{
    public class TrackerPluginTests
    {
        [Fact]
        public void trackerPluginsAreFoundWithTheirInfoAndSavedStateAndABrokenOneIsAnError()
        {
            // The saved settings enable only StubTrackerB, so StubTracker should come up disabled.
            TestEnvironment.reset("[trackerPlugin]\ntrackerPluginSettings=[{\"identifier\":\"StubTrackerB\",\"enabled\":true}]\n");

            TrackerPluginKonfigurator konfigurator = TrackerPluginKonfigurator.getInstance();

            // Sorting by identifier keeps the expected arrays independent of the order in which
            // plugins are discovered.
            List<TrackingPluginKonfiguratorInfo> plugins = konfigurator.getTrackerPluginList().OrderBy((TrackingPluginKonfiguratorInfo info) => info.pluginIdentifier).ToList();
            Assert.Equal(new[] { "StubTracker", "StubTrackerB" }, plugins.Select((TrackingPluginKonfiguratorInfo info) => info.trackerInfo.name));
            Assert.Equal(new[] { false, true }, plugins.Select((TrackingPluginKonfiguratorInfo info) => info.enabled));
            Assert.Equal(2, konfigurator.trackerInfoList.Count);
            // Loading the stub calls its updateAppInfo, and the stub prints that call, so the
            // output proves the call happened.
            Assert.Contains("StubTracker: updateAppInfo version ", TestEnvironment.printed());

            TestEnvironment.reset("");
            string brokenPluginPath = TestEnvironment.baseDirectory + "TrackerPlugins/Broken.ltplugin";
            File.WriteAllText(brokenPluginPath, "not an assembly");
            try
            {
                // Both calls must throw, so a failed load must not leave a working instance
                // behind.
                Assert.Throws<BadImageFormatException>(() => TrackerPluginKonfigurator.getInstance());
                Assert.Throws<BadImageFormatException>(() => TrackerPluginKonfigurator.getInstance());
            }
            finally
            {
                File.Delete(brokenPluginPath);
            }
            // Once the bad file is gone, loading succeeds again with the two stubs.
            Assert.Equal(2, TrackerPluginKonfigurator.getInstance().getTrackerPluginList().Count);
        }

        [Fact]
        public void enablingATrackerStartsAndSavesItAndItsConflictsAreReported()
        {
            TestEnvironment.reset("");
            TrackerPluginKonfigurator konfigurator = TrackerPluginKonfigurator.getInstance();
            int indexOfB = konfigurator.getTrackerPluginList().FindIndex((TrackingPluginKonfiguratorInfo info) => info.pluginIdentifier == "StubTrackerB");
            // StubTracker is still disabled here, and B reports no conflicts.
            Assert.Empty(konfigurator.getActualConflictingPlugins(indexOfB));

            konfigurator.setEnabledStatus("StubTracker", true);
            // The init message may appear only after setEnabledStatus returns, so the test polls
            // for it.
            TestEnvironment.waitFor(() => TestEnvironment.printed().Contains("StubTracker: onTrackerInit"));
            // A fresh settings object is read, so the check proves the enabled state was saved.
            Assert.True(TrackerPluginSettings.create().getTrackerPluginSetting("StubTracker").enabled);
            Assert.Equal("StubTracker", konfigurator.getActualConflictingPlugins(indexOfB).Single().pluginIdentifier);

            konfigurator.setEnabledStatus("StubTracker", false);
            TestEnvironment.waitFor(() => TestEnvironment.printed().Contains("StubTracker: onTrackerDeInit"));
            Assert.False(TrackerPluginSettings.create().getTrackerPluginSetting("StubTracker").enabled);
            Assert.Empty(konfigurator.getActualConflictingPlugins(indexOfB));
        }

        [Fact]
        public void connectorPluginsAreFoundAndHavingNoneIsAnError()
        {
            TestEnvironment.reset("");
            Assert.Equal(new[] { "StubConnector", "StubConnectorB" }, ConnectorPluginKonfigurator.getInstance().getKnownPluginInfos().Select((ConnectorPluginKonfiguratorInfo info) => info.pluginIdentifier).OrderBy((string identifier) => identifier));

            TestEnvironment.reset("");
            string connectorPluginsPath = TestEnvironment.baseDirectory + "ConnectorPlugins";
            // The real folder is hidden and an empty one takes its place, so no connector plugin
            // is found.
            Directory.Move(connectorPluginsPath, connectorPluginsPath + ".hidden");
            Directory.CreateDirectory(connectorPluginsPath);
            try
            {
                // xUnit's Assert.Throws wants exactly Exception, not a subclass.
                Assert.Throws<Exception>(() => ConnectorPluginKonfigurator.getInstance());
            }
            finally
            {
                // The folder is restored even if the assertion fails, so later tests still find
                // the stubs.
                Directory.Delete(connectorPluginsPath);
                Directory.Move(connectorPluginsPath + ".hidden", connectorPluginsPath);
            }
        }
    }
}
