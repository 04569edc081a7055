/*
 * Describes one tracker plugin: its identifier, enabled flag and tracker info.
 */
using ClassLibraryPlugin;

namespace SpecificComponents
{
    public class TrackingPluginKonfiguratorInfo
    {
        public TrackerInfo trackerInfo;
        public bool enabled;
        public string pluginIdentifier;
    }
}
