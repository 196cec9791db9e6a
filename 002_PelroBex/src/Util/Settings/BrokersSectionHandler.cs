/*
 * Parses a brokers configuration section into a BrokersConfiguration. Section-level default
 * attributes are read first. Each <broker> child then becomes a BrokerConfiguration whose missing
 * attributes fall back to those defaults. Inside each broker, <factory> children are parsed, with
 * their <dml> statements and optional <mappingHints>, into a FactoryConfiguration. Comments are
 * skipped; unexpected elements throw MissingAppSettingsException or ConfigurationErrorsException,
 * and malformed numbers make int.Parse throw FormatException.
 */
using System;
using System.Configuration;
using System.Xml;
using System.Collections.Generic;
using PelroBex.Data;

namespace PelroBex.Util.Settings {
	public class BrokersSectionHandler : IConfigurationSectionHandler {
		/// <summary>
		/// Activator.CreateInstance in ExplicitConfigurationSettings.GetHandler builds this handler
		/// from its declared type name through this public parameterless constructor.
		/// </summary>
		public BrokersSectionHandler() { }

		/// <summary>
		/// Explicit interface implementation, so it can only be called through
		/// IConfigurationSectionHandler; parent and configContext are not used.
		/// </summary>
		object IConfigurationSectionHandler.Create(object parent, object configContext, XmlNode section) {
			if (section == null) return null;

			// Grab defaults
			int defaultCeiling = int.Parse(section.Attributes["defaultCeiling"].Value);
			// Like defaultCeiling, every default here is required on the section element: a
			// missing one gives a null attribute, and reading its Value throws
			// NullReferenceException.
			int defaultTtl = int.Parse(section.Attributes["defaultTtl"].Value);
			int defaultRelationshipCeiling = int.Parse(section.Attributes["defaultRelationshipCeiling"].Value);
			int defaultRelationshipTtl = int.Parse(section.Attributes["defaultRelationshipTtl"].Value);
			int defaultRelationshipCountCeiling = int.Parse(section.Attributes["defaultRelationshipCountCeiling"].Value);
			int defaultRelationshipCountTtl = int.Parse(section.Attributes["defaultRelationshipCountTtl"].Value);
			string defaultFactoryConnection = section.Attributes["defaultFactoryConnection"].Value;
			string defaultSearchCriteria = section.Attributes["defaultSearchCriteria"].Value;

			// Brokers are kept in document order; a section with no <broker> children yields an
			// empty array rather than an error.
			List<BrokerConfiguration> brokerList = new List<BrokerConfiguration>();

			foreach (XmlNode brokerNode in section.ChildNodes) {
				// we know that this node is a comment as Schemas don't allow users to define arbitrary nodes in sections,
				// excluding <![CDATA[]]> sections
				if (brokerNode.Name == "#comment") continue;
				else if (brokerNode.Name != "broker")
					throw new MissingAppSettingsException("Invalid node \"" + brokerNode.Name + "\" found in place of <broker/> node");

				// The name defaults to "Default", and each numeric setting falls back to the
				// section default; the class attribute is required.
				string brokerName = brokerNode.Attributes["name"] != null ? brokerNode.Attributes["name"].Value : "Default";
				string brokerClass = brokerNode.Attributes["class"].Value;
				int brokerCeiling = brokerNode.Attributes["ceiling"] != null ? int.Parse(brokerNode.Attributes["ceiling"].Value) : defaultCeiling;
				int brokerTtl = brokerNode.Attributes["ttl"] != null ? int.Parse(brokerNode.Attributes["ttl"].Value) : defaultTtl;
				int brokerRelationshipCeiling = brokerNode.Attributes["relationshipCeiling"] != null ? int.Parse(brokerNode.Attributes["relationshipCeiling"].Value) : defaultRelationshipCeiling;
				int brokerRelationshipTtl = brokerNode.Attributes["relationshipTtl"] != null ? int.Parse(brokerNode.Attributes["relationshipTtl"].Value) : defaultRelationshipTtl;
				int brokerRelationshipCountCeiling = brokerNode.Attributes["relationshipCountCeiling"] != null ? int.Parse(brokerNode.Attributes["relationshipCountCeiling"].Value) : defaultRelationshipCountCeiling;
				int brokerRelationshipCountTtl = brokerNode.Attributes["relationshipCountTtl"] != null ? int.Parse(brokerNode.Attributes["relationshipCountTtl"].Value) : defaultRelationshipCountTtl;

				// Reset for each broker, so a broker with no factory of its own cannot inherit the
				// previous broker's factory.
				FactoryConfiguration factoryConfig = null;

				foreach (XmlNode factoryNode in brokerNode.ChildNodes) {
					if (factoryNode.Name == "#comment") continue;
					else if (factoryNode.Name != "factory")
						throw new MissingAppSettingsException("Invalid node \"" + factoryNode.Name + "\" found in place of <factory/> node");

					// The class attribute is required. Connection and search criteria fall back to
					// the section defaults, and the provides, brokerClass and brokerName
					// attributes are optional.
					string factoryClass = factoryNode.Attributes["class"].Value;
					string factoryConnection = factoryNode.Attributes["connection"] != null ? factoryNode.Attributes["connection"].Value : defaultFactoryConnection;
					string factorySearchCriteria = factoryNode.Attributes["searchCriteria"] != null ? factoryNode.Attributes["searchCriteria"].Value : defaultSearchCriteria;
					string providedClass = factoryNode.Attributes["provides"] != null ? factoryNode.Attributes["provides"].Value : null;
					string brokerClassName = factoryNode.Attributes["brokerClass"] != null ? factoryNode.Attributes["brokerClass"].Value : null;
					string brokerClassBrokerName = factoryNode.Attributes["brokerName"] != null ? factoryNode.Attributes["brokerName"].Value : null;

					// The provides value must name an assembly: "A.B.Item" splits into one part
					// and throws, while "A.B.Item, Lib" splits into two.
					if (providedClass != null && providedClass.Split(',').Length < 2)
						throw new ConfigurationErrorsException("Broker " + brokerClass + ":" + brokerName + "'s factory (" + factoryClass +
						                                       ") didn't specify an assembly in its \"provides\" attribute");

					// Uses the same "Default" fallback as a broker without a name attribute.
					if (brokerClassBrokerName == null) brokerClassBrokerName = "Default";
					// Broker class name comes from the provided type: "A.B.Item, Lib" gives
					// "A.B.ItemBroker, Lib" (assembly keeps its leading space); the last dot is
					// looked for in the type name, as the assembly name may hold dots too.
					if (brokerClassName == null && providedClass != null) {
						// For "A.B.Item, Lib", the type part "A.B.Item" has its last dot at index
						// 3, so @namespace is "A.B." and className is "Item, Lib", which is cut to
						// "Item". With no dot, lastSpot is -1, so the namespace is empty.
						int lastSpot = providedClass.Split(',')[0].LastIndexOf('.');
						string @namespace = providedClass.Substring(0, lastSpot + 1);
						string className = providedClass.Substring(providedClass.Split(',')[0].LastIndexOf('.') + 1);
						string baseClassName = className.Split(',')[0];
						string remainder = "Broker,";
						string assembly = providedClass.Split(',')[1];
						brokerClassName = @namespace + baseClassName + remainder + assembly;
					}
					else if (brokerClassName == null) brokerClassName = "unmappedBrokerClass";

					// DML statements keyed by their name attribute, each holding the element's
					// inner text.
					Dictionary<string, string> dml = new Dictionary<string, string>();
					MappingHints mappingHints = null;

					// The type's simple name is taken from the provided class: "A.B.OrderItem,
					// Lib" gives "OrderItem", which is passed to
					// StringHelper.LowercaseFirstLetter. A primaryTable attribute on
					// <mappingHints> replaces it.
					string tableName = providedClass != null ? StringHelper.LowercaseFirstLetter(providedClass.Substring(providedClass.Split(',')[0].LastIndexOf('.') + 1).Split(',')[0]) : "unmappedTableName";

					// Only <dml> and <mappingHints> are allowed under a factory; comments and text
					// nodes are skipped.
					foreach (XmlNode node in factoryNode.ChildNodes) {
						if (node.Name == "#comment" || node.Name == "#text") continue;
						if (node.Name == "dml") {
							string dmlName = node.Attributes["name"].Value;
							string dmlText = node.InnerText;
							if (!dml.ContainsKey(dmlName)) dml.Add(dmlName, dmlText);
							else throw new ConfigurationErrorsException("Broker " + brokerClass + ":" + brokerName + "'s factory (" + factoryClass +
								") has a duplicate DML key for \"" + dmlName + "\"");
						}
						else if (node.Name == "mappingHints") {
							// Set before MappingHints is built below, so the override is what goes
							// into these hints.
							if (node.Attributes["primaryTable"] != null) {
								tableName = node.Attributes["primaryTable"].Value;
							}
							// Key and timestamp column names default to "id" and "modified", the
							// same defaults used when no <mappingHints> element exists.
							string id = node.Attributes["id"] != null ? node.Attributes["id"].Value : "id";
							string modified = node.Attributes["modified"] != null ? node.Attributes["modified"].Value : "modified";
							Dictionary<string, PropertyHint> propertyHints = new Dictionary<string, PropertyHint>();
							// Each child must be a <propertyHint> with a name. A field is required
							// unless ignore is true.
							foreach (XmlNode propHint in node.ChildNodes) {
								if (propHint.Name == "#comment") continue;
								if (propHint.Name != "propertyHint" || propHint.Attributes["name"] == null)
									throw new ConfigurationErrorsException("Broker " + brokerClass + ":" + brokerName + "'s factory (" + factoryClass +
										") has a misformed propertyHint tag");
								bool ignore = false;
								// bool.Parse accepts only "true" or "false", in any case, and
								// throws FormatException on anything else.
								if (propHint.Attributes["ignore"] != null) ignore = bool.Parse(propHint.Attributes["ignore"].Value);
								if (!ignore && propHint.Attributes["field"] == null)
									throw new ConfigurationErrorsException("Broker " + brokerClass + ":" + brokerName + "'s factory (" + factoryClass +
										") has a misformed propertyHint tag of name \"" + propHint.Attributes["name"].Value + "\"");
								string field = propHint.Attributes["field"] != null ? propHint.Attributes["field"].Value : null;
								// Dictionary.Add throws ArgumentException if two propertyHints
								// share a name.
								propertyHints.Add(propHint.Attributes["name"].Value, new PropertyHint(propHint.Attributes["name"].Value, field, ignore));
							}
							mappingHints = new MappingHints(tableName, id, modified, propertyHints);
						}
						else throw new MissingAppSettingsException("Invalid node \"" + node.Name + "\" found in place of <dml/> node");
					}

					// if the mappingHints hasn't been defined, create one with defaults
					if(mappingHints == null) mappingHints = new MappingHints(tableName, "id", "modified", new Dictionary<string, PropertyHint>());

					// Connection and search criteria are already resolved against the section
					// defaults at this point.
					factoryConfig = new FactoryConfiguration(factoryClass, factoryConnection, factorySearchCriteria, providedClass, dml, mappingHints, brokerClassBrokerName, brokerClassName);
				}

				// A broker without any <factory> child is rejected.
				if (factoryConfig == null) throw new MissingAppSettingsException("No factory specified for broker name \"" + brokerName + "\", class \"" + brokerClass + "\"");
				
				brokerList.Add(new BrokerConfiguration(brokerName, brokerClass, brokerCeiling, brokerTtl, 
					brokerRelationshipCeiling, brokerRelationshipTtl, brokerRelationshipCountCeiling, brokerRelationshipCountTtl, factoryConfig));
			}

			// The section defaults are passed on alongside the resolved per-broker values.
			return new BrokersConfiguration(defaultCeiling, defaultTtl, defaultRelationshipCeiling, defaultRelationshipTtl, defaultRelationshipCountCeiling, 
				defaultRelationshipCountTtl, defaultFactoryConnection, defaultSearchCriteria, brokerList.ToArray());
		}
	}
}
