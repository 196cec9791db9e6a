using System;
using System.Collections.Generic;
using System.Resources;

namespace PelroBex.Data
{
    /// <summary>
    /// Mapping hints class for object-datagram mapping
    /// </summary>
    [Serializable]
    public class MappingHints
    {
        /// <summary>
        /// Primary table
        /// </summary>
        public String PrimaryTable;

        /// <summary>
        /// The name of the column the specifies the "id" column
        /// </summary>
        public String Id;

        /// <summary>
        /// The name of the column the specifies the "modified" column
        /// </summary>
        public String Modified;

        /// <summary>
        /// All column hints
        /// </summary>
        public Dictionary<String, PropertyHint> Properties;

        /// <summary>
        /// Instance new mapping hints
        /// </summary>
        /// <param name="primaryTable">Primary table</param>
        /// <param name="properties">Property hints</param>
        public MappingHints( String primaryTable,
                             String id,
                             String modified,
                             Dictionary<String, PropertyHint> properties )
        {
            // The references are kept exactly as given; in particular the properties dictionary is
            // shared with the caller, so later changes to it show up here.
            PrimaryTable = primaryTable;
            Id = id;
            Modified = modified;
            Properties = properties;
        }

    }

}
