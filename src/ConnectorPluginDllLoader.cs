using ClassLibraryPlugin;
using System;
using System.Reflection;

namespace SpecificComponents
{
    public class ConnectorPluginWrapper
    {
        public ConnectorPlugin connectorPlugin;
    }

    /// <summary>
    /// Creates a new connector plugin object on every call, so each player slot has its own.
    /// </summary>
    class ConnectorPluginDllLoader
    {
        public static ConnectorPluginDllLoader create()
        {
            return new ConnectorPluginDllLoader();
        }

        /// <summary>
        /// The type must be named "Identifier.Identifier" in ConnectorPlugins\Identifier.cplugin.
        /// </summary>
        public ConnectorPluginWrapper loadDll(string connectorPluginIdentifier)
        {
            string dllFilesPath = AppDomain.CurrentDomain.BaseDirectory;
            string pluginFilePath = dllFilesPath + "ConnectorPlugins\\" + connectorPluginIdentifier + ".cplugin";
            Assembly pluginAssembly = Assembly.LoadFrom(pluginFilePath);

            Type pluginType = pluginAssembly.GetType(connectorPluginIdentifier + "." + connectorPluginIdentifier, true, true);
            ConnectorPluginWrapper connectorPluginWrapper = new ConnectorPluginWrapper();
            connectorPluginWrapper.connectorPlugin = (ConnectorPlugin)Activator.CreateInstance(pluginType);
            return connectorPluginWrapper;
        }
    }
}
