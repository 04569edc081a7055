/*
 * Resets the program's static state between tests by reflection. It de-initializes and empties the
 * tracker instance pool, nulls every non-public static field named instance, and puts in a new
 * settings.ini, new device files and a new console capture. Because all of this is shared by the
 * whole process, the assembly attribute turns off parallel test runs. waitFor polls for conditions
 * that plugin threads make true.
 */
using ClassLibraryPlugin;
using SpecificComponents;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tracker.Tests
{
    /// <summary>
    /// Gives each test fresh singletons, a settings.ini with the given text and a captured
    /// standard output, where the stand-in plugins print every call.
    /// </summary>
    static class TestEnvironment
    {
        public static readonly string baseDirectory;
        private static StringWriter output = new StringWriter();
        private static TextWriter synchronizedOutput = TextWriter.Synchronized(output);

        static TestEnvironment()
        {
            // The test domain's base directory has no trailing separator, unlike an application's,
            // and the plugin paths are built by appending to it.
            AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
            // Trimming and then appending leaves exactly one trailing '/'. baseDirectory is read
            // after this change, so the paths below are built by plain concatenation.
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
            baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        public static void reset(string settings)
        {
            // Each pooled entry's dllInstance is de-initialized before the pool is cleared, which
            // stops StubTracker's timer so it does not report devices into the next test's state.
            FieldInfo poolField = typeof(PlayersManager).Assembly.GetType("SpecificComponents.TrackerPluginDLLInstancePool").GetField("trackerPluginInstances", BindingFlags.NonPublic | BindingFlags.Static);
            IList pool = (IList)poolField.GetValue(null);
            foreach (object pooledPlugin in pool)
            {
                ((TrackerPlugin)pooledPlugin.GetType().GetField("dllInstance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pooledPlugin)).onTrackerDeInit();
            }
            pool.Clear();
            // Each type with such a field loses its instance, so getInstance in those classes, as
            // in AppInfoStatus, builds a fresh object.
            foreach (Type type in typeof(PlayersManager).Assembly.GetTypes())
            {
                FieldInfo instanceField = type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
                if (instanceField != null)
                {
                    instanceField.SetValue(null, null);
                }
            }
            // Requires a TrackerPlugins folder in the base directory. Deleting the device files
            // means no tracker sees a device left by an earlier test.
            foreach (string devicesFile in Directory.GetFiles(baseDirectory + "TrackerPlugins", "*.devices"))
            {
                File.Delete(devicesFile);
            }
            File.WriteAllText(baseDirectory + "settings.ini", settings);
            // A new writer on every reset makes printed() return only this test's output.
            output = new StringWriter();
            synchronizedOutput = TextWriter.Synchronized(output);
            Console.SetOut(synchronizedOutput);
        }

        public static string printed()
        {
            // The synchronized writer locks itself while it writes.
            lock (synchronizedOutput)
            {
                return output.ToString();
            }
        }

        public static void writeDevices(string trackerIdentifier, params string[] deviceIds)
        {
            // One device id per line. With no ids the file is empty, and StubTracker then reports
            // every device it knew as disconnected on its next poll.
            File.WriteAllLines(baseDirectory + "TrackerPlugins/" + trackerIdentifier + ".devices", deviceIds);
        }

        public static void waitFor(Func<bool> condition)
        {
            // Checks every 50 ms for up to 10 s, then asserts one last evaluation. A condition
            // that turns true at the very end still passes, and a timeout fails the test.
            for (int waited = 0; !condition() && waited < 10000; waited += 50)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }
    }
}
