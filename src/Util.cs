/*
 * Builds file paths from app settings loaded from a config file beside the executing assembly, and
 * offers helpers to read bytes as text and to read a property by reflection. The static
 * constructor registers that config file before any member runs. GetPathCR joins the application
 * root, the configured config directory with a separator, and the element's relative value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Minotia.Configuration;
using System.Security.Cryptography;
using MinoTia.Utilities;



namespace MinoTia.aFine.Utils
{
    public static class Util
    {
        static Util()
        {
            try
            {
                // The file name is the assembly's directory, a backslash, the manifest module's
                // file name and ".config". Any exception shows a message box instead of
                // propagating, so later lookups may find no settings.
                ConfigurationManager.AddConfiguration(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\" +
                                                                Path.GetFileName(Assembly.GetExecutingAssembly().ManifestModule.Name) + ".config");
            }
            catch (Exception)
            { MessageBox.Show("missing aFine.Editors.dll.config");
            }
        }

        /// <summary>
        /// Constructs full path for configuration element
        /// </summary>
        /// <param name="appConfigElement">the App config element which store required file, for example "CoderRecorder.Dictionary.Synonims.Path"</param>
        /// <param name="missingComponent">the element is missing.</param>
        /// <returns>The full path</returns>
        public static string GetPathCR(string appConfigElement, string missingComponent)
        {
            string partialRef = ConfigurationManager.AppSettings[appConfigElement];
            Guard.IsNullOrEmpty(partialRef, "The " + missingComponent + " is missing from the configuration file!");
            string CR_ConfigDirSetting = GetConfigDir();
            // Example: root "C:\App\", ConfigDir "Cfg" and partial "dict.txt" give
            // "C:\App\Cfg\dict.txt" on Windows.
            return (CR_ConfigDirSetting + partialRef);
        }

        private static string GetConfigDir()
        {
            string CR_ConfigDir = ConfigurationManager.AppSettings["aFine.ConfigDir"];
            Guard.IsNullOrEmpty(CR_ConfigDir, "The Config Directory is missing from the configuration file.");
            string configDir = GetApplicationRootDir() + CR_ConfigDir + Path.DirectorySeparatorChar;
            return (configDir);
        }

        private static string GetApplicationRootDir()
        {
            string setting = ConfigurationManager.AppSettings["aFine.RootDir"];
            // A configured root is returned as written, with no separator added, while the
            // fallback ends with one.
            if (!string.IsNullOrEmpty(setting))
            {
                return setting;
            }
            string directoryName = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
            return (directoryName + Path.DirectorySeparatorChar);
        }

        internal static string GetString(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                // StreamReader detects the encoding from a byte order mark and otherwise reads
                // UTF-8.
                return new StreamReader(stream).ReadToEnd();
            }
            
        }

        /// <summary>
        /// The value of the named public property, e.g. the Patient table of a CdaDs.
        /// </summary>
        public static object GetProperty(object source, string propertyName)
        {
            // If no public property has that name, GetProperty returns null and the chained
            // GetValue call throws.
            return source.GetType().GetProperty(propertyName).GetValue(source, null);
        }

    }
}
