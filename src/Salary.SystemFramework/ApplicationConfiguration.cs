using System;
using System.Collections;
using System.IO;

namespace Salary.SystemFramework
{
    /// <summary>
    /// The program's settings, read once from Salary.config beside the program: lines of
    /// name=value, and lines starting with # are comments.
    /// </summary>
    public class ApplicationConfiguration
    {
        private static Hashtable _Settings;

        private static string Setting(string name)
        {
            if (_Settings == null)
            {
                Hashtable settings = new Hashtable();
                foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Salary.config")))
                {
                    int eq = line.IndexOf('=');
                    if (line.TrimStart().StartsWith("#") || eq < 0) continue;
                    settings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
                _Settings = settings;
            }
            return (string)_Settings[name];
        }

        public static string ConnectionString
        {
            get { return Setting("ConnectionString"); }
        }

        /// <summary>
        /// Whether each update session writes its log into UpdateLog and UpdateLogDetail.
        /// </summary>
        public static bool UpdateLogInDB
        {
            get { return string.Equals(Setting("UpdateLogInDB"), "true", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// The full path of a file given relative to the configured folder; backslashes in the
        /// relative name separate folders.
        /// </summary>
        public static string GetFile(string relative)
        {
            return Path.Combine(AppContext.BaseDirectory, Setting("FileFolder"), relative.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
