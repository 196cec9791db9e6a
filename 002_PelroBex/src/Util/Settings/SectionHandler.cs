/*
 * Configuration section handler that returns the section's XML node itself, so callers read the
 * node directly.
 */
using System;
using System.Configuration;
using System.Xml;

namespace PelroBex.Util.Settings {
	public class SectionHandler: IConfigurationSectionHandler {
		public SectionHandler() {
		}

		public Object Create(Object parent, Object configContext, XmlNode section) {
			return section;
		}
	}
}
