  using System;
  using System.Data;
  using System.Reflection;
  using System.Diagnostics;

  using PelroBex.Util.Cache;

  namespace PelroBex.Data
  {
    /// <summary>Provides a means for turning any system with well-specified
    /// mappings of fields to database columns into something which can
    /// retrieve a Cacheable from a database.  Providing the class you're
    /// mapping has information like the next code block, you may get
    /// Cacheables out of your database through this factory with no
    /// further programming.
    /// <code>
    ///   /// &lt;summary&gt;Provides direct access to Tracks.&lt;/summary&gt;
    ///   &lt;FactoryConfiguration name="TrackDbFactory"
    ///   providesAssembly="Catalogue.Broker.dll" providesClass="Catalogue.Broker.Track" brokerName="CatalogueDataMappingBroker"&gt;
    ///     &lt;!-- inline the schema to use --&gt;
    ///     &lt;schema name="mysql"&gt;
    ///       set id = last_insert_id()
    ///     &lt;/schema&gt;
    ///   &lt;/FactoryConfiguration&gt;
    /// </code>
    /// This tells Factory how to create a MappingDbFactory for your class, it
    /// remains only for you to inform Broker about this factory with
    /// <code>
    ///   /// &lt;summary&gt;Provides direct access to Tracks.&lt;/summary&gt;
    ///   namespace PelroBex.DataMappingBroker.Tests.Track
    ///   { [Cacheable(CacheablePeriod.Normal, false, false), BrokerableFactory("TrackDbFactory")] public class Track : System.Object }
    /// </code></summary>
    public class MappingDbFactory : DbFactory
    {
      /// <summary>A configuration constructor.</summary>
      /// <param name="configuration">The configuration to use.</param>
      public MappingDbFactory( FactoryConfiguration configuration )
      : base( configuration )
      { }

      /// <summary>A data reader constructor.</summary>
      /// <param name="reader">The reader from which to derive data.</param>
      /// <returns>The newly-created <see cref="PelroBex.Util.Cache.Cacheable" />.</returns>
      /// <remarks>This automatically initializes all fields named in the mapping properties.</remarks>
      public override Cacheable Read( IDataReader reader )
      {
        // The configured class name is resolved on every call and a load failure throws rather
        // than returning null, so a misconfigured ProvidesClass fails the first read.
        Type expectedType = Type.GetType( this.FactoryConfiguration.ProvidesClass, true );
        // A public parameterless constructor is required; the result must implement Cacheable or
        // the cast throws.
        Cacheable cacheable = (Cacheable) expectedType.InvokeMember( "",
          BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance,
          null, null, new string[0] );
        PropertyInfo[] propertyInfo = expectedType.GetProperties();

        /* populate the id */
         
        long id = 0;
        // The Id is read before any other property so that the recursion check below can compare a
        // referenced ID against this object's own ID.
        foreach( PropertyInfo pInfo in propertyInfo )
          if( pInfo.Name == "Id" )
          {
            // The column name for the ID comes from the mapping hints, not from the property name,
            // unlike unmapped properties further down.
            id = mScheme.GetInt64( reader, this.FactoryConfiguration.MappingHints.Id );
            pInfo.SetValue( cacheable, id, null );
          }

        // Properties are visited in reflection order, which is not guaranteed, so no step below
        // may depend on another property already being set apart from Id.
        foreach( PropertyInfo pInfo in propertyInfo )
        {
          /* skip the ID and modified properties as they're handled
           * elsewhere */

           if( pInfo.Name == "Id" )
             continue;

          // Modified is always read from its mapped column, even when the mapping hints mark it as
          // ignored.
          if( pInfo.Name == "Modified" )
          {
            pInfo.SetValue( cacheable, mScheme.GetDateTime( reader, this.FactoryConfiguration.MappingHints.Modified ), null );
            continue;
          }

          /* if this property is to be ignored then skip it */
          if( this.FactoryConfiguration.MappingHints.Properties.ContainsKey( pInfo.Name ) )
            if( this.FactoryConfiguration.MappingHints.Properties[ pInfo.Name ].Ignore )
              continue;

          /* a property specified to map to a column */
          if( this.FactoryConfiguration.MappingHints.Properties.ContainsKey( pInfo.Name ) )
          {
            // A mapped property without a setter is skipped silently instead of raising an error
            // from SetValue.
            if( !pInfo.CanWrite )
              continue;
            
              // The raw column value is assigned without conversion, so a DBNull or a type
              // mismatch with the property makes SetValue throw.
              pInfo.SetValue( cacheable,
                              reader.GetValue( reader.GetOrdinal( this.FactoryConfiguration.MappingHints.Properties[ pInfo.Name ].Field ) ), null );

            continue;
          }

          /* if it's not specified to map but is a writable property then map it */
          if( !this.FactoryConfiguration.MappingHints.Properties.ContainsKey( pInfo.Name ) && pInfo.CanWrite )
          {
            /* if it's a cacheable then we ask for the correct object from
             * the Dm broker relating to the ID specified (which it will
             * retrieve through a database mapping of its own if not already
             * in the cache) */
            if( Array.IndexOf( pInfo.PropertyType.GetInterfaces(), typeof( Cacheable ) ) > -1 )
            {
              // A referenced object is found through a column named after the property plus "Id";
              // for a property Artist the column is ArtistId.
              long referencedId = mScheme.GetInt64( reader, pInfo.Name + "Id" );

              /* if the ID is 0 this refers to NULL */
              if( referencedId < 1 )
                continue;

              /* prevent one-to-one mappings going radioactive (ie. us
               * loading an object we're in the process of loading) */
              if( pInfo.PropertyType == expectedType && id == referencedId )
                throw new FactoryActionFailureException( "MappingDbFactory was asked to retrieve "
                  + expectedType.FullName + " #" + id
                  + " whilst trying to load the same object: throwing now to avoid recursion" );

              // The broker type must be the property's full type name with "Broker" appended, in
              // the same assembly; Catalogue.Broker.Track resolves to
              // Catalogue.Broker.TrackBroker.
              Type brokerType = Type.GetType( pInfo.PropertyType.FullName + "Broker,"
                                              + pInfo.PropertyType.Assembly, true );
              // The broker is built with the configured broker name as its only constructor
              // argument.
              CachingBroker broker = (CachingBroker)brokerType.InvokeMember( "",
                                           BindingFlags.Instance
                                           | BindingFlags.Public | BindingFlags.CreateInstance,
                                           null, null, new String[] { this.FactoryConfiguration.BrokerName } );
              // GetsUncached bypasses the cache for the referenced row, so every reference costs
              // one further database read per loaded object.
              MethodInfo getsUncached = broker.GetType().GetMethod( "GetsUncached", new Type[] { typeof( long[] ) } );
              Cacheable[] fks = (Cacheable[])getsUncached.Invoke( broker, new Object[] { new long[] { referencedId } } );

              // Exactly one object must come back for the ID; zero or several both abort the whole
              // read.
              if( fks.Length == 0 )
                throw new FactoryActionFailureException( brokerType.FullName + " didn't return anything for #" + referencedId );
              else if( fks.Length > 1 )
                throw new FactoryActionFailureException( brokerType.FullName + " returned more than one result for #" + referencedId );

              pInfo.SetValue( cacheable, fks[ 0 ], null );
            }
            /* else if the property is an enumeration */
            else if( pInfo.PropertyType.BaseType == typeof( Enum ) )
            {
              // Enum columns must hold integers; the Int32 is boxed and assigned directly to the
              // enum property.
              pInfo.SetValue( cacheable, reader.GetInt32( reader.GetOrdinal( pInfo.Name ) ), null );
            }
            /* else if it's a uri cast to a string and then use the URI constructor */
            else if( pInfo.PropertyType == typeof( Uri ) )
              pInfo.SetValue( cacheable, new Uri( reader.GetValue( reader.GetOrdinal( pInfo.Name ) ).ToString() ), null );
            /* else if it's a boolean value */
            else if( pInfo.PropertyType == typeof( bool ) )
              pInfo.SetValue( cacheable, reader.GetBoolean( reader.GetOrdinal( pInfo.Name ) ), null );
            /* else if it's a C* type */
            else
            {
              // The trace line precedes the generic assignment so the failing property is logged
              // when SetValue throws on a type mismatch.
              Trace.WriteLine( "About to set property on " + cacheable.GetType().FullName + " #" + cacheable.Id
                + ", property " + pInfo.Name );
              pInfo.SetValue( cacheable, reader.GetValue( reader.GetOrdinal( pInfo.Name ) ), null );
            }
          }
        }

        return cacheable;
      }

      /// <summary>Saves the supplied <see cref="Cacheable" /> to the
      /// database.</summary>
      /// <param name="cacheable">The object to save.</param>
      /// <param name="expectedRowsUpdated">The number of rows you expect
      /// to have been inserted by this operation.</param>
      /// <param name="idToUse">The ID to use for this object.</param>
      /// <returns>The object as it now resides in the database, after any
      /// updates derived from that process.</returns>
      public Cacheable Add( Cacheable cacheable, int expectedRowsUpdated, long idToUse )
      {
        long idReturned = 0;

        using( IDbConnection conn = ConnectionProvider.Instance().GetConnection( this ) )
        {
          IDbCommand command = conn.CreateCommand();
          // When a positive idToUse is supplied the "Add" DML variant that includes an explicit ID
          // is chosen, and the properties are bound to match it.
          command.CommandText = mScheme.CreateNumericBindings( GetDml( "Add", idToUse > 0 ) );

          // Modified is not bound: the Add DML sets it with the database's own clock, as Write does.
          BindProperties(command, cacheable, idToUse > 0);

          if( command.Connection.State != ConnectionState.Open )
            command.Connection.Open();

          // A scheme that reads the new id by a separate statement gets the identity select
          // rewritten; one that reads it from this batch (SQL Server) keeps its @@identity.
          if( mScheme.RequireSeparateStatementForLastId )
            command.CommandText = command.CommandText.Replace( " SELECT @@identity id", "; SELECT LAST_INSERT_ID()" );
          if( idToUse > 0 )
          {
            // BindProperties has bound the id in its property's place, as the DML lists it.
            int rowsUpdated = command.ExecuteNonQuery();

            // A count of -1 means the provider did not report affected rows, and it is accepted
            // rather than compared.
            if( rowsUpdated != -1 && rowsUpdated != expectedRowsUpdated )
              throw new FactoryActionFailureException(
              "MappingDbFactory updated " + rowsUpdated + " rows but expected " + expectedRowsUpdated
                + " when updating a " + cacheable.GetType().FullName );

            idReturned = idToUse;
          }
          else
          {
            // Without an explicit ID the insert is expected to return the new identity as a
            // scalar.
            Object id = command.ExecuteScalar();

            /* some database systems support only one SQL statement to be
             * run on open connection at a time, hence we run the next
             * SQL statement as a separate command */
            if( mScheme.RequireSeparateStatementForLastId )
            {
              // This second command runs on the same open connection so that the last-inserted-ID
              // query sees the insert just made.
              IDbCommand command2 = conn.CreateCommand();
              command2.CommandText = GetDml( "LastInsertedId" );
              // Providers return the id as whatever integer or decimal type they use.
              idReturned = Convert.ToInt64(command2.ExecuteScalar());
            }
            else
            {
              idReturned = (Int64)id;
            }
          }
        }

        // Related objects are saved only after the parent has an ID, so the recursion check can
        // compare against idReturned.
        PropertyInfo[] properties = cacheable.GetType().GetProperties();

        /* scan the properties for related tables that should also be saved */
        foreach( PropertyInfo pi in properties )
        {
          // A property whose type has no base type, such as an interface, makes this line throw.
          bool isArray = ( pi.PropertyType.BaseType.FullName == "System.Array" );

          Cacheable[] cs = new Cacheable[ 0 ];

          String arrayType = null;
          if( isArray )
          {
            // Removing "[]" from the assembly-qualified name gives the element type; for Track[]
            // that is Track.
            arrayType = pi.PropertyType.AssemblyQualifiedName.Replace( "[]", "" );
            Type t = Type.GetType( arrayType, true );
            if( Array.IndexOf( t.GetInterfaces(), typeof( Cacheable ) ) > -1 )
            {
              cs = (Cacheable[])pi.GetValue( cacheable, null );
            }
          }
          else if( Array.IndexOf( pi.PropertyType.GetInterfaces(), typeof( Cacheable ) ) > -1 )
          {
            arrayType = pi.PropertyType.AssemblyQualifiedName;
            cs = new Cacheable[] { (Cacheable)pi.GetValue( cacheable, null ) };
          }

          // Nulls are skipped, so an unset reference or a null array slot saves nothing.
          foreach( Cacheable c in cs )
          {
            if( c == null )
              continue;

            long id = c.Id;

            /* prevent one-to-one mappings going radioactive (ie. us
             * loading an object we're in the process of loading) */
            if( pi.PropertyType == c.GetType() && idReturned == id )
              throw new FactoryActionFailureException( "MappingDbFactory was asked to save "
                  + c.GetType().FullName + " #" + idReturned
                  + " whilst trying to save the same object: throwing now to avoid recursion" );

            // Only the type name before the first comma is kept, so the broker is looked up as
            // element type plus "Broker" in the property's assembly.
            Type brokerType = Type.GetType( arrayType.Split( new char[] { ',' } )[ 0 ] + "Broker,"
                                            + pi.PropertyType.Assembly, true );
            CachingBroker broker = (CachingBroker)brokerType.InvokeMember( "",
                                         BindingFlags.Instance
                                         | BindingFlags.Public | BindingFlags.CreateInstance,
                                         null, null, new String[] { this.FactoryConfiguration.BrokerName } );

            MethodInfo miAdd = broker.GetType().GetMethod( "Add", new Type[] { typeof( Cacheable ) } );
            // Each related object is passed to its own broker's Add, which may insert it again
            // even if it already exists.
            Cacheable ca = (Cacheable)miAdd.Invoke( broker, new Object[] { c } );
          }
        }

        // The saved object is re-read from the database so the caller gets values the database
        // filled in, not the instance passed in.
        return GetsUncached( new long[] { idReturned } )[ 0 ];
      }

      /// <summary>Saves the supplied <see cref="Cacheable" /> to the
      /// database.</summary>
      /// <param name="cacheable">The object to update.</param>
      /// <param name="expectedRowsUpdated">The number of rows you expect
      /// to have been updated by this operation.</param>
      public void Write( Cacheable cacheable, int expectedRowsUpdated )
      {
        using( IDbConnection conn = ConnectionProvider.Instance().GetConnection( this ) )
        {
          IDbCommand command = conn.CreateCommand();
          // The "Write" DML is expected to end with the ID parameter, since it is bound last.
          command.CommandText = mScheme.CreateNumericBindings( GetDml( "Write" ) );
          BindProperties(command, cacheable);
          mScheme.AddParameter(command, this.FactoryConfiguration.MappingHints.Id, cacheable.Id);

          if( command.Connection.State != ConnectionState.Open )
            command.Connection.Open();

          int rowsUpdated = command.ExecuteNonQuery();

          // As in Add, -1 from the provider skips the row-count check.
          if( rowsUpdated != -1 && rowsUpdated != expectedRowsUpdated )
            throw new FactoryActionFailureException(
              "MappingDbFactory updated " + rowsUpdated + " rows but expected " + expectedRowsUpdated
                + " when updating a " + cacheable.GetType().FullName );
        }
      }

      /// <summary>Bind parameters to the supplied <see cref="IDbCommand" />
      /// .</summary>
      /// <remarks>Calls the three-argument overload with
      /// <code>includeIdInAdd</code> set to false.</remarks>
      protected void BindProperties(IDbCommand command, Cacheable cacheable)
      {
        this.BindProperties(command, cacheable, false);
      }

      /// <summary>Bind parameters to the supplied <see cref="IDbCommand" />
      /// .</summary>
      /// <param name="command">The command to bind parameters to.</param>
      /// <param name="cacheable">The object holding the values to bind.</param>
      /// <param name="includeIdInAdd">Whether to include ID in the bind (intended for use when explicitly specifying
      /// a record ID during an insert).</param>
      protected void BindProperties(IDbCommand command, Cacheable cacheable, bool includeIdInAdd)
      {
          PropertyInfo[] properties = cacheable.GetType().GetProperties();

          /* scan the properties for all but the id and bind them to the command */
          foreach (PropertyInfo pi in properties)
          {
              // Array properties are never bound, because they hold related rows that Add saves
              // separately.
              bool isArray = (pi.PropertyType.BaseType.FullName == "System.Array");

              // Id is skipped unless an explicit insert ID is wanted; Modified is always skipped
              // and bound by the caller.
              if ((pi.Name == "Id" && !includeIdInAdd) || pi.Name == "Modified")
                  continue;

              if (isArray || (this.FactoryConfiguration.MappingHints.Properties.ContainsKey(pi.Name)
                  && this.FactoryConfiguration.MappingHints.Properties[pi.Name].Ignore))
                  continue;

              // Mapped properties bind under their configured field name; unmapped ones bind under
              // the property name itself.
              if (this.FactoryConfiguration.MappingHints.Properties.ContainsKey(pi.Name) && pi.CanWrite)
                  mScheme.AddParameter(command, this.FactoryConfiguration.MappingHints.Properties[pi.Name].Field, pi.GetValue(cacheable, null));
              else if (!this.FactoryConfiguration.MappingHints.Properties.ContainsKey(pi.Name) && pi.CanWrite)
              {
                  if (Array.IndexOf(pi.PropertyType.GetInterfaces(), typeof(Cacheable)) > -1)
                  {
                      Object referenced = pi.GetValue(cacheable, null);
                      // A null reference is stored as ID 0, which Read treats as no reference.
                      mScheme.AddParameter(command, pi.Name, referenced == null ? 0 : ((Cacheable)referenced).Id);
                  }
                  else if (pi.PropertyType == typeof(Uri))
                      mScheme.AddParameter(command, pi.Name, pi.GetValue(cacheable, null).ToString());
                  else
                      mScheme.AddParameter(command, pi.Name, pi.GetValue(cacheable, null));
              }
          }
      }
    }
  }
