// Stand-in for the configuration library (Minotia.Configuration): application settings that
// plug-ins extend with the appSettings of their own configuration files.
using System.Collections.Specialized;
using System.IO;
using System.Xml;

namespace Minotia.Configuration
{
    public static class ConfigurationManager
    {
        private static readonly NameValueCollection _appSettings = new NameValueCollection(System.Configuration.ConfigurationManager.AppSettings);

        /// <summary>The host application's settings, then those added from other files.</summary>
        public static NameValueCollection AppSettings
        {
            get { return _appSettings; }
        }

        public static void AddConfiguration(string file)
        {
            XmlDocument document = new XmlDocument();
            using (Stream stream = File.OpenRead(file))
                document.Load(stream);
            foreach (XmlElement setting in document.SelectNodes("/configuration/appSettings/add"))
                _appSettings[setting.GetAttribute("key")] = setting.GetAttribute("value");
        }
    }
}
