/*
 * Opens the executable's per-user roaming-and-local configuration and returns the parent of the
 * folder that holds its file, which is one level above the per-user settings folder.
 */
using System.Configuration;
using System.IO;

namespace WRecG.Common
{
    class IO
    {
        /// <summary>
        /// ユーザー別の保存しているフォルダの親フォルダを返す
        /// </summary>
        /// <returns></returns>
        public static string GetUserConfigPath()
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            string configFilePath = System.IO.Path.GetDirectoryName(config.FilePath);
            DirectoryInfo configFileFolderPath = Directory.GetParent(configFilePath);

            return configFileFolderPath.ToString();
        }
    }
}
