/*
 * Reads configuration sections straight from a given XML config file, in the way
 * ConfigurationManager reads the application's own. GetConfig loads the file and finds a handler
 * through GetHandler: built-in ones serve appSettings and connectionStrings, and other sections
 * use the type declared under configSections. The handler then builds the section object.
 * appSettings goes through GetAppSettingsFileHandler, so its file attribute can pull in an
 * external settings file. The overloads without a file name read from the static mConfigFileName,
 * which has to be set before they are used.
 */
using System;
using System.IO;
using System.Xml;
using System.Configuration;
using System.Security.Permissions;

namespace PelroBex.Util.Settings {
	/// <summary>
	/// Thrown for unexpected or missing elements, for example by BrokersSectionHandler; as a
	/// ConfigurationErrorsException it is caught alongside other configuration errors.
	/// </summary>
	[Serializable]
	public class MissingAppSettingsException : ConfigurationErrorsException {
		public MissingAppSettingsException(string message)
			: base(message) { }

		public MissingAppSettingsException(string message, Exception innerException)
			: base(message, innerException) { }
	}

	public class ExplicitConfigurationSettings {
		protected const string APPSETTINGS_SECTION_NAME = "appSettings";
		protected const string CONNECTIONSTRINGS_SECTION_NAME = "connectionStrings";

		protected const string CONFIG_SECTIONS_PATH = "/configuration/configSections";
		protected const string CONFIG_SECTIONS_GROUP_PATH = "sectionGroup";
		protected const string CONFIG_SECTION_PATH = "section";

		/// <summary>
		/// Protected, since every member is static and the class is used without instances.
		/// </summary>
		protected ExplicitConfigurationSettings() { }

		public static object GetConfig(string sectionName, string configFileName) {
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, no external DTDs or entities are fetched while the file loads.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(configFileName);

			IConfigurationSectionHandler handler = GetHandler(sectionName, xmlDoc);
			// appSettings takes a separate path so that its file attribute is honoured.
			if (sectionName == APPSETTINGS_SECTION_NAME)
				return GetAppSettingsFileHandler(sectionName, handler, xmlDoc);
			else {
				// "//" finds the first element of that name anywhere in the document, so a section
				// path with a group ("group/name") is searched as that descendant path.
				// An undeclared or absent section reads as absent (null), as ConfigurationManager
				// gives it.
				XmlNode node = xmlDoc.SelectSingleNode("//" + sectionName);
				return handler == null || node == null ? null : handler.Create(null, null, node);
			}
		}

		/// <summary>
		/// Reads from mConfigFileName, which stays null until a caller assigns it.
		/// </summary>
		public static object GetConfig(string sectionName) {
			return GetConfig(sectionName, mConfigFileName);
		}

		/// <summary>
		/// Every read reloads and reparses the file, because nothing is cached. A file with no
		/// appSettings element gives an empty collection instead of null.
		/// </summary>
		public static System.Collections.Specialized.NameValueCollection AppSettings {
			get {
				System.Collections.Specialized.NameValueCollection settings = (System.Collections.Specialized.NameValueCollection)GetConfig(APPSETTINGS_SECTION_NAME);
				return settings == null 
					? new System.Collections.Specialized.NameValueCollection() : settings;
			}
		}

		/// <summary>
		/// Also reparses on every read, and falls back to an empty collection when the section is
		/// absent.
		/// </summary>
		public static ConnectionStringSettingsCollection ConnectionStrings {
			get {
				ConnectionStringSettingsCollection settings = (ConnectionStringSettingsCollection)GetConfig(CONNECTIONSTRINGS_SECTION_NAME);
				return settings == null
					? new ConnectionStringSettingsCollection() : settings;
			}
		}

		protected static IConfigurationSectionHandler GetHandler(string sectionName, XmlDocument xmlDoc) {	
			IConfigurationSectionHandler handler = null;

			if (sectionName == APPSETTINGS_SECTION_NAME)
				return new NameValueSectionHandler();
			else if (sectionName == CONNECTIONSTRINGS_SECTION_NAME)
				return new ConnectionStringsSectionHandler();
			else {
				// A name like "group/inner/section" looks in those nested sectionGroups, and a plain
				// name looks in configSections directly.
				string[] section = sectionName.Split('/');
				// "db/brokers" builds
				// "/configuration/configSections/sectionGroup[@name='db']/section[@name='brokers']".
				string nodePath = "/configuration/configSections";
				for (int i = 0; i < section.Length - 1; i++)
					nodePath += "/sectionGroup[@name='" + section[i] + "']";
				nodePath += "/section[@name='" + section[section.Length - 1] + "']";
				XmlNode node = xmlDoc.SelectSingleNode(nodePath);
				// An undeclared section, or one with no type named, has no handler (null).
				if (node == null) return handler;
				// The two-argument indexer looks up a type attribute that is in no namespace.
				string typeName = node.Attributes["type",""].Value;
				if (typeName == null || typeName.Length == 0) return handler;

				// Type.GetType returns null for a name it cannot resolve, and
				// Activator.CreateInstance then throws; a resolved type needs a public
				// parameterless constructor.
				Type type = Type.GetType(typeName);
				return (IConfigurationSectionHandler)Activator.CreateInstance(type);
			}
		}

		protected static object GetAppSettingsFileHandler(string sectionName, IConfigurationSectionHandler parentHandler, XmlDocument xmlDoc) {
			object result = null;
			XmlNode node = xmlDoc.SelectSingleNode("//" + sectionName);
			if (node == null) return null;
			// The file attribute is taken off the node, so the handler below reads the node
			// without it; the removed attribute is kept for the path.
			XmlAttribute elementAttribute = (XmlAttribute)node.Attributes.RemoveNamedItem("file");

			if (elementAttribute == null || elementAttribute.Value == null || elementAttribute.Value.Length == 0) {
				// Without an external file, the inline settings are all there is.
				return parentHandler.Create(null, null, node);
			}
			else {
				string externalFileName = elementAttribute.Value;
				// The name is relative to the configuration file's folder, as ConfigurationManager
				// reads it: "conf/a.config" beside "/app/web.config" is "/app/conf/a.config".
				string externalFilePath = Path.GetDirectoryName(new Uri(xmlDoc.BaseURI).LocalPath);
				string mergeFile = Path.Combine(externalFilePath, externalFileName);

				XmlDocument externalXmlDoc = new XmlDocument();
				externalXmlDoc.XmlResolver = null;
				// The external file is loaded with the same resolver setting as the main one.
				externalXmlDoc.Load(mergeFile);

				// The inline values are parsed first and passed as the parent, so the external
				// file's entries are applied on top of them.
				object parent = parentHandler.Create(null, null, node);
				IConfigurationSectionHandler mergeHandler = new NameValueSectionHandler();
				result = mergeHandler.Create(parent, null, externalXmlDoc.DocumentElement);

				return result;
			}
		}

		/// <summary>
		/// Public and static, so it is shared by every caller and by every overload that takes no
		/// file name.
		/// </summary>
		public static string mConfigFileName = null;
	}
}
