/*
 * Discovers connector add-ons by listing the *.cplugin files in the ConnectorPlugins folder under
 * the application base directory, and exposes their identifiers through a lazily created single
 * instance. getInstance builds that instance with the IniSettings instance and a new loader, runs
 * discovery, and only then stores it. Only file names are read here, and no add-on assembly is
 * loaded.
 */
using SharedGenericComponents;
using System;
using System.Collections.Generic;
using System.IO;

namespace SpecificComponents
{
    /// <summary>
    /// Holds one discovered connector add-on's identifier, which is its file name without the
    /// .cplugin ending.
    /// </summary>
    public class ConnectorPluginKonfiguratorInfo
    {
        public string pluginIdentifier;
    }

    public class ConnectorPluginKonfigurator
    {

        private IniFile iniSettings;
        private ConnectorPluginDllLoader connectorPluginDllLoader;
        private List<ConnectorPluginKonfiguratorInfo> knownPluginInfos = new List<ConnectorPluginKonfiguratorInfo>();

        private static ConnectorPluginKonfigurator instance;
        private static int instanceCreateCount = 0;

        public static ConnectorPluginKonfigurator getInstance()
        {
            // The instance field is set only after collectPlugins returns, so when discovery
            // throws the field stays null and the next call retries the whole scan.
            if (instance == null)
            {
                ConnectorPluginKonfigurator newInstance = new ConnectorPluginKonfigurator(IniSettings.getInstance(), ConnectorPluginDllLoader.create());
                newInstance.collectPlugins();
                instance = newInstance;
            }

            return instance;
        }

        private ConnectorPluginKonfigurator(SharedGenericComponents.IniFile iniSettings, ConnectorPluginDllLoader connectorPluginDllLoader)
        {
            this.iniSettings = iniSettings;
            this.connectorPluginDllLoader = connectorPluginDllLoader;        
        }
        private void collectPlugins()
        {
            string dllFilesPath = AppDomain.CurrentDomain.BaseDirectory;

            List<ConnectorPluginKonfiguratorInfo> localKnownPluginInfos = new List<ConnectorPluginKonfiguratorInfo>();

            // GetFiles throws DirectoryNotFoundException when the ConnectorPlugins folder is
            // absent, which also makes getInstance fail.
            DirectoryInfo dllPath = new DirectoryInfo(dllFilesPath + @"\ConnectorPlugins");
            FileInfo[] dllFilesList = dllPath.GetFiles("*.cplugin");

            foreach (FileInfo fileInfo in dllFilesList)
            {
                ConnectorPluginKonfiguratorInfo connectorPluginKonfiguratorInfo = new ConnectorPluginKonfiguratorInfo();
                // Replace removes every occurrence of the ending, e.g. "Serial.cplugin" becomes
                // "Serial".
                connectorPluginKonfiguratorInfo.pluginIdentifier = fileInfo.Name.Replace(".cplugin", "");
                localKnownPluginInfos.Add(connectorPluginKonfiguratorInfo);
            }

            // At least one connector add-on is required; with none, getInstance throws.
            if(localKnownPluginInfos.Count == 0)
            {
                throw new Exception("ConnectorPluginKonfigurator: no connector plugins available");
            }

            this.knownPluginInfos = localKnownPluginInfos;
        }

        /// <summary>
        /// Returns the field's own list rather than a copy, so any change a caller makes is seen by
        /// every other caller.
        /// </summary>
        public List<ConnectorPluginKonfiguratorInfo> getKnownPluginInfos()
        {
            return knownPluginInfos;
        }

    }
}
