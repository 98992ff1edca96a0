/*
 * Loads the printer and scale settings from appSettings into static string properties, and writes
 * single settings back to the executable's configuration file. LoadConfiguration has to be called
 * before the properties hold values: until then they are null, and after it a key that is missing
 * reads as an empty string. UpdateConfiguration saves the file and refreshes the cached section,
 * but it does not change the properties, so LoadConfiguration must run again before the new value
 * is seen.
 */
using System.Configuration;

namespace Evvitro.PO.Backend
{
    /// <summary>
    /// Printer and scale settings of this computer, kept in the appSettings of the program's
    /// configuration file under the names of ConfigurationName.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// Each member's name, through ToString(), is the appSettings key that is read and written,
        /// so renaming a member moves its setting to a different key.
        /// </summary>
        public enum ConfigurationName { Printer, ScaleBrand, ScalePort, ScaleBaudRate, ScaleParity, ScaleBits, ScaleStopBits, ScaleComand }

        public static string Printer { get; private set; }
        public static string ScaleBrand { get; private set; }
        public static string ScalePort { get; private set; }
        public static string ScaleBaudRate { get; private set; }
        public static string ScaleParity { get; private set; }
        public static string ScaleBits { get; private set; }
        public static string ScaleStopBits { get; private set; }
        public static string ScaleComand { get; private set; }

        public static void LoadConfiguration()
        {
            // Discards the cached section, so the reads below go to the file on disk and pick up
            // values saved by UpdateConfiguration since the last load.
            ConfigurationManager.RefreshSection("appSettings");
            Printer = Read(ConfigurationName.Printer);
            ScaleBrand = Read(ConfigurationName.ScaleBrand);
            ScalePort = Read(ConfigurationName.ScalePort);
            ScaleBaudRate = Read(ConfigurationName.ScaleBaudRate);
            ScaleParity = Read(ConfigurationName.ScaleParity);
            ScaleBits = Read(ConfigurationName.ScaleBits);
            ScaleStopBits = Read(ConfigurationName.ScaleStopBits);
            ScaleComand = Read(ConfigurationName.ScaleComand);
        }

        /// <summary>Writes one setting and saves the configuration file.</summary>
        public static void UpdateConfiguration(ConfigurationName name, string value)
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            KeyValueConfigurationCollection settings = config.AppSettings.Settings;
            // The collection's indexer gives null for a key that is not in the file, so a setting
            // written for the first time is added instead of updated.
            if (settings[name.ToString()] == null)
                settings.Add(name.ToString(), value);
            else
                settings[name.ToString()].Value = value;
            // Modified writes back only the settings that changed in this configuration object.
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        private static string Read(ConfigurationName name)
        {
            // A key that is absent gives null from Get, which becomes an empty string, so callers
            // never receive null once the settings are loaded.
            return ConfigurationManager.AppSettings.Get(name.ToString()) ?? string.Empty;
        }
    }
}
