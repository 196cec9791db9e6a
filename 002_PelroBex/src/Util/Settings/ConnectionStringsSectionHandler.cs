/*
 * Builds a ConnectionStringSettingsCollection from a section's child elements, applying them in
 * document order so a clear or remove affects only entries added before it.
 */
using System;
using System.Configuration;
using System.Xml;

namespace PelroBex.Util.Settings {
	/// <summary>
	/// Reads a connectionStrings section (add, remove, clear) into a
	/// ConnectionStringSettingsCollection.
	/// </summary>
	public class ConnectionStringsSectionHandler: IConfigurationSectionHandler {
		public ConnectionStringsSectionHandler() {
		}

		public Object Create(Object parent, Object configContext, XmlNode section) {
			ConnectionStringSettingsCollection settings = new ConnectionStringSettingsCollection();
			// A missing section gives an empty collection, not null.
			if (section == null) return settings;
			foreach (XmlNode node in section.ChildNodes) {
				if (node.NodeType != XmlNodeType.Element) continue;
				if (node.Name == "clear") settings.Clear();
				else if (node.Name == "remove") settings.Remove(node.Attributes["name"].Value);
				else if (node.Name == "add") {
					// providerName is optional and becomes an empty string when absent.
					XmlAttribute provider = node.Attributes["providerName"];
					settings.Add(new ConnectionStringSettings(node.Attributes["name"].Value,
						node.Attributes["connectionString"].Value, provider == null ? "" : provider.Value));
				}
			}
			return settings;
		}
	}
}
