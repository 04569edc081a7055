/*
 * Discovers tracker add-ons (*.ltplugin files in the TrackerPlugins folder), loads each through a
 * static pool that keeps one instance per identifier, and tracks whether each is enabled. Enabled
 * flags are read from TrackerPluginSettings at discovery and written back there whenever they
 * change. The info, identifier and index overloads of setEnabledStatus queue their change on a
 * ProcessQueue and also call the add-on's init or deinit hook, while unloadAllTrackers
 * deinitialises every add-on the settings mark as enabled. Lookups by index or identifier and the
 * conflict check all work on the list built by collectPlugins.
 */
using SharedGenericComponents;
using SpecificComponents.TrackerPluginKonfiguratorClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SpecificComponents
{
    public class TrackerPluginKonfigurator
    {
        private TrackerPluginKonfiguratorClasses.TrackerPluginSettings settings;
        private ProcessQueue setTrackerPluginStatusProcessQueue;

        private static TrackerPluginKonfigurator instance;
        private static int instanceCreateCount = 0;
        

        public static TrackerPluginKonfigurator getInstance()
        {
            if (instance == null)
            {
                TrackerPluginKonfigurator newInstance = new TrackerPluginKonfigurator(TrackerPluginSettings.create(), ProcessQueue.create(500));
                // Discovery runs once, on first successful access, so add-ons copied into the
                // folder afterwards are only seen if collectPlugins is called again.
                newInstance.collectPlugins();
                instance = newInstance;
            }

            return instance;
        }

        /// <summary>
        /// Replaced as a whole at the end of collectPlugins, so if loading an add-on throws midway
        /// the previous list stays in place.
        /// </summary>
        List<TrackingPluginKonfiguratorInfo> foundPlugins = new List<TrackingPluginKonfiguratorInfo>();

        /// <summary>
        /// Filled by collectPlugins but never cleared there, so each repeated call adds every
        /// discovered add-on again.
        /// </summary>
        public ClassLibraryPlugin.TrackerInfoList trackerInfoList = new ClassLibraryPlugin.TrackerInfoList();

        private TrackerPluginKonfigurator(TrackerPluginKonfiguratorClasses.TrackerPluginSettings settings, ProcessQueue setTrackerPluginStatusProcessQueue)
        {
            this.settings = settings;
            this.setTrackerPluginStatusProcessQueue = setTrackerPluginStatusProcessQueue;
        }

        public void collectPlugins()
        {
            string dllFilesPath = AppDomain.CurrentDomain.BaseDirectory;

            List<TrackingPluginKonfiguratorInfo> localFoundPlugins = new List<TrackingPluginKonfiguratorInfo>();

            DirectoryInfo dllPath = new DirectoryInfo(dllFilesPath + @"\TrackerPlugins");
            FileInfo[] dllFilesList = dllPath.GetFiles("*.ltplugin");

            foreach (FileInfo fileInfo in dllFilesList)
            {
                string pluginName = fileInfo.Name.Replace(".ltplugin", "");

                // Loads the assembly on the first use of this identifier; later calls reuse the
                // pooled instance, so a rescan does not reload add-ons.
                ClassLibraryPlugin.TrackerPlugin plugin = TrackerPluginDLLInstancePool.getInstance(pluginName);
                ClassLibraryPlugin.TrackerInfo trackerInfo = plugin.getTrackerInfo();
                
                TrackingPluginKonfiguratorInfo trackerPluginKonfiguratorInfo = new TrackingPluginKonfiguratorInfo();
                trackerPluginKonfiguratorInfo.trackerInfo = trackerInfo;
                // The enabled flag comes from the saved settings, keyed by the file name without
                // .ltplugin.
                trackerPluginKonfiguratorInfo.enabled = settings.getTrackerPluginSetting(pluginName).enabled;
                trackerPluginKonfiguratorInfo.pluginIdentifier = pluginName;

                this.trackerInfoList.Add(pluginName, trackerInfo);
                localFoundPlugins.Add(trackerPluginKonfiguratorInfo);

            }
            this.foundPlugins = localFoundPlugins;
        }

        public List<TrackingPluginKonfiguratorInfo> getTrackerPluginList()
        {
            return foundPlugins;
        }

        public TrackingPluginKonfiguratorInfo getTrackerPluginKonfigurationInfoByIndex(int index)
        {
            // An index outside 0 to Count-1 makes the list indexer throw
            // ArgumentOutOfRangeException.
            return foundPlugins[index];
        }

        public TrackingPluginKonfiguratorInfo getTrackerPluginKonfigurationInfoByIdentifier(string name)
        {
            // Linear scan with a case-sensitive ordinal comparison; returns the first match, or
            // null when nothing matches.
            for (int i = 0; i < foundPlugins.Count; i++)
            {
                if (foundPlugins[i].pluginIdentifier == name)
                {
                    return foundPlugins[i];
                }
            }
            return null;
        }

        public bool isTrackerEnabled(ClassLibraryPlugin.TrackerInfo trackerInfo)
        {
            // Reads the saved setting keyed by trackerInfo.name, not the in-memory flag of the
            // discovered add-on.
            return settings.getTrackerPluginSetting(trackerInfo.name).enabled;
        }


        /// <summary>
        /// Changes the in-memory flag and the saved setting at once, bypassing the queue and
        /// calling neither init nor deinit on the add-on; returns false when trackerInfo.name
        /// matches no discovered identifier.
        /// </summary>
        public bool setEnabledStatus(ClassLibraryPlugin.TrackerInfo trackerInfo, bool status)
        {
            TrackingPluginKonfiguratorInfo plugin = getTrackerPluginKonfigurationInfoByIdentifier(trackerInfo.name);
            if(plugin != null)
            {
                plugin.enabled = status;
                settings.setEnabledStatus(plugin.pluginIdentifier, status);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the enabled discovered add-ons that the add-on at index lists as incompatible;
        /// e.g. if it lists B and C, with B enabled and C disabled, the result holds only B.
        /// Enabled here means the in-memory flag.
        /// </summary>
        public List<TrackingPluginKonfiguratorInfo> getActualConflictingPlugins(int index)
        {
            List<TrackingPluginKonfiguratorInfo> konfiguratorInfos = new List<TrackingPluginKonfiguratorInfo>();

            TrackingPluginKonfiguratorInfo plugin = getTrackerPluginKonfigurationInfoByIndex(index);
            foreach (TrackingPluginKonfiguratorInfo info in foundPlugins)
            {
                foreach (string incompId in plugin.trackerInfo.incompatibleIdentifiers)
                {
                    if(info.pluginIdentifier == incompId)
                    {
                        if (info.enabled)
                        {
                            konfiguratorInfos.Add(info);
                        }
                    }
                }
            }
            return konfiguratorInfos;
        }

        public void setEnabledStatus(TrackingPluginKonfiguratorInfo plugin, bool status)
        {
            // The null check runs inside the queued action, so an unknown identifier from the
            // string overload is ignored rather than throwing. Inside the action the flag and the
            // setting change before the add-on's onTrackerInit or onTrackerDeInit runs.
            setTrackerPluginStatusProcessQueue.addAndExecuteAction(() => 
            {
                if (plugin != null)
                {
                    plugin.enabled = status;
                    settings.setEnabledStatus(plugin.pluginIdentifier, status);
                    ClassLibraryPlugin.TrackerPlugin pluginDll = TrackerPluginDLLInstancePool.getInstance(plugin.pluginIdentifier);
                    if (status)
                    {
                        pluginDll.onTrackerInit();
                    }
                    else
                    {
                        pluginDll.onTrackerDeInit();
                    }
                }
            });
            
        }

        public void setEnabledStatus(string identifier, bool status)
        {
            TrackingPluginKonfiguratorInfo plugin = getTrackerPluginKonfigurationInfoByIdentifier(identifier);
            setEnabledStatus(plugin, status);
        }

        public void setEnabledStatus(int index, bool status)
        {
            // The index lookup happens before queuing, so a bad index throws here in the caller.
            TrackingPluginKonfiguratorInfo plugin = getTrackerPluginKonfigurationInfoByIndex(index);
            setEnabledStatus(plugin, status);
        }

        /// <summary>
        /// Calls onTrackerDeInit directly, not through the queue, on each found add-on whose saved
        /// setting is enabled; disabled ones are left alone and no flag or setting is changed.
        /// </summary>
        public void unloadAllTrackers()
        {
            foreach (TrackingPluginKonfiguratorInfo trackingPluginKonfiguratorInfo in foundPlugins)
            {
                TrackingPluginKonfiguratorInfo plugin = getTrackerPluginKonfigurationInfoByIdentifier(trackingPluginKonfiguratorInfo.pluginIdentifier);
                if (plugin != null)
                {
                    TrackerPluginKonfiguratorClasses.TrackerPluginSetting pluginSetting = settings.getTrackerPluginSetting(plugin.pluginIdentifier);
                    ClassLibraryPlugin.TrackerPlugin pluginDll = TrackerPluginDLLInstancePool.getInstance(plugin.pluginIdentifier);
                    if (pluginSetting.enabled)
                    {
                        pluginDll.onTrackerDeInit();
                    }                    
                }
            }
        }

    }

    /// <summary>
    /// Static cache of loaded tracker add-ons with one entry per identifier, so each add-on
    /// assembly is loaded and instantiated only once.
    /// </summary>
    class TrackerPluginDLLInstancePool
    {
        private const string pluginPathName = "TrackerPlugins";
        private const string pluginFileNameEnd = "ltplugin";

        private ClassLibraryPlugin.TrackerPlugin dllInstance;
        private Type pluginType;

        public string trackerPluginIdentifier;

        static List<TrackerPluginDLLInstancePool> trackerPluginInstances = new List<TrackerPluginDLLInstancePool>();

        public static ClassLibraryPlugin.TrackerPlugin getInstance(string trackerPluginIdentifier)
        {
            TrackerPluginDLLInstancePool pluginInstance = null;
            // ForEach scans the whole list; if an identifier appeared twice the last match would
            // win, though getInstance only adds an entry on a miss.
            trackerPluginInstances.ForEach(delegate (TrackerPluginDLLInstancePool plugin)
            {
                if(plugin.trackerPluginIdentifier == trackerPluginIdentifier)
                {
                    pluginInstance = plugin;
                }
            });

            if(pluginInstance != null)
            {
                return pluginInstance.dllInstance;
            }

            pluginInstance = new TrackerPluginDLLInstancePool(trackerPluginIdentifier);
            // The entry is cached before updateAppInfo runs, so if that call throws, the loaded
            // add-on stays pooled and later calls return it without repeating updateAppInfo.
            trackerPluginInstances.Add(pluginInstance);

            pluginInstance.dllInstance.updateAppInfo(AppInfoStatus.getInstance().getActualAppInfoStatus());

            return pluginInstance.dllInstance;
        }


        private TrackerPluginDLLInstancePool(string trackerPluginIdentifier)
        {
            this.trackerPluginIdentifier = trackerPluginIdentifier;
            loadDll(trackerPluginIdentifier);
        }

        private void loadDll(string trackerPluginIdentifier)
        {
            string dllFilesPath = AppDomain.CurrentDomain.BaseDirectory;
            // BaseDirectory normally ends with a separator, so for identifier Foo this gives <base
            // directory>TrackerPlugins\Foo.ltplugin.
            string pluginFilePath = dllFilesPath + pluginPathName + "\\" + trackerPluginIdentifier + "." + pluginFileNameEnd;
            Assembly pluginAssembly = Assembly.LoadFrom(pluginFilePath);

            // GetTypes forces every type in the assembly to load and throws
            // ReflectionTypeLoadException if any cannot; its result is discarded.
            pluginAssembly.GetTypes();
            // The add-on class must be named after the identifier in a namespace of the same name,
            // e.g. Foo.Foo; the match ignores case and a missing type throws. CreateInstance needs
            // a public parameterless constructor, and the cast throws InvalidCastException unless
            // the type is a TrackerPlugin.
            pluginType = pluginAssembly.GetType(trackerPluginIdentifier + "." + trackerPluginIdentifier, true, true);
            dllInstance = (ClassLibraryPlugin.TrackerPlugin)Activator.CreateInstance(pluginType);
        }
    }
}
