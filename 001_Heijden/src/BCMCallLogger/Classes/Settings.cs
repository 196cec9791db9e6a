using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BCMCallLogger.Classes
{
    /// <summary>
    /// The program's settings, kept as plain "name=value" lines in BCMCallLogger/settings.txt
    /// under the user's application data folder. Loaded on construction; Save writes them back.
    /// The first run is recorded when the settings file is created, and the demo days are counted
    /// from it; a settings file without a readable first run counts the demo as ended.
    /// </summary>
    public class Settings
    {
        public String LogFilePath = "n/a";
        public String DatabasePath = "n/a";
        public String DatabaseType = "access";
        public String Licensee = "";
        public String LicenseCode = "";
        public DateTime FirstRun = DateTime.Now;

        public static String Folder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BCMCallLogger"); }
        }

        public static String FileName
        {
            get { return Path.Combine(Folder, "settings.txt"); }
        }

        public Settings()
        {
            Dictionary<String, String> values = new Dictionary<String, String>();
            bool exists = File.Exists(FileName);
            if (exists)
            {
                foreach (String line in File.ReadAllLines(FileName))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                        values[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            }

            values.TryGetValue("LogFilePath", out LogFilePath);
            values.TryGetValue("DatabasePath", out DatabasePath);
            values.TryGetValue("DatabaseType", out DatabaseType);
            values.TryGetValue("Licensee", out Licensee);
            values.TryGetValue("LicenseCode", out LicenseCode);
            LogFilePath = LogFilePath ?? "n/a";
            DatabasePath = DatabasePath ?? "n/a";
            DatabaseType = DatabaseType ?? "access";
            Licensee = Licensee ?? "";
            LicenseCode = LicenseCode ?? "";

            String firstRun;
            if (!exists)
            {
                FirstRun = DateTime.Now;
                Save();
            }
            else if (!values.TryGetValue("FirstRun", out firstRun) ||
                !DateTime.TryParseExact(firstRun, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out FirstRun))
            {
                FirstRun = DateTime.MinValue;
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllLines(FileName, new String[] {
                "LogFilePath=" + LogFilePath,
                "DatabasePath=" + DatabasePath,
                "DatabaseType=" + DatabaseType,
                "Licensee=" + Licensee,
                "LicenseCode=" + LicenseCode,
                "FirstRun=" + FirstRun.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) });
        }
    }
}
