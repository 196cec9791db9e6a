using System.Collections.Generic;

namespace PelroBex.Data
{
    /// <summary>
    /// A broker's factory as tornenia/brokers configures it: its class, connection, search
    /// criteria, the class it provides, its DML templates and mapping hints.
    /// </summary>
    public class FactoryConfiguration
    {
        public string Class;
        public string Connection;
        public string SearchCriteria;
        public string ProvidesClass;
        public Dictionary<string, string> Dml;
        public MappingHints MappingHints;
        public string BrokerName;
        public string BrokerClass;

        public FactoryConfiguration(string factoryClass, string connection, string searchCriteria, string providesClass,
            Dictionary<string, string> dml, MappingHints mappingHints, string brokerName, string brokerClass)
        {
            this.Class = factoryClass;
            this.Connection = connection;
            this.SearchCriteria = searchCriteria;
            this.ProvidesClass = providesClass;
            this.Dml = dml;
            this.MappingHints = mappingHints;
            this.BrokerName = brokerName;
            this.BrokerClass = brokerClass;
        }
    }
}
