/*
 * Lazily creates one shared instance, which builds a new AppInfo on every call that carries only
 * the product version Windows Forms reports for the running application.
 */
using ClassLibraryPlugin;
using System.Windows.Forms;

namespace SpecificComponents
{
    /// <summary>
    /// What the application tells every tracker plugin about itself.
    /// </summary>
    class AppInfoStatus
    {
        private static AppInfoStatus instance;

        public static AppInfoStatus getInstance()
        {
            if (instance == null)
            {
                instance = new AppInfoStatus();
            }
            return instance;
        }

        public AppInfo getActualAppInfoStatus()
        {
            AppInfo appInfo = new AppInfo();
            appInfo.version = Application.ProductVersion;
            return appInfo;
        }
    }
}
