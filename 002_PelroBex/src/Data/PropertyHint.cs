/*
 * Holds one property's mapping hint; the brokers section handler leaves Field null for ignored
 * properties that give no field.
 */
using System;




namespace PelroBex.Data {
	[Serializable]
	public class PropertyHint {
		public string Name;
		public string Field;
		public bool Ignore;

		public PropertyHint(string name, string field, bool ignore) {
			Name = name;
			Field = field;
			Ignore = ignore;
		}
	}
}
