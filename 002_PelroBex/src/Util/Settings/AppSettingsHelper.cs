using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Threading;
using System.IO;
using System.Timers;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using System.Diagnostics;
using PelroBex.Licensing;
using PelroBex.DocumentRetrieval.Document;
using PelroBex.DocumentRetrieval.Document.Impl;
using PelroBex.Util.Http;

namespace PelroBex.Util.Settings
{
    /// <summary>
    /// Monitors files and caches their content for configuration use.
    /// </summary>
    public class AppSettingsHelper
    {

        /// <summary>
        /// Optional configuration file
        /// </summary>
        protected static String mConfigurationFile = null;

        /// <summary>
        /// Watching for configuration documents
        /// </summary>
        protected static Dictionary<String, XmlDocument> mResources = new Dictionary<String, XmlDocument>();

        /// <summary>
        /// FS watchers
        /// </summary>
        protected static Dictionary<FileSystemWatcher, String> mWatchers = new Dictionary<FileSystemWatcher, String>();

        /// <summary>
        /// Cached configuration sections
        /// </summary>
        protected static Dictionary<String, Dictionary<String, Object>> mSections = new Dictionary<String, Dictionary<String, Object>>();

        /// <summary>
        /// Utility resource document source
        /// </summary>
        protected static DocumentSource mResourceDocumentSource = new ResourceDocumentSource( "Default" );

        /// <summary>
        /// Optional configuration file
        /// </summary>
        public static String ConfigurationFile
        {
            get
            {
                return mConfigurationFile;
            }
            set
            {
                mConfigurationFile = value;
                // The explicit settings class gets the same file name, so both settings paths
                // always read from the same file.
                ExplicitConfigurationSettings.mConfigFileName = value;
            }
        }

        /// <summary>
        /// Connection strings accessor
        /// </summary>
        public static ConnectionStringSettingsCollection ConnectionStrings
        {
            get
            {
                // A null ConfigurationFile means the domain's default configuration system is
                // used; any other value routes to the explicit file.
                return mConfigurationFile == null ? ConfigurationManager.ConnectionStrings : ExplicitConfigurationSettings.ConnectionStrings;
            }
        }

        /// <summary>
        /// Retrieve a string from appSettings, by key. This emulates 
        /// the method System.Configuration.AppSettingsBase would use,
        /// without using implicit configuration file loading.
        /// 
        /// If AppSettingsHelper has been given a file to use, it will
        /// use that, otherwise it will fall back to the configuration
        /// system defaulted by the Domain.
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Value, or throws exception if not present</returns>
        /// <exception cref="MissingAppSettingsException">Requested key not present</exception>
        public static String GetAppSettings( String key )
        {

            // Get appSettings from configuration manager/helper
            String appSetting = mConfigurationFile == null ? ConfigurationManager.AppSettings[key] : ExplicitConfigurationSettings.AppSettings[key];

            // Check
            if ( appSetting == null )
                throw new MissingAppSettingsException( "The value for \"" + key + "\" was not present in the application configuration" );

            // Return
            return appSetting;
        }

        /// <summary>
        /// Retrieve an integer from appSettings, by key, optionally with a default
        /// </summary>
        /// <param name="section">The section of the application configuration file to retrieve the section from</param>
        /// <param name="key">Key under the requested section to retrieve</param>
        /// <param name="def">Optional default</param>
        /// <returns>Value</returns>
        public static Int32 GetAppSettingsAsInt( String section, String key, Int32 def )
        {
            // The section is resolved twice, once here and once in GetAppSettings, but after the
            // first document load the second lookup is served from the cache.
            if ( !HasAppSettings( section, key ) )
            {
                return def;
            }
            else
            {
                try
                {
                    // OverflowException is not caught, so an out-of-range number propagates as it
                    // is.
                    return Int32.Parse( GetAppSettings( section, key ) );
                }
                catch ( ArgumentNullException )
                {
                    throw new MissingAppSettingsException( "Couldn't read " + section + "/" + key + ", was empty" );
                }
                catch ( FormatException )
                {
                    throw new MissingAppSettingsException( "Couldn't read " + section + "/" + key + ", could not parse to int" );
                }
            }

        }

        /// <summary>
        /// Retrieve a bool from appSettings, by key, optionally with a default
        /// </summary>
        /// <param name="section">The section of the application configuration file to retrieve the section from</param>
        /// <param name="key">Key under the requested section to retrieve</param>
        /// <param name="def">Optional default</param>
        /// <returns>Value</returns>
        public static Boolean GetAppSettingsAsBool( String section, String key, Boolean def )
        {
            if ( !HasAppSettings( section, key ) )
            {
                return def;
            }
            else
            {
                try
                {
                    // Boolean.Parse accepts only "true" or "false" in any letter case and
                    // surrounding whitespace; "1" or "yes" fail with the parse error below.
                    return Boolean.Parse( GetAppSettings( section, key ) );
                }
                catch ( ArgumentNullException )
                {
                    throw new MissingAppSettingsException( "Couldn't read " + section + "/" + key + ", was empty" );
                }
                catch ( FormatException )
                {
                    throw new MissingAppSettingsException( "Couldn't read " + section + "/" + key + ", could not parse to bool" );
                }
            }

        }

        /// <summary>
        /// Retrieve a string from the applicaion configuration file, by key
        /// </summary>
        /// <param name="section">The section of the application configuration file to retrieve the section from</param>
        /// <param name="key">Key under the requested section to retrieve</param>
        /// <returns>Value</returns>
        public static String GetAppSettings( String section, String key )
        {

            // Get appSettings from configuration manager/helper
            NameValueCollection appSettings = (NameValueCollection)GetSection( section );

            // Check
            if ( appSettings == null )
                throw new MissingAppSettingsException( "The section \"" + section + "\" was not present in the application configuration" );

            // Get value
            String appSetting = appSettings[key];

            // Check
            if ( appSetting == null )
                throw new MissingAppSettingsException( "The value for \"" + key + "\" was not present in the \"" + section + "\" section of the application configuration" );

            // Return
            return appSetting;
        }

        /// <summary>
        /// Retrieve a directory of strings from the applicaion configuration file, all keys with the specified prefix.
        /// </summary>
        /// <param name="section">The section of the application configuration file to retrieve the section from</param>
        /// <param name="keyPrefix">Prefix of the keys under the requested section to retrieve</param>
        /// <returns>Value</returns>
        public static Dictionary<String, String> GetAppSettingsByPrefix( String section, String keyPrefix )
        {

            // Get appSettings from configuration manager/helper
            NameValueCollection appSettings = (NameValueCollection)GetSection( section );
            // The key list may contain null for entries without a key, and StartsWith on null
            // would throw.
            Dictionary<String, String> searchResults = new Dictionary<String, String>();

            // Check
            if ( appSettings == null )
                throw new MissingAppSettingsException( "The section \"" + section + "\" was not present in the application configuration" );

            // Add each key with prefix
            foreach ( String key in appSettings.Keys )
                if ( key.StartsWith( keyPrefix ) )
                    searchResults.Add( key, appSettings[key] );

            // Return
            return searchResults;
        }

        /// <summary>
        /// Check for presentation of a section
        /// </summary>
        /// <param name="section">The section to check for presentation of</param>
        /// <returns>Whether or not the section is present</returns>
        public static Boolean HasAppSettings( String section )
        {
            try
            {
                // Resolving the section can throw MissingAppSettingsException, for example when an
                // HTTP fetch fails; that case is reported as absent.
                return !( GetSection( section ) == null );
            }
            catch ( MissingAppSettingsException )
            {
                return false;
            }
        }

        /// <summary>
        /// Check for presentation of a key
        /// </summary>
        /// <param name="section">The section the key may be in</param>
        /// <param name="key">The key to check for presentation of</param>
        /// <returns>Whether or not the key is present</returns>
        public static Boolean HasAppSettings( String section, String key )
        {
            NameValueCollection appSettings;

            // Get section
            try
            {
                appSettings = (NameValueCollection)GetSection( section );
            }
            catch ( MissingAppSettingsException )
            {
                return false;
            }

            // missing
            return appSettings != null && appSettings[key] != null;
        }

        /// <summary>
        /// Get all monitored resources
        /// </summary>
        public static String[] WatchedFiles()
        {
            // A snapshot copy is taken under the lock, so callers can enumerate it while watchers
            // remove entries.
            String[] returnValues;
            lock ( mResources )
            {
                returnValues = new String[mResources.Count];
                Int32 offset = 0;
                foreach ( String file in mResources.Keys )
                    returnValues[offset++] = file;

                // All done
                return returnValues;
            }
        }

        /// <summary>
        /// Helper method, to work out where a particular nested configuration section should be resolved to
        /// </summary>
        /// <param name="section">The section to resolve</param>
        /// <returns>Element 0 set to file = null if file is to be resolved using configuration system, element
        /// 1 is set to the documents location on the filesystem.</returns>
        protected static String[] GetSectionLocation( String section )
        {

            // Handle locations nested section, which is used to tell in, return
            if ( section == "tornenia/locations" )
            {
                // The locations section itself always comes from the configuration system;
                // otherwise resolving it would recurse into itself.
                return new String[2];
            }
            // Not in locations nested section, and location nested section does not have an entry. Is the case
            // if we have no /'s in section.
            else if ( !HasAppSettings( "tornenia/locations", "location:" + section ) && section.IndexOf( '/' ) == -1 )
            {
                // A single-segment section without a location entry has no parent left to try, so
                // it falls back to the configuration system.
                return new String[2];
            }
            // Return recursing to find a location
            else if ( !HasAppSettings( "tornenia/locations", "location:" + section ) )
            {

                // Calc leaf
                String leaf = section.Substring( section.LastIndexOf( '/' ) );

                // Resolve stem
                String[] stem = GetSectionLocation( section.Substring( 0, section.LastIndexOf( '/' ) ) );

                // Return
                return new String[] {

                    stem[0],

                    stem[1] + leaf
                };
            }

            // Found it, build and return
            else
            {

                // Build URI from config entry, which is of the form <path:scheme name/RootPortion>
                String uri = GetAppSettings( "tornenia/locations", "location:" + section );
                // Only the last colon splits the entry, so drive letters and scheme colons stay in
                // the file part. For example, "c:\conf\app.xml:settings/app" yields the file
                // "c:\conf\app.xml" and the selector "settings/app".
                int pos = uri.LastIndexOf( ':' );
                String[] returnValues =
                {
                    uri.Substring( 0, pos ),
                    uri.Substring( pos + 1, uri.Length - pos - 1 )
                };

                // Rename
                String file = returnValues[0];
                // The selector is an element path inside the document, searched with "//" in
                // GetSection.
                String section2 = returnValues[1];

                // Add "file://" if needed
                if ( !file.Contains( "://" ) )
                    file = "file://" + file;

                // Make absolute and convert to Windows '\' directory seperator
                if ( StringHelper.Count( file, ':' )
                    < 2 && file.ToLower().StartsWith( "file://" ) )
                    file = "file://" + System.AppDomain.CurrentDomain.BaseDirectory + file.Substring( "file://".Length );

                // Ship
                return new String[]
                {
                    file,
                    section2
                };
            }
        }

        /// <summary>
        /// Retrieve an appSettings section as a Name/Value collection
        /// </summary>
        /// <param name="section">The section of the application configuration file to retrieve</param>
        /// <returns>A Name/Value collection containing the requested section</returns>
        public static Object GetSection( String section )
        {

            // What file?
            String[] location = GetSectionLocation( section );
            // A null file means the configuration system handles the section; the recursive branch
            // passes along the leaf appended to the stem's selector. For example, resolving
            // "a/b/c" through an entry for "a/b" gives selector + "/c".
            String file = location[0];
            String selector = location[1];

            // Do we decide it via configuration manager?
            if ( file == null )
                return mConfigurationFile == null ? ConfigurationManager.GetSection( section ) : ExplicitConfigurationSettings.GetConfig( section );

            // Expand selector for special magic things
            if ( selector != null )
            {
                // These placeholders are expanded before the cache lookup, so each host,
                // deployment and application gets its own cache key and its own node.
                selector = selector.Replace( "$HOSTNAME", Environment.MachineName );
                selector = selector.Replace( "$DEPLOYMENTID", LicenseHelper.Instance().GenerateDeploymentId() );
                selector = selector.Replace( "$APPLICATION", XmlConvert.EncodeName( LicenseHelper.Instance().ApplicationName ) );
            }

            // Do we decide it via AppSettingsHelper?
            lock ( mResources )
            {

                // Cache hit returns
                if ( mSections.ContainsKey( file ) &&
                     mSections[file].ContainsKey( selector ) )
                    return mSections[file][selector];

                // Cache miss goes and fetches
                XmlNodeList nodes = GetDocument( file ).SelectNodes( "//" + selector );
                // Only the first matching node is used. A missing node returns null and is not
                // cached, so the XPath query runs again on every lookup.
                if ( nodes.Item( 0 ) == null ) return null;
                // The handler is chosen by the section name, not by the selector. The null parent
                // and context are accepted by NameValueSectionHandler.
                Object section_ = GetSectionHandler( section ).Create( null, null, nodes.Item( 0 ) );

                // Cache map
                if ( mSections[file] != null )
                {
                    mSections[file].Add( selector, section_ );
                }

                // All done
                return section_;
            }

        }

        /// <summary>
        /// Get a section handler
        /// </summary>
        /// <param name="section">The section of the application configuration file to process</param>
        /// <returns>Instance of class to handle configuration</returns>
        protected static IConfigurationSectionHandler GetSectionHandler( String section )
        {

            // Determine depth
            String[] components = section.Split( new char[] { '/' } );

            // Error=lots of nesting
            if ( components.Length > 2 || components.Length == 0 )
                return new NameValueSectionHandler();

            // Load application configuration file
            String uri = LicenseHelper.Instance().ApplicationConfigurationFile;
            // The application configuration file is read and parsed again on every cache miss.
            XmlDocument config = new XmlDocument();
            config.LoadXml( File.ReadAllText( uri ) );

            // Select handler
            XmlNodeList configurationNode = config.GetElementsByTagName( "configuration" );
            // The section name is inserted into the XPath literal as it stands, so a name
            // containing an apostrophe breaks the expression.
            String xpath = "configSections/section[@name='" + components[0] + "']";
            if ( components.Length > 1 )
                xpath = "configSections/sectionGroup[@name='" + components[0] + "']/section[@name='" + components[1] + "']";
            XmlNode sectionHandlerElement = configurationNode.Item( 0 ).SelectSingleNode( xpath );

            // Use default if nulls found
            if ( sectionHandlerElement == null )
                return new NameValueSectionHandler();

            // Found, instance it
            String klass = sectionHandlerElement.Attributes["type"].Value;
            // Passing true makes an unresolvable type name throw TypeLoadException instead of
            // returning null.
            Type type = Type.GetType( klass, true );
            // The handler type needs a public parameterless constructor.
            IConfigurationSectionHandler sectionHandler = (IConfigurationSectionHandler)type.InvokeMember( "", BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance, null, null, new String[0] );

            // All done
            return sectionHandler;
        }

        /// <summary>
        /// Retrieve a document
        /// </summary>
        /// <param name="uri">The URI to retrieve</param>
        /// <returns>The configuration XML</returns>
        protected static XmlDocument GetDocument( String uri )
        {

            // Special
            if ( uri.ToLower().StartsWith( "http://" ) )
                return GetDocumentFromHttp( uri );
            else if ( uri.ToLower().StartsWith( "resource://" ) )
                return GetDocumentFromResource( uri );
            else if ( uri.ToLower().StartsWith( "file://" ) )
                return GetDocumentFromFS( uri );

            // Else, invalid
            else
                throw new ApplicationException( "Cannot retrieve document URI \"" + uri + "\", unrecognised protocol" );
        }

        /// <summary>
        /// Retrieve a document from a resource
        /// </summary>
        /// <param name="path">The URI to retrieve</param>
        /// <returns>The configuration XML</returns>
        protected static XmlDocument GetDocumentFromResource( String path )
        {
            lock ( mResources )
            {

                // Cache check
                if ( mResources.ContainsKey( path ) )
                    return mResources[path];

                // Build document and cache it
                String content = new StreamReader( mResourceDocumentSource.GetDocument( path.ToCharArray() ).Render( new char[] { } ) ).ReadToEnd();

                // Decode
                XmlDocument doc = new XmlDocument();
                doc.LoadXml( content );

                // Mappings
                if ( !mSections.ContainsKey( path ) ) mSections.Add( path, new Dictionary<String, Object>() );

                // Index
                mResources.Add( path, doc );

                // All done
                return doc;
            }
        }

        /// <summary>
        /// Retrieve a document from HTTP
        /// </summary>
        /// <param name="path">The URI to retrieve</param>
        /// <returns>The configuration XML</returns>
        protected static XmlDocument GetDocumentFromHttp( String path )
        {
            lock ( mResources )
            {

                // Cache check
                if ( mResources.ContainsKey( path ) )
                    return mResources[path];

                // Build document and cache it
                XmlDocument doc = new XmlDocument();
                // With no resolver, DTDs and external entities referenced by the document are not
                // fetched.
                doc.XmlResolver = null;

                // Fetch via HTTP
                RobustHttpResponse response;
                try
                {
                    // Only a SocketException is translated below; other failures from the request
                    // propagate as they are.
                    response = HttpHelper.RobustHttpRequest(
                        new Uri( path ),
                        "GET", null, null, null, null, null, 1000, null, null );
                }
                catch ( System.Net.Sockets.SocketException x )
                {
                    throw new MissingAppSettingsException( "Request for document URI \"" + path + "\" resulted in socket exception (" + x.Message + ")" );
                }

                // Check response code
                if ( response.ResponseCode != System.Net.HttpStatusCode.OK )
                    throw new MissingAppSettingsException( "Request for document URI \"" + path + "\" returned " + (int)response.ResponseCode + " as a response code" );

                // Get response
                String content = response.Body;

                // Load
                doc.LoadXml( content );

                // Mappings
                if ( !mSections.ContainsKey( path ) )
                    mSections.Add( path, new Dictionary<String, Object>() );

                // Index
                mResources.Add( path, doc );

                // All done
                return doc;
            }
        }

        /// <summary>
        /// Retrieve a document from the file system
        /// </summary>
        /// <param name="path">The URI to retrieve</param>
        /// <returns>The configuration XML</returns>
        protected static XmlDocument GetDocumentFromFS( String path )
        {
            lock ( mResources )
            {

                // Cache check
                if ( mResources.ContainsKey( path ) )
                    return mResources[path];

                // Resolve file
                String file = path.Substring( "file://".Length );

                // Build document and cache it
                XmlDocument doc = new XmlDocument();

                bool successful = false;
                int retries = 0;
                // The loop makes up to four attempts, 100 ms apart, for the case where a writer
                // still has the file open.
                while ( !successful && retries++ < 4 )
                {

                    XmlTextReader xtr = new XmlTextReader( file );
                    xtr.XmlResolver = null;
                    try
                    {
                        doc.Load( xtr );
                        successful = true;
                    }
                    catch ( System.IO.IOException )
                    {
                        Thread.Sleep( 100 );
                    }
                    finally
                    {
                        xtr.Close();
                    }
                }
                if ( !successful )
                    throw new ConfigurationErrorsException( "Failed to read configuration document \"" + file + "\"." );

                // Add file system watch
                FileSystemWatcher watcher = new FileSystemWatcher( Path.GetDirectoryName( file ) );
                // Each watcher covers a single file, matched by its name in its directory.
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite;
                watcher.Filter = Path.GetFileName( file );

                // Index
                mWatchers.Add( watcher, path );
                // The document and the section cache are registered before events are enabled, so
                // a change handler always finds its entries.
                mResources.Add( path, doc );
                mSections.Add( path, new Dictionary<String, Object>() );

                // Add handler 
                watcher.Changed += DocumentChange;
                watcher.Deleted += DocumentChange;
                watcher.Renamed += DocumentChange;
                watcher.Error += DocumentError;

                // Turn on events
                watcher.EnableRaisingEvents = true;

                // Trace for debug
                Trace.WriteLine( "Adding watch to configuration document \"" + path + "\".", "PelroBex.Util.Settings.AppSettingsHelper" );

                // All done
                return doc;
            }
        }

        /// <summary>
        /// This drops every watcher and cached document; the next lookup reloads from the source.
        /// Documents from HTTP and resources are never refreshed except through this method.
        /// </summary>
        public static void Flush()
        {
            lock ( mResources )
            {

                // Remove all watches
                foreach ( FileSystemWatcher watch in mWatchers.Keys )
                {
                    watch.EnableRaisingEvents = false;
                    watch.Dispose();
                }

                // Clear maps
                mWatchers.Clear();
                mSections.Clear();
                mResources.Clear();

            }
        }

        /// <summary>
        /// Handle a document change being raised, by removing the document from the cache
        /// </summary>
        /// <param name="sender">Lifecycle object</param>
        /// <param name="e">Event data</param>
        public static void DocumentChange( object sender, FileSystemEventArgs e )
        {
            // A change only evicts the file; the next GetSection reloads it and installs a new
            // watcher, since this one is disposed here.
            lock ( mResources )
            {

                // Find relative entry; a second event for one save, or one after Flush, finds none
                if ( !mWatchers.ContainsKey( (FileSystemWatcher)sender ) ) return;
                String key = mWatchers[(FileSystemWatcher)sender];

                // Clear it
                mResources.Remove( key );
                mSections.Remove( key );
                mWatchers.Remove( (FileSystemWatcher)sender );

                // Release watcher
                ( (FileSystemWatcher)sender ).EnableRaisingEvents = false;
                ( (FileSystemWatcher)sender ).Dispose();

                // Trace for debug
                Trace.WriteLine( "Modification detected on configuration document \"" + key + "\", removing watch.", "PelroBex.Util.Settings.AppSettingsHelper" );
            }
        }

        /// <summary>
        /// Handle a watcher error being raised, by removing the document from the cache
        /// </summary>
        /// <param name="sender">Lifecycle object</param>
        /// <param name="e">Event data</param>
        public static void DocumentError( object sender, ErrorEventArgs e )
        {
            // A watcher error, such as a buffer overflow, is treated like a change: the cache
            // entry is evicted so the file is reread later.
            lock ( mResources )
            {

                // Find relative entry; a second event for one save, or one after Flush, finds none
                if ( !mWatchers.ContainsKey( (FileSystemWatcher)sender ) ) return;
                String key = mWatchers[(FileSystemWatcher)sender];

                // Clear it
                mResources.Remove( key );
                mSections.Remove( key );
                mWatchers.Remove( (FileSystemWatcher)sender );

                // Release watcher
                ( (FileSystemWatcher)sender ).EnableRaisingEvents = false;
                ( (FileSystemWatcher)sender ).Dispose();

                // Trace for debug
                Trace.WriteLine( "Erroring on configuration document \"" + key + "\", removing watch.", "PelroBex.Util.Settings.AppSettingsHelper" );
            }
        }

    }

}
