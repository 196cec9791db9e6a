using System.Configuration;

namespace PelroBex.Data
{
    /// <summary>
    /// The tornenia/brokers section: the defaults and each broker's configuration.
    /// </summary>
    public class BrokersConfiguration
    {
        public int DefaultCeiling;
        public int DefaultTtl;
        public int DefaultRelationshipCeiling;
        public int DefaultRelationshipTtl;
        public int DefaultRelationshipCountCeiling;
        public int DefaultRelationshipCountTtl;
        public string DefaultFactoryConnection;
        public string DefaultSearchCriteria;
        public BrokerConfiguration[] Brokers;

        public BrokersConfiguration(int defaultCeiling, int defaultTtl, int defaultRelationshipCeiling, int defaultRelationshipTtl,
            int defaultRelationshipCountCeiling, int defaultRelationshipCountTtl, string defaultFactoryConnection,
            string defaultSearchCriteria, BrokerConfiguration[] brokers)
        {
            this.DefaultCeiling = defaultCeiling;
            this.DefaultTtl = defaultTtl;
            this.DefaultRelationshipCeiling = defaultRelationshipCeiling;
            this.DefaultRelationshipTtl = defaultRelationshipTtl;
            this.DefaultRelationshipCountCeiling = defaultRelationshipCountCeiling;
            this.DefaultRelationshipCountTtl = defaultRelationshipCountTtl;
            this.DefaultFactoryConnection = defaultFactoryConnection;
            this.DefaultSearchCriteria = defaultSearchCriteria;
            this.Brokers = brokers;
        }

        /// <summary>
        /// The broker of that name whose class is className, given as the full type name
        /// ("A.B.ItemBroker") or the short one ("ItemBroker"); the configured class may carry an
        /// assembly after a comma.
        /// </summary>
        public BrokerConfiguration GetBrokerConfiguration(string name, string className)
        {
            foreach (BrokerConfiguration broker in Brokers)
            {
                string configured = broker.ClassName.Split(',')[0].Trim();
                if (broker.Name == name && (configured == className || configured.EndsWith("." + className)))
                    return broker;
            }
            throw new ConfigurationErrorsException("No broker named \"" + name + "\" of class " + className + " in tornenia/brokers");
        }
    }
}
