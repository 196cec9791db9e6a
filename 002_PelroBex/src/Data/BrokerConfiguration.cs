namespace PelroBex.Data
{
    /// <summary>
    /// Describes a broker.
    /// </summary>
    public class BrokerConfiguration
    {
        /// <summary>
        /// Opaque name of the broker.
        /// </summary>
		public string Name;
        /// <summary>
        /// Fully qualified class name of the broker.
        /// </summary>
		public string ClassName;
        /// <summary>
        /// Maximum size of the broker cache.
        /// </summary>
		public int Ceiling;
        /// <summary>
        /// Maximum time an object may exist in the broker cache.
        /// </summary>
		public int Ttl;
        /// <summary>
        /// Maximum size of the relationship broker cache.
        /// </summary>
		public int RelationshipCeiling;
        /// <summary>
        /// Maximum time an relationship may exist in the relationship
        /// broker cache.
        /// </summary>
		public int RelationshipTtl;
        /// <summary>
        /// Maximum size of the relationship count broker cache.
        /// </summary>
		public int RelationshipCountCeiling;
        /// <summary>
        /// Maximum time a relationship count may exist in the
        /// relationship count broker cache.
        /// </summary>
		public int RelationshipCountTtl;
        /// <summary>
        /// The factory configuration (containing the connection and
        /// action identifiers for the data source) used by this
        /// broker.
        /// </summary>
		public FactoryConfiguration Factory;

        /// <summary>
        /// Stores every argument as given, with no checks; null names, a null factory and zero or
        /// negative sizes and lifetimes are kept unchanged. All fields are public and writable, so
        /// any holder can change the settings after construction. Whatever reads Ceiling and Ttl
        /// decides what zero or a negative value means, and nothing here rejects them.
        /// </summary>
        public BrokerConfiguration(string name, string className, int ceiling, int ttl,
            int relationshipCeiling, int relationshipTtl,
            int relationshipCountCeiling, int relationshipCountTtl,
            FactoryConfiguration factory)
        {
            this.Name = name;
            this.ClassName = className;
            this.Ceiling = ceiling;
            this.Ttl = ttl;
            this.RelationshipCeiling = relationshipCeiling;
            this.RelationshipTtl = relationshipTtl;
            this.RelationshipCountCeiling = relationshipCountCeiling;
            this.RelationshipCountTtl = relationshipCountTtl;
            this.Factory = factory;
        }
    }
}
