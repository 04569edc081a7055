using SharedGenericComponents;
using System;

namespace SpecificComponents
{
    /// <summary>
    /// The application's one settings file, settings.ini in the application folder.
    /// </summary>
    class IniSettings
    {
        private static IniFile instance;

        public static IniFile getInstance()
        {
            if (instance == null)
            {
                instance = new IniFile(AppDomain.CurrentDomain.BaseDirectory + "settings.ini");
            }
            return instance;
        }
    }
}
