using System.Configuration;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;
using System;
using System.Reflection;
using PelroBex.Data.Query;
using PelroBex.Util.Cache;
using PelroBex.Data.Search;
using PelroBex.Util;

namespace PelroBex.Data {
    /// <summary>
    /// Abstract base class for a data mapping/access object.
    /// </summary>
    public abstract class DmlFactory : Factory {
        /// <summary>
        /// Empty constructor for purposes of code-inheritance only.
        /// </summary>
        protected DmlFactory() {}

        /// <summary>
        /// Get this factory's configuration
        /// </summary>
        public abstract FactoryConfiguration FactoryConfiguration {
            get;
        }

        /// <summary>
        /// Return the objects with the passed IDs without grabbing them
        /// from the object cache
        /// </summary>
        /// <param name="ids">object ids</param>
        /// <returns>objects for IDs</returns>
        public abstract Cacheable[] GetsUncached(long[] ids);

        /// <summary>
        /// Run a query against the data source without using the object
        /// cache
        /// </summary>
        /// <param name="criteria">SearchCriteria of search</param>
        /// <returns>search result</returns>
        public abstract Relationship GetUncachedRelationship(SearchCriteria
            criteria);

        /// <summary>
        /// Get the number of IDs returned by running the specified query
        /// against the data source without using the object cache
        /// </summary>
        /// <param name="criteria">SearchCriteria of search</param>
        /// <returns>search result size</returns>
        public abstract long GetUncachedRelationshipCount(SearchCriteria criteria);

        /// <summary>
        /// Return the objects with the passed IDs without grabbing them
        /// from the object cache
        /// </summary>
        /// <param name="connection">DB connection to re-use</param>
        /// <param name="ids">object ids</param>
        /// <returns>objects for IDs</returns>
        public abstract Cacheable[] GetsUncached(AbstractedDatasourceConnection
            connection, long[] ids);

        /// <summary>
        /// Run a query against the data source without using the object
        /// cache
        /// </summary>
        /// <param name="connection">DB connection to re-use</param>
        /// <param name="criteria">SearchCriteria of search</param>
        /// <returns>search result</returns>
        public abstract Relationship GetUncachedRelationship
            (AbstractedDatasourceConnection connection, SearchCriteria
            criteria);

        /// <summary>
        /// Get the number of IDs returned by running the specified query
        /// against the data source without using the object cache
        /// </summary>
        /// <param name="connection">DB connection to re-use</param>
        /// <param name="criteria">SearchCriteria of search</param>
        /// <returns>search result size</returns>
        public abstract long GetUncachedRelationshipCount(AbstractedDatasourceConnection
            connection, SearchCriteria
            criteria);

        public virtual string GetDml(string function) {
            return GetDml(function, false);
        }

        /// <summary>
        /// Locked on the configuration so that two threads do not both generate a template and both
        /// try to add it to Dml.
        /// </summary>
        public virtual string GetDml(string function, bool includeIdInAdd) {
            string ret;
            Type target;

            lock (FactoryConfiguration)
            {
                // The Add that includes the id is kept apart from the one that doesn't.
                string key = includeIdInAdd ? function + "WithId" : function;
                if (FactoryConfiguration.Dml.ContainsKey(key)) {
                    // A template held in Dml, whether configured or generated earlier, is used as
                    // it is.
                    return FactoryConfiguration.Dml[key];
                } if (FactoryConfiguration.ProvidesClass == null) {
                    throw new ConfigurationErrorsException(
                        "Cannot automatically generate DML \"" + function + "\" " +
                        "template for " + FactoryConfiguration.Class + " as provides " +
                        "attribute was not set");
                }

                target = Type.GetType(FactoryConfiguration.ProvidesClass, true);

                List<string> fields = new List<string>();
                PropertyInfo[] props = target.GetProperties();

                foreach (PropertyInfo property in props) {
                    // Properties whose type has no base type, such as interfaces and object,
                    // are not arrays.
                    bool isArray = property.PropertyType.BaseType != null && property.PropertyType.BaseType.FullName == "System.Array";

                    // Never try and update the id or modified fields, never return
                    // arrays, nor ignored fields
                    if ((property.Name == "Id" && !includeIdInAdd) || property.Name ==
                        "Modified" || isArray || (FactoryConfiguration.MappingHints.
                        Properties.ContainsKey(property.Name)
                        && FactoryConfiguration.MappingHints.Properties[property.Name].Ignore)) {
                        continue;
                    }

                    // Get the field's name in this table
                    if (FactoryConfiguration.MappingHints.Properties.ContainsKey(property.Name))
                        fields.Add(FactoryConfiguration.MappingHints.Properties[property.Name].Field);
                    // No mapping hints; guess the field name
                    else if (!FactoryConfiguration.MappingHints.Properties.ContainsKey(
                        property.Name)) {
                        // If it's an object, add an Id to the field name (use the standard
                        // <Field>Id for the foreign key)
                        if (Array.IndexOf(property.PropertyType.GetInterfaces(),
                            typeof(Cacheable)) > -1) {
                            // A property of a Cacheable type maps to a foreign key column named
                            // after it, for example Owner becomes OwnerId.
                            fields.Add(property.Name + "Id");
                        } else {
                            fields.Add(property.Name);
                        }
                    }
                }

                if (fields.Count == 0) {
                    throw new ConfigurationErrorsException(
                        "Cannot automatically generate DML \"" + function + "\" " +
                        "template for " + FactoryConfiguration.Class + " as there are no fields to model");
                }

                switch (function) {
                    case "Add":
                        ret = "INSERT INTO " + FactoryConfiguration.MappingHints.PrimaryTable +
                            " (" + StringHelper.ToString(fields.ToArray(), ", ") + ", " +
                            FactoryConfiguration.MappingHints.Modified + ") VALUES (";

                        for (int i = 0; i < fields.Count; i++) {
                            ret += "?, ";
                        }

                        // One "?" is bound for each field, in the same order as fields, and the
                        // modified column is set by GETDATE().
                        ret += "GETDATE()) SELECT @@identity " + FactoryConfiguration
                            .MappingHints.Id;
                        break;
                    case "Gets":
                        ret = "SELECT " + FactoryConfiguration.MappingHints.Id + ", " +
                            FactoryConfiguration.MappingHints.Modified;

                        foreach (string field in fields) {
                            ret = ret + ", " + field;
                        }

                        // The "{Id}" placeholder is left for the scheme's PrepareQuery to fill in
                        // with the ID and range conditions.
                        ret = ret + " FROM " + FactoryConfiguration.MappingHints.PrimaryTable
                            + " WHERE {" + FactoryConfiguration.MappingHints.Id + "}";

                        break;
                    case "Criteria":
                        ret = "SELECT " + FactoryConfiguration.MappingHints.Id + ", " +
                            FactoryConfiguration.MappingHints.Modified + " FROM " +
                            FactoryConfiguration.MappingHints.PrimaryTable + " WHERE {criteria}";
                        break;
                    case "LastInsertedId":
                        ret = "SELECT @@identity";
                        break;
                    case "Write":
                        ret = "UPDATE " + FactoryConfiguration.MappingHints.PrimaryTable
                            + " SET ";

                        foreach (string field in fields) {
                            ret = ret + field + " = ?, ";
                        }

                        // The id is bound after the field values, as the last parameter.
                        ret = ret + FactoryConfiguration.MappingHints.Modified + " = GETDATE()" +
                            " WHERE " + FactoryConfiguration.MappingHints.Id + " = ?";
                        break;
                    default:
                        throw new ConfigurationErrorsException(
                            "Cannot automatically generate DML \"" + function + "\" template " +
                            "for " + FactoryConfiguration.Class);
                }

                // The generated template is cached, so it is built only once for each function
                // name.
                FactoryConfiguration.Dml.Add(key, ret);
            }

            return ret;
        }
    }

    /// <summary>
    /// DbFactory <para /> Extension of the Factory class, with minor
    /// provisions for SQL-like querying
    /// </summary>
    /// <remarks>
    /// This class serves as a mapping/access object to fetch data from a
    /// database repository, using an optional SQL_92 connection broker.
    /// </remarks>
    public abstract class DbFactory : DmlFactory {
        protected ConnectionScheme mScheme;
        protected FactoryConfiguration mConfiguration;

        /// <summary>
        /// Initialize the factory with its configuration and its connection
        /// scheme
        /// </summary>
        /// <param name="configuration">configuration</param>
        public DbFactory(FactoryConfiguration configuration) {
            mConfiguration = configuration;
            // The connection scheme, which gives the bind limits and SQL preparation, is fixed
            // when the factory is built.
            mScheme = ConnectionProvider.GetScheme(configuration.Connection);
        }

        public ConnectionScheme ConnectionScheme {
            [DebuggerStepThrough()]
            get { return mScheme; }
        }

        /// <summary>
        /// Get this factory's configuration
        /// </summary>
        public override FactoryConfiguration FactoryConfiguration {
            [DebuggerStepThrough()]
            get { return mConfiguration; }
        }

        /// <summary>
        /// Return the objects with the passed IDs without grabbing them
        /// from the object cache
        /// </summary>
        /// <param name="ids">object ids</param>
        /// <returns>objects for IDs</returns>
        public override Cacheable[] GetsUncached(long[] ids) {
            using (
                AbstractedDatasourceDbConnection connection = ConnectionProvider.
                Instance().GetConnection(this))
            {
                return GetsUncached(connection, ids);
            }
        }

        /// <summary>
        /// Return the objects with the passed IDs without grabbing them
        /// from the object cache
        /// </summary>
        /// <param name="connection">DB connection to re-use</param>
        /// <param name="ids">object ids</param>
        /// <returns>objects for IDs</returns>
        public override Cacheable[] GetsUncached(AbstractedDatasourceConnection
            connection, long[] ids) {
            if (connection == null) {
                return GetsUncached(ids);
            } else if (connection.GetType() == typeof(AbstractedDatasourceDbConnection)) {
                return GetsUncached((AbstractedDatasourceDbConnection)connection,
                    ids);
            } else {
                throw new FactoryActionFailureException("Passed abstracted datasource " +
                    "connection not an abstracted datasource DB connection");
            }
        }

        /// <summary>
        /// Return the objects with the passed IDs without grabbing them
        /// from the object cache
        /// </summary>
        /// <param name="connection">DB connection to re-use</param>
        /// <param name="ids">object ids</param>
        /// <returns>objects for IDs</returns>
        protected Cacheable[] GetsUncached(AbstractedDatasourceDbConnection
            connection, long[] ids) {
            Cacheable[] returnable = new Cacheable[ids.Length];
            IDbCommand command;

            int index = 0;

            int idIndex = 0;
            int rangeIndex = 0;

            Range[] ranges = new Range[0];

            // Each range takes two binds, its start and its end, so the budget must be even for
            // ranges to fill it exactly.
            if (!MathHelper.IsEven(mScheme.MaxBindsInStatement)) {
                throw new NotImplementedException("Cannot accurately fetch from scheme with " +
                    "non-even MaxBindsInStatement");
            }

            // Do we have too many IDs for this scheme? Is it worth the overhead to split
            // the Gets call?
            if (ids.Length > mScheme.MaxBindsInStatement) {
                List<Range> ranged = new List<Range>();

                // Runs of at least MinimumRangeLength consecutive IDs become ranges, and ids then
                // holds only the leftover IDs.
                ids = RangeHelper.FindSequentialSeriesFromUnorderedRange(
                    ids, mScheme.MinimumRangeLength, ref ranged);
                ranges = ranged.ToArray();

                if ((ranged.Count * mScheme.RangeMultiplier) + ids.Length >
                    mScheme.MaxBindsInStatement) {
                    Trace.WriteLine("MAX_BINDS_IN_STATEMENT exceeded, splitting Gets calls " +
                        "for " + ids.Length + " IDs.", typeof(ConnectionProvider).ToString());
                }
            }

            // Fetch records until we're out of ranges and individual IDs to search for
            while (idIndex < ids.Length || rangeIndex < ranges.Length) {
                command = connection.CreateCommand();
                command.CommandTimeout = mScheme.CommandTimeout;
                command.CommandText = GetDml("Gets");
                int remaining = mScheme.MaxBindsInStatement;

                Range[] fetchRanges = new Range[0];

                // Split the ranges up into chunks of the maximum length
                // appropriate, and mark which we're searching by in the
                // SQL query
                if (ranges.Length > 0) {
                    // Ranges take the budget first, at two binds each; for example 3 ranges left
                    // with 10 binds give rangeAmount 6 and leave 4 for IDs.
                    int rangeAmount = ((ranges.Length - rangeIndex) * 2) < remaining ?
                        ((ranges.Length - rangeIndex) * 2) : remaining;

                    remaining -= rangeAmount;

                    // All remaining ranges needed to fit the MAX_BINDS_IN_STATEMENT parameters
                    // of the query
                    if (ranges.Length == (rangeAmount / 2)) {
                        // Only when every range fits at once is the whole array reused, and
                        // otherwise the slice starts at rangeIndex.
                        fetchRanges = ranges;
                    // Need to split ranges up by spaces (as two binds are required for each
                    // range)
                    } else {
                        fetchRanges = new Range[rangeAmount / 2];
                        Array.Copy(ranges, rangeIndex, fetchRanges, 0, rangeAmount / 2);
                    }
                }

                long[] fetchIds = new long[0];

                // Nowhere near MAX_BINDS_IN_STATEMENT
                if ((ids.Length > 0) && remaining > 0) {
                    int idAmount = ((ids.Length - idIndex) < remaining) ? (ids.Length -
                        idIndex) : remaining;

                    // The whole array is used only when every ID fits in this batch.
                    if (ids.Length == idAmount) {
                        fetchIds = ids;
                    } else {
                        fetchIds = new long[idAmount];
                        Array.Copy(ids, idIndex, fetchIds, 0, idAmount);
                    }
                }

                // The placeholder is expanded with the counts bound below, ranges first and then
                // IDs, matching the order of binding.
                command.CommandText = mScheme.PrepareQuery(command.CommandText,
                    fetchIds.Length, fetchRanges.Length);

                if (fetchRanges.Length > 0)
                    mScheme.Bind(command, fetchRanges);

                if (fetchIds.Length > 0)
                    mScheme.Bind(command, fetchIds);

                IDataReader reader;

                if (fetchIds.Length + (ranges.Length * 2) >
                    mScheme.MaxBindsInStatement) {
                    Trace.WriteLine("- Getsing " + fetchIds.Length + "/" + ids.Length +
                        " IDs, " + fetchRanges.Length + " / " + ranges.Length + ".",
                        typeof(ConnectionProvider).ToString());
                }

                try {
                    reader = command.ExecuteReader();
                } catch (System.Data.Common.DbException dbe) {
                    throw new FactoryActionFailureException(
                        "Failed open read from data source with query: " +
                        command.CommandText, dbe);
                }

                // Read all records and insert them into the return array
                int count = 0;

                // Rows fill returnable in order across batches, and count stops growing once the
                // array is full, so extra rows are caught below.
                while (reader.Read() && count++ < returnable.Length) {
                    returnable[index++] = Read(reader);
                }

                idIndex += fetchIds.Length;
                rangeIndex += fetchRanges.Length;

                // Check that we really read everything, throw an exception otherwise
                command.Cancel();
                reader.Close();

                // Only duplicates in this batch go beyond the array length, and listing repeated
                // Ids makes the cause visible.
                if (count > returnable.Length) {
                    List<long> found = new List<long>();
                    List<long> doubleFound = new List<long>();

                    foreach (Cacheable current in returnable) {
                        if (current != null) {
                            if (found.Contains(current.Id))
                                doubleFound.Add(current.Id);
                            else
                                found.Add(current.Id);
                        }
                    }

                    throw new GetsReturnedIncorrectNumberException(
                        "Factory retrieved " + (count - returnable.Length) + " " +
                        "more " + GetType().Name + "-spawned objects in Gets call" +
                        " for #s " + StringHelper.ToString(fetchIds) + " than were " +
                        "expected; Object #s " + StringHelper.ToString(doubleFound.
                        ToArray()) + " were retrieved more than once");
                }

                int rangeCount = 0;

                foreach (Range range in fetchRanges) {
                    rangeCount += range.RangeLength;
                }

                // Every batch must return exactly one row for each ID plus RangeLength rows for
                // each range, otherwise the call fails.
                if (!(count == fetchIds.Length + rangeCount)) {
                    throw new GetsReturnedIncorrectNumberException(
                        "Factory only retrieved " + count + " of " + (fetchIds.Length +
                        rangeCount) + " (" + fetchIds.Length + " IDs, " + rangeCount +
                        ") " + GetType().Name + "-spawned objects; Found #s: " +
                        StringHelper.ToString(returnable) + ", requested #s: " +
                        StringHelper.ToString(fetchIds));
                }
            }

            return returnable;
        }


        /// <summary>
        /// Execute the selection of a data repository matching the specified
        /// SearchCriteria object. <para />Ideally, use this method to select
        /// items from the database, because it will enable them to be cached
        /// after reading.
        /// </summary>
        public override Relationship GetUncachedRelationship
            (SearchCriteria criteria) {
            Relationship relationship;

            using (AbstractedDatasourceDbConnection connection = ConnectionProvider.
                Instance().GetConnection(this))
            {
                relationship = GetUncachedRelationship(connection, criteria);
            }

            return relationship;
        }

        /// <summary>
        /// Return the objects with the passed IDs without grabbing them
        /// from the object cache
        /// </summary>
        /// <param name="connection">DB connection to re-use</param>
        /// <param name="criteria">SearchCriteria of search</param>
        /// <returns>search result</returns>
        public override Relationship GetUncachedRelationship
            (AbstractedDatasourceConnection connection,
            SearchCriteria criteria) {
            if (connection == null) {
                return GetUncachedRelationship(criteria);
            } else if (connection.GetType() == typeof(AbstractedDatasourceDbConnection)) {
                return GetUncachedRelationship((AbstractedDatasourceDbConnection)connection,
                    criteria);
            } else {
                throw new FactoryActionFailureException("Passed abstracted datasource " +
                    "connection not an abstracted datasource DB connection");
            }
        }

        /// <summary>
        /// Return the objects with the passed IDs without grabbing them
        /// from the object cache
        /// </summary>
        /// <param name="connection">DB connection to re-use</param>
        /// <param name="criteria">SearchCriteria of search</param>
        /// <returns>search result</returns>
        protected Relationship GetUncachedRelationship(AbstractedDatasourceDbConnection
            connection, SearchCriteria criteria) {
            IDbCommand command = connection.CreateCommand();

            command.CommandText = mScheme.PrepareQuery(GetDml("Criteria" +
                criteria.Name), criteria);
            mScheme.Bind(command, criteria);

            IDataReader reader;

            try {
                reader = command.ExecuteReader();
            } catch (System.Data.Common.DbException dbe) {
                throw new FactoryActionFailureException("An exception occurred running " +
                    "the following SQL:\n" + command.CommandText + "\n" + dbe.Message,
                    dbe);
            }

            IList<long> ids = new List<long>();
            IList<short> relevance = new List<short>();
            IList<DateTime> modified = new List<DateTime>();

            // When the first row has no relevance column, every row afterwards defaults to 100
            // without probing again.
            bool hasRelevance = true;

            while (reader.Read()) {
                ids.Add(mScheme.GetInt64(reader, "id"));

                if (hasRelevance) {
                    try {
                        // A third column means relevance is present, alongside id and modified.
                        if (reader.FieldCount > 2)
                            relevance.Add
                                ((short)mScheme.GetInt32(reader, "relevance"));
                        else {
                            relevance.Add((short)100);
                            hasRelevance = false;
                        }
                    } catch (IndexOutOfRangeException) {
                        relevance.Add((short)100);
                        hasRelevance = false;
                    }
                } else
                    relevance.Add((short)100);

                modified.Add(mScheme.GetDateTime(reader, "modified"));
            }
            // The connection may be the caller's, reused after this.
            reader.Close();

            long[] retIDs = new long[ids.Count];
            short[] retRelevance = new short[ids.Count];
            DateTime[] retModified = new DateTime[modified.Count];

            ids.CopyTo(retIDs, 0);
            relevance.CopyTo(retRelevance, 0);
            modified.CopyTo(retModified, 0);

            // The three arrays are in step, one entry for each row, in reader order.
            return new Relationship(criteria, retIDs, retRelevance, retModified);
        }

        /// <summary>
        /// Step one up from GetUncachedRelationship - just counts rows
        /// </summary>
        public override long GetUncachedRelationshipCount
            (SearchCriteria criteria) {
            long ret;

            using (AbstractedDatasourceDbConnection connection = ConnectionProvider
                .Instance().GetConnection(this))
            {
                ret = GetUncachedRelationshipCount(connection, criteria);
            }

            return ret;
        }

        /// <summary>
        /// Return the objects with the passed IDs without grabbing them
        /// from the object cache
        /// </summary>
        /// <param name="connection">DB connection to re-use</param>
        /// <param name="criteria">SearchCriteria of search</param>
        /// <returns>search result</returns>
        public override long GetUncachedRelationshipCount
            (AbstractedDatasourceConnection connection,
            SearchCriteria criteria) {
            if (connection == null) {
                return GetUncachedRelationshipCount(criteria);
            } else if (connection.GetType() == typeof(AbstractedDatasourceDbConnection)) {
                return GetUncachedRelationshipCount((AbstractedDatasourceDbConnection)connection,
                    criteria);
            } else {
                throw new FactoryActionFailureException("Passed abstracted datasource " +
                    "connection not an abstracted datasource DB connection");
            }
        }

        /// <summary>
        /// Return the objects with the passed IDs without grabbing them
        /// from the object cache
        /// </summary>
        /// <param name="connection">DB connection to re-use</param>
        /// <param name="criteria">SearchCriteria of search</param>
        /// <returns>search result</returns>
        protected long GetUncachedRelationshipCount(AbstractedDatasourceDbConnection
            connection, SearchCriteria criteria) {
            IDbCommand command = connection.CreateCommand();

            // Count templates are looked up as "CountCriteria" plus the criteria name, and
            // generation does not produce these.
            command.CommandText = mScheme.PrepareQuery(GetDml("CountCriteria" +
                criteria.Name), criteria);
            mScheme.Bind(command, criteria);

            try {
                object result = command.ExecuteScalar();
                // Whatever integer or decimal type the driver returns for the count is converted
                // to long; a DBNull result counts as 0.
                return result == DBNull.Value ? 0 : Convert.ToInt64(result);
            } catch (System.Data.Common.DbException dbe) {
                throw new FactoryActionFailureException("An exception occurred running " +
                    "the following SQL:\n\t" + command.CommandText, dbe);
            }
        }

        /// <summary>
        /// Build a new instance of some object which is defined for
        /// spawning by this Factory
        /// </summary>
        /// <param name="reader">the IDataReader passed from the database</param>
        /// <returns>an instance of the class implementing IGenericObject which is reconstructed
        /// from the records in the database</returns>
        public abstract Cacheable Read(IDataReader reader);
    }
}
