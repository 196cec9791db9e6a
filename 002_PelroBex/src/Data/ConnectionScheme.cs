using System;
using System.Data;
using System.Text;
using PelroBex.Data.Query;
using PelroBex.Data.Search;

namespace PelroBex.Data
{
    ///<summary>A common abstraction for database schemes</summary>
    public abstract class ConnectionScheme
    {
        ///<summary>DB type representing a long long</summary>
        protected const string DBTYPE_NUMERIC = "DBTYPE_NUMERIC";
        ///<summary>DB type representing a long long</summary>
        protected const string DBTYPE_VARNUMERIC = "DBTYPE_VARNUMERIC";
        ///<summary>DB type representing a long short (MySQL)</summary>
        protected const string DBTYPE_INTEGER = "integer";
        ///<summary>DB type representing a long short (PostgreSQL)</summary>
        protected const string DBTYPE_INT = "int";
        ///<summary>DB type representing a long short (Oracle)</summary>
        protected const string DBTYPE_NUMBER = "number";
        ///<summary>DB type representing a short</summary>
        protected const string DBTYPE_SMALLINT = "smallint";
        ///<summary>DB type representing a medium-length short</summary>
        protected const string DBTYPE_MEDIUMINT = "mediumint";
        ///<summary>DB type representing a byte</summary>
        protected const string DBTYPE_TINYINT = "tinyint";
        ///<summary>DB type representing a long (MySQL)</summary>
        protected const string DBTYPE_BIGINT = "bigint";
        ///<summary>DB type representing a decimal</summary>
        protected const string DBTYPE_DECIMAL = "decimal";
        ///<summary>DB type representing an int</summary>
        protected const string DBTYPE_I4 = "DBTYPE_I4";

        ///<summary>The default name</summary>
        public const string DEFAULT_NAME = "Default";

        ///<summary>Criteria placeholder</summary>
        public const string CRITERIA_PLACEHOLDER = "{criteria}";
        ///<summary>Dependent query criteria placeholder</summary>
        public const string DEPENDENCY_PLACEHOLDER = "{dependency}";

        ///<summary>The default command timeout</summary>
        protected const int DEFAULT_COMMAND_TIMEOUT = 30;
        ///<summary>The default minimum range length</summary>
        protected const int DEFAULT_MINIMUM_RANGE_LENGTH = 5;
        ///<summary>The default range multiplier</summary>
        protected const int DEFAULT_RANGE_MULTIPLIER = 2;

        ///<summary>The scheme name</summary>
        protected string mName;
        ///<summary>Bind range<c>Long</c>s to a statement, one positional parameter each</summary>
        public virtual void Bind(IDbCommand command, long[] ids)
        {
            if (ids.Length == 0)
            {
                throw new IndexOutOfRangeException("Empty array passed to Bind.");
            }
            foreach (long id in ids)
            {
                AddParameter(command, "id", id);
            }
        }
        ///<summary>Get the scheme name</summary>
        ///<returns>The name of this <c>ConnectionScheme</c></returns>
        public abstract string SchemeName{get;}
        ///<summary>Get a text search term appropriate for this locale</summary>
        ///<returns>A text search term appropriate for this locale</returns>
        public abstract SearchTerm GetTextSearchTerm();
        ///<summary>Queries the database for the next value of the sequence <paramref name="sequence"/></summary>
        ///<param name="connection">The most recently opened <c>IDbConnection</c></param>
        ///<seealso cref="IDbConnection"/>
        ///<seealso cref="IDbConnection.Open()"/>
        ///<param name="sequence">The name of the sequence</param>
        ///<returns>The next value of <paramref name="sequence"/></returns>
        public abstract long NextSequenceValue(IDbConnection connection, string sequence);

        ///<summary>Creates a new scheme with the given name</summary>
        ///<param name="name">The name of this scheme</param>
        protected ConnectionScheme(string name)
        {
            // The name is fixed at construction and exposed read-only through Name.
            mName = name;
        }

        ///<summary>Do nothing. Return <paramref name="dml"/></summary>
        ///<param name="dml">The statement to modify</param>
        ///<returns>The statement, modified for efficiency</returns>
        public virtual string CreateNumericBindings(string dml)
        {
            // The base version returns the statement unchanged. Schemes that need numeric bindings
            // rewritten override this.
            return dml;
        }

        ///<summary>Do nothing. Return <paramref name="query"/></summary>
        ///<param name="query">The query to prepare</param>
        ///<returns>The query, prepared for the scheme</returns>
        public virtual string PrepareQuery(string query)
        {
            return query;
        }

        ///<summary>Do nothing. Return <paramref name="query"/></summary>
        ///<param name="query">The query to prepare</param>
        ///<returns>The query, prepared for the scheme</returns>
        public virtual string PrepareQueryForInsert(string query)
        {
            return query;
        }

        ///<summary>Replace the placeholder(s) <c>{criteria}</c> and <c>{dependency}</c> in <paramref name="query"/> with the term, weight and dependency statements from <paramref name="criteria"/></summary>
        ///<param name="query">The query to prepare</param>
        ///<param name="criteria">The criteria with which to prepare <paramref name="query"/></param>
        ///<returns><paramref name="query"/>, prepared for the given criteria</returns>
        public virtual string PrepareQuery(string query, SearchCriteria criteria)
        {
            // The criteria placeholder is required even when there are no dependencies, since the
            // terms always need somewhere to go.
            if(!query.Contains(CRITERIA_PLACEHOLDER))
            {
                throw new ApplicationException("Placeholder {criteria} not present in criteria \"" + criteria.Name + "\"");
            }
            // Dependency clauses without a placeholder to hold them are an error rather than being
            // silently dropped.
            if(criteria.DependencyDescriptors.Length > 0 && !query.Contains(DEPENDENCY_PLACEHOLDER))
            {
                throw new ApplicationException("Placeholder {dependency} not present in criteria \"" + criteria.Name + "\"");
            }
            if(criteria.DependencyDescriptors.Length > 0)
            {
                StringBuilder builder = new StringBuilder();
                foreach(string clause in criteria.DependencyDescriptors)
                {
                    // Each clause is prefixed with a space so it does not run into the preceding
                    // SQL. With no separators between them, clauses must carry their own AND or OR
                    // if they need one.
                    builder.Append(' ').Append(clause);
                }
                query = query.Replace(DEPENDENCY_PLACEHOLDER, builder.ToString());
            }
            else if(query.Contains(DEPENDENCY_PLACEHOLDER))
            {
                // With no dependencies the placeholder is removed, so it never reaches the
                // database as literal text.
                query = query.Replace(DEPENDENCY_PLACEHOLDER, "");
            }
            // The weight text is added, after a single space, only when it is not null. With no
            // weight only the delimiter text replaces the placeholder.
            return query.Replace(CRITERIA_PLACEHOLDER, criteria.GetTermsAsDelimiter() + (criteria.GetTermsAsWeight() == null ? "" : " " + criteria.GetTermsAsWeight()));
        }

        ///<summary>Replace the placeholder with <c>size</c> bind variables</summary>
        ///<param name="query">The query on which to operate</param>
        ///<param name="size">The number of values to bind</param>
        ///<returns>The query, with the placeholder replaced by the required bind variables</returns>
        public virtual string PrepareQuery(string query, int size)
        {
            // A pure value list, with no BETWEEN clauses.
            return PrepareQuery(query, size, 0);
        }

        ///<summary>Replace the placeholder with range and value bind variables</summary>
        ///<param name="query">The query on which to operate</param>
        ///<param name="size">The number of values to bind</param>
        ///<param name="ranges">The number of ranges to bind</param>
        ///<returns>The query, with the placeholder replaced by the required bind variables</returns>
        public virtual string PrepareQuery(string query, int size, int ranges)
        {
            // Only the first "{" and the first "}" in the query are used, so the bind area must be
            // the first braced text. The words between the braces become the column name, and
            // every copy of the whole braced text is replaced.
            int startIndex = query.IndexOf("{");
            int endIndex = query.IndexOf("}");
            
            // This covers a missing brace and a "}" that comes before the first "{". Both would
            // make the substring arithmetic below meaningless.
            if(endIndex < startIndex || startIndex == -1 || endIndex == -1)
            {
                throw new ApplicationException("Couldn't prepare query with improperly formatted SQL statement. Bind area should be between two curly brackets: \"" + query + "\"");
            }
            // Both counts zero would leave nothing to put in place of the bind area, so this is
            // rejected rather than producing an empty condition.
            if(size == 0 && ranges == 0)
            {
                throw new ApplicationException("Couldn't prepare query. No values to bind");
            }
            
            StringBuilder buildSize = new StringBuilder();
            string placeholder = query.Substring(startIndex, endIndex - startIndex + 1);
            string column = query.Substring(startIndex + 1, endIndex - startIndex - 1);

            // Ranges come before value lists in the output. Callers binding positional "?" values
            // must therefore bind every range pair before the single values, or the values land in
            // the wrong slots.
            for(int i = ranges;i > 0;--i)
            {
                buildSize.Append(column).Append(" BETWEEN ? AND ? OR ");
            }
            // Values are split into IN lists of at most MaxValuesInStatement each, joined by OR.
            // With the base limit of 100, size 250 and ranges 1 on "{id}" gives "id BETWEEN ? AND
            // ? OR id IN (100 binds) OR id IN (100 binds) OR id IN (50 binds)".
            for(int i = size;i > 0;)
            {
                buildSize.Append(column).Append(" IN (");
                int inTest = i < MaxValuesInStatement ? i : MaxValuesInStatement;
                for(int j = 0;j < inTest;++j)
                {
                    buildSize.Append("?, ");
                }
                i -= inTest;
                // Drops the trailing ", " left after the last "?" of this list.
                buildSize.Remove(buildSize.Length - 2, 2);
                buildSize.Append(") OR ");
            }
            if(ranges > 0 || size > 0)
            {
                // Drops the trailing " OR " after the last clause. The earlier check ensures at
                // least one clause was written, so there is something to remove when both counts
                // are non-negative.
                buildSize.Remove(buildSize.Length - 4, 4);
            }
            return query.Replace(placeholder, buildSize.ToString());
        }

        ///<summary>Gets the name of this scheme</summary>
        public string Name
        {
            get
            {
                return mName;
            }
        }
        ///<summary>Passes the bindable values from every range in <paramref name="ranges"/> to <see cref="Bind(IDbCommand, long[])">Bind(IDbCommand, long[])</see></summary>
        ///<param name="command">The statement to modify</param>
        ///<param name="ranges">The ranges whose bindable values are to be bound</param>
        ///<seealso cref="Range.RangeLength"/>
        ///<seealso cref="Range.StartPoint"/>
        public void Bind(IDbCommand command, Range[] ranges)
        {
            // Ranges are bound in array order, which must match the order of the BETWEEN clauses
            // made by PrepareQuery. An empty array binds nothing.
            foreach(Range range in ranges)
            {
                // The end point is inclusive so it matches SQL BETWEEN. Start 10 with length 5
                // binds 10 and 14, covering 10 through 14. Each range adds exactly two values, in
                // the same order as its "BETWEEN ? AND ?" clause.
                Bind(command, new long[] {range.StartPoint, range.StartPoint + range.RangeLength - 1});
            }
        }

        ///<summary>Adds the values of every term in <paramref name="criteria"/> to <paramref name="command"/> as parameters</summary>
        ///<param name="command">The statement to modify</param>
        ///<param name="criteria">The criteria containing the values to bind</param>
        public virtual void Bind(IDbCommand command, SearchCriteria criteria)
        {
            // Parameter names run value-1, value-2 and so on. They count only the terms actually
            // bound, so a skipped term leaves no gap in the numbering.
            int index = 0;
            foreach(SearchTerm term in criteria.GetTerms())
            {
                // Only terms whose text holds a "?" are bound; any other would shift later values
                // by one position.
                if(term.RendersBind)
                {
                    AddParameter(command, "value-"+ ++index, term.NormalisedValue);
                }
            }
        }

        ///<summary>Add fieldValue as command parameter parameterName.</summary>
        ///<param name="command">The command to have the parameter added</param>
        ///<param name="parameterName">The IDbDataParameter.ParameterName for this parameter</param>
        ///<param name="fieldValue">The value of the parameter</param>
        public virtual void AddParameter(
            IDbCommand command,
            string parameterName,
            object fieldValue)
        {
            // The value is added positionally, so binding order alone decides which placeholder
            // it fills. It goes in a parameter the command creates: providers refuse raw values.
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = parameterName;
            parameter.Value = fieldValue ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
        ///<summary>Add fieldValue as command parameter parameterName.</summary>
        ///<param name="command">The command to have the parameter added</param>
        ///<param name="parameterName">The IDbDataParameter.ParameterName for this parameter</param>
        ///<param name="fieldValue">The value of the parameter</param>
        public virtual void AddParameter(
            IDbCommand command,
            string parameterName,
            decimal fieldValue)
        {
            AddParameter(command, parameterName, (object)fieldValue);
        }
        ///<summary>Add fieldValue as command parameter parameterName.</summary>
        ///<param name="command">The command to have the parameter added</param>
        ///<param name="parameterName">The IDbDataParameter.ParameterName for this parameter</param>
        ///<param name="fieldValue">The value of the parameter</param>
        public virtual void AddParameter(
            IDbCommand command,
            string parameterName,
            DateTime fieldValue)
        {
            // DateTime.MinValue stands for "no date" and is bound as null. GetDateTime returns new
            // DateTime(0), which equals MinValue, for a null column, so a null date survives a
            // read and a later write.
            AddParameter(command, parameterName, fieldValue == DateTime.MinValue ? null : (object)fieldValue);
        }

        ///<summary>Tests whether knowing the last id inserted requires a separate <c>SQL</c> statement</summary>
        /// /// <returns><c>true</c>, if this <c>ConnectionScheme</c> requires a separate statement to get the last id inserted, otherwise <c>false</c></returns>
        /// <remarks>For example, in MySQL you need to execute a <c>SELECT last_insert_id()</c>, whereas in MS SQL Server you can just include "SELECT @@IDENTITY" where you would put it in MySQL's case</remarks>
        public virtual bool RequireSeparateStatementForLastId
        {
            get
            {
                return false;
            }
        }
        ///<summary>Gets the maximum binds allowed in a statement.</summary>
        public virtual int MaxBindsInStatement
        {
            get
            {
                // The base limit on bind variables per statement. Schemes with a different limit
                // override it.
                return 4096;
            }
        }
        ///<summary>Gets the maximum values in a statement.</summary>
        ///<remarks>Individual limits per statement (e.g. list lengths to IN (...)) on several databases are constrained to 1,000 values</remarks>
        public virtual int MaxValuesInStatement
        {
            get
            {
                // Each IN list is split to hold at most this many values. The base value of 100 is
                // well below the 1,000 limit noted above.
                return 100;
            }
        }
        ///<summary>Gets the command timeout</summary>
        public virtual int CommandTimeout
        {
            get
            {
                return DEFAULT_COMMAND_TIMEOUT;
            }
        }
        ///<summary>Gets the minimum length a range may be</summary>
        public virtual int MinimumRangeLength
        {
            get
            {
                return DEFAULT_MINIMUM_RANGE_LENGTH;
            }
        }
        ///<summary>Gets the multiplier value in comparison between two range results set sizes</summary>
        public virtual int RangeMultiplier
        {
            get
            {
                return DEFAULT_RANGE_MULTIPLIER;
            }
        }

        ///<summary>An extended method for extracting long strings from the specified ordinal in the given IDataReader. Returns null if the field is null</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the string will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved</param>
        ///<returns>The retrieved string value of the column with the specified ordinal</returns>
        public virtual string GetBigString(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    // The 1024 is only the starting capacity, and the builder grows as needed. The
                    // 500 must stay equal to buffer.Length, or the full-buffer test below no
                    // longer matches the read size.
                    StringBuilder builder = new StringBuilder(1024);
                    char[] buffer = new char[500];
                    long charsRead;
                    // The data offset passed is builder.Length, so each call continues where the
                    // previous one stopped. Reading ends when GetChars returns 0. A field that is
                    // not null but empty gives "" rather than null.
                    while((charsRead = reader.GetChars(reader.GetOrdinal(ordinal), builder.Length, buffer, 0, 500)) != 0)
                    {
                        // A full buffer can be appended whole. A short final read must copy only
                        // charsRead characters, because the rest of the buffer still holds
                        // characters from the previous read.
                        if(charsRead == buffer.Length)
                        {
                            builder.Append(buffer);
                        }
                        else
                        {
                            for(int i = 0;i < charsRead;++i)
                            {
                                builder.Append(buffer[i]);
                            }
                        }
                    }
                    return builder.ToString();
                }
                catch(InvalidCastException e)
                {
                    throw new InvalidCastException("Invalid cast: datatype is actually a " + reader.GetDataTypeName(reader.GetOrdinal(ordinal)) + " for ordinal \"" + ordinal + "\".", e);
                }
            }
            else
            {
                return null;
            }
        }

        ///<summary>An extended method for extracting strings from the specified ordinal in the given IDataReader. Returns null if the field is null</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the string will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved</param>
        ///<returns>The retrieved string value of the column with the specified ordinal</returns>
        public virtual string GetNullOrString(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    return reader.GetString(reader.GetOrdinal(ordinal));
                }
                catch(InvalidCastException e)
                {
                    throw new InvalidCastException("Invalid cast: datatype is actually a " + reader.GetDataTypeName(reader.GetOrdinal(ordinal)) + " for ordinal \"" + ordinal + "\".", e);
                }
            }
            else
            {
                // Returns null rather than an empty string for a null column.
                return null;
            }
        }

        ///<summary>An extended method for extracting trimmed strings from the specified ordinal in the given IDataReader. Returns null if the field is null</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the string will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved</param>
        ///<returns>The retrieved string value of the column with the specified ordinal</returns>
        public virtual string GetNullOrTrimmedString(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    // Only a non-null value is trimmed, so a null column still gives null and
                    // never "".
                    return reader.GetString(reader.GetOrdinal(ordinal)).Trim();
                }
                catch(InvalidCastException e)
                {
                    throw new InvalidCastException("Invalid cast: datatype is actually a " + reader.GetDataTypeName(reader.GetOrdinal(ordinal)) + " for ordinal \"" + ordinal + "\".", e);
                }
            }
            else
            {
                return null;
            }
        }

        ///<summary>An extended method for extracting dates from the specified ordinal in the given IDataReader</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the value will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved.
        ///If the value was null, it will return DateTime(0).</param>
        ///<returns>The retrieved value of the column with the specified ordinal</returns>
        public virtual DateTime GetDateTime(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    return reader.GetDateTime(reader.GetOrdinal(ordinal));
                }
                catch(InvalidCastException e)
                {
                    throw new InvalidCastException("Invalid cast: datatype is actually a " + reader.GetDataTypeName(reader.GetOrdinal(ordinal)) + " for ordinal \"" + ordinal + "\".", e);
                }
            }
            else
            {
                // The ticks-zero date returned for null equals DateTime.MinValue, which
                // AddParameter turns back into null.
                return new DateTime(0);
            }
        }

        ///<summary>An extended method for extracting objects from the specified ordinal in the given IDataReader</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the value will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved.
        ///If the value was null, it will return null.</param>
        ///<returns>The retrieved value of the column with the specified ordinal</returns>
        public virtual object GetValue(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    return reader.GetValue(reader.GetOrdinal(ordinal));
                }
                catch(InvalidCastException e)
                {
                    throw new InvalidCastException("Invalid cast: datatype is actually a " + reader.GetDataTypeName(reader.GetOrdinal(ordinal)) + " for ordinal \"" + ordinal + "\".", e);
                }
            }
            else
            {
                // Returns null rather than DBNull, so callers test for null only.
                return null;
            }
        }

        ///<summary>An extended method for extracting decimal from the specified ordinal in the given IDataReader</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the value will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved.
        ///If the value was null, it will return 0.</param>
        ///<returns>The retrieved value of the column with the specified ordinal</returns>
        public virtual decimal GetDecimal(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    return reader.GetDecimal(reader.GetOrdinal(ordinal));
                }
                catch(InvalidCastException e)
                {
                    throw new InvalidCastException("Invalid cast: datatype is actually a " + reader.GetDataTypeName(reader.GetOrdinal(ordinal)) + " for ordinal \"" + ordinal + "\".", e);
                }
            }
            else
            {
                // A null column reads as 0, so null and a stored zero cannot be told apart.
                return new decimal(0);
            }
        }

        ///<summary>An extended method for extracting a boolean from the specified ordinal in the given IDataReader</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the value will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved.
        ///If the value was null, it will return false.</param>
        ///<returns>The retrieved value of the column with the specified ordinal</returns>
        public virtual bool GetBoolean(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    // A tinyint column is read as Int16 and any non-zero value counts as true.
                    // Other column types go through the reader's own boolean conversion.
                    if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_TINYINT)//We need to check for this, because MySQL returns a short for a boolean type
                    {
                        return reader.GetInt16(reader.GetOrdinal(ordinal)) == 0 ? false : true;
                    }
                    return reader.GetBoolean(reader.GetOrdinal(ordinal));
                }
                catch(InvalidCastException e)
                {
                    throw new InvalidCastException("Invalid cast: datatype is actually a " + reader.GetDataTypeName(reader.GetOrdinal(ordinal)) + " for ordinal \"" + ordinal + "\".", e);
                }
            }
            else
            {
                // A null column reads as false, so null and false cannot be told apart here.
                return false;
            }
        }

        ///<summary>An extended method for extracting a long from the specified ordinal in the given IDataReader</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the value will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved.
        ///If the value was null, it will return 0.</param>
        ///<returns>The retrieved value of the column with the specified ordinal</returns>
        public virtual long GetInt64(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    // Type names are compared exactly and case-sensitively against the strings the
                    // provider reports. A provider reporting different casing falls through to the
                    // plain GetInt64 call.
                    if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_INTEGER)//We need to check for this, because MySQL returns an int for integers
                    {
                        return reader.GetInt32(reader.GetOrdinal(ordinal));
                    }
                    if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_INT)//We need to check for this, because PostgreSQL returns an int for all int types
                    {
                        return reader.GetInt32(reader.GetOrdinal(ordinal));
                    }
                    else if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_NUMERIC)//We need to check for this, because PostgreSQL returns a decimal for an unspecified length number
                    {
                        // The explicit conversion from decimal to long drops any fraction toward
                        // zero, so 7.9 becomes 7. A value outside the long range throws
                        // OverflowException, which the catch below does not wrap.
                        return (long)reader.GetDecimal(reader.GetOrdinal(ordinal));
                    }
                    else if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_NUMBER)//We need to check for this, because Oracle returns a decimal for all in types
                    {
                        return (long)reader.GetDecimal(reader.GetOrdinal(ordinal));
                    }
                    else if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_SMALLINT)//We need to check for this, because PostgreSQL returns a short for a two byte integer
                    {
                        return reader.GetInt16(reader.GetOrdinal(ordinal));
                    }
                    else if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_VARNUMERIC)//We need to check for this, because PostgreSQL returns a decimal for a variable length number
                    {
                        return (long)reader.GetDecimal(reader.GetOrdinal(ordinal));
                    }
                    else if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_I4)//We need to check for this, because SQL server returns an I4, not an int 
                    {
                        return reader.GetInt32(reader.GetOrdinal(ordinal));
                    }
                    else if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_DECIMAL)//We need to check for this, because MySQL returns a decimal for SUM()
                    {
                        return (long)reader.GetDecimal(reader.GetOrdinal(ordinal));
                    }
                    else if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_MEDIUMINT)//We need to check for this, because MySQL returns an integer for a three byte integer
                    {
                        return reader.GetInt32(reader.GetOrdinal(ordinal));
                    }
                    // Any type name not listed above is read as a native 64-bit value.
                    return reader.GetInt64(reader.GetOrdinal(ordinal));
                }
                catch(InvalidCastException e)
                {
                    throw new InvalidCastException("Invalid cast: datatype is actually a " + reader.GetDataTypeName(reader.GetOrdinal(ordinal)) + " for ordinal \"" + ordinal + "\".", e);
                }
            }
            else
            {
                // A null column reads as 0, so null and a stored zero cannot be told apart.
                return 0;
            }
        }

        ///<summary>An extended method for extracting an integer, or four byte integer, from the specified ordinal in the given IDataReader</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the value will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved.
        ///If the value was null, it will return 0.</param>
        ///<returns>The retrieved value of the column with the specified ordinal</returns>
        public virtual int GetInt32(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_NUMERIC)//We need to check for this, because PostgreSQL returns a decimal for an unspecified length number
                    {
                        // The conversion to int drops any fraction toward zero. A value outside
                        // the int range throws OverflowException, which is not wrapped by the
                        // catch below.
                        return (int)reader.GetDecimal(reader.GetOrdinal(ordinal));
                    }
                    else if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_VARNUMERIC)//We need to check for this, because PostgreSQL returns a decimal for a variable length number
                    {
                        return (int)reader.GetDecimal(reader.GetOrdinal(ordinal));
                    }
                    else if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_NUMBER)//We need to check for this, because Oracle returns a decimal for all int types
                    {
                        return (int)reader.GetDecimal(reader.GetOrdinal(ordinal));
                    }
                    else if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_DECIMAL)//We need to check for this, because MySQL returns a decimal for SUM() and AVG()
                    {
                        return (int)reader.GetDecimal(reader.GetOrdinal(ordinal));
                    }
                    else if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == DBTYPE_BIGINT)//MySQL returns a bigint for COUNT()
                    {
                        return (int)reader.GetInt64(reader.GetOrdinal(ordinal));
                    }
                    // Any other type must be accepted by the reader's GetInt32 or an
                    // InvalidCastException is raised.
                    return reader.GetInt32(reader.GetOrdinal(ordinal));
                }
                catch(InvalidCastException e)
                {
                    throw new InvalidCastException("Invalid cast: datatype is actually a " + reader.GetDataTypeName(reader.GetOrdinal(ordinal)) + " for ordinal \"" + ordinal + "\".", e);
                }
            }
            else
            {
                return 0;
            }
        }

        ///<summary>An extended method for extracting a short from the specified ordinal in the given IDataReader</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the value will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved.
        ///If the value was null, it will return 0.</param>
        ///<returns>The retrieved value of the column with the specified ordinal</returns>
        public virtual short GetInt16(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    return reader.GetInt16(reader.GetOrdinal(ordinal));
                }
                catch(InvalidCastException e)
                {
                    throw new InvalidCastException("Invalid cast: datatype is actually a " + reader.GetDataTypeName(reader.GetOrdinal(ordinal)) + " for ordinal \"" + ordinal + "\".", e);
                }
            }
            else
            {
                return 0;
            }
        }

        ///<summary>An extended method for extracting a byte from the specified ordinal in the given IDataReader</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the value will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved.
        ///If the value was null, it will return 0.</param>
        ///<returns>The retrieved value of the column with the specified ordinal</returns>
        public virtual short GetByte(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    // The byte is widened to short for the return value, so results always lie
                    // between 0 and 255.
                    return reader.GetByte(reader.GetOrdinal(ordinal));
                }
                catch(InvalidCastException e)
                {
                    throw new InvalidCastException("Invalid cast: datatype is actually a " + reader.GetDataTypeName(reader.GetOrdinal(ordinal)) + " for ordinal \"" + ordinal + "\".", e);
                }
            }
            else
            {
                return 0;
            }
        }

        ///<summary>An extended method for extracting a Uri from the specified ordinal in the given IDataReader</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the value will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved.
        ///If the value was null, it will return null.</param>
        ///<returns>The retrieved value of the column with the specified ordinal</returns>
        public virtual Uri GetUri(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    // Only malformed text is absorbed. A non-string column still raises
                    // InvalidCastException without the extra type detail the other readers add.
                    return new Uri(reader.GetString(reader.GetOrdinal(ordinal)));
                }
                catch(UriFormatException)
                {
                    // Text that is not a valid absolute URI gives null, the same result as a null
                    // column.
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        ///<summary>An extended method for extracting a double from the specified ordinal in the given IDataReader</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the value will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved.
        ///If the value was null, it will return 0.</param>
        ///<returns>The retrieved value of the column with the specified ordinal</returns>
        public virtual double GetDouble(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    if(reader.GetDataTypeName(reader.GetOrdinal(ordinal)) == "DBTYPE_WVARCHAR")
                    {
                        // This text type is parsed with the current culture's number format. Text
                        // that does not parse raises FormatException, which is not wrapped.
                        return double.Parse(reader.GetString(reader.GetOrdinal(ordinal)));
                    }
                    return reader.GetDouble(reader.GetOrdinal(ordinal));
                }
                catch(InvalidCastException e)
                {
                    throw new InvalidCastException("Invalid cast: datatype is actually a " + reader.GetDataTypeName(reader.GetOrdinal(ordinal)) + " for ordinal \"" + ordinal + "\".", e);
                }
            }
            else
            {
                return 0;
            }
        }

        ///<summary>An extended method for extracting a single from the specified ordinal in the given IDataReader</summary>
        ///<param name="reader">The <c>IDataReader</c> from which the value will be retrieved</param>
        ///<param name="ordinal">The ordinal of the column from which the value will be retrieved.
        ///If the value was null, it will return 0.</param>
        ///<returns>The retrieved value of the column with the specified ordinal</returns>
        public virtual float GetFloat(IDataReader reader, string ordinal)
        {
            if(!reader.IsDBNull(reader.GetOrdinal(ordinal)))
            {
                try
                {
                    return reader.GetFloat(reader.GetOrdinal(ordinal));
                }
                catch(InvalidCastException e)
                {
                    throw new InvalidCastException("Invalid cast: datatype is actually a " + reader.GetDataTypeName(reader.GetOrdinal(ordinal)) + " for ordinal \"" + ordinal + "\".", e);
                }
            }
            else
            {
                return 0;
            }
        }
    }
}
