/*
 * Hands out pooled connections by name and creates connection schemes and factories by reflection
 * from configured class names. A null connection name maps to "Default"; scheme class names come
 * from app settings, and factory class names come from the broker's configuration.
 */
using System;
using System.Reflection;
using PelroBex.Data.Pool;
using PelroBex.Util.Settings;

namespace PelroBex.Data
{
	public class ConnectionProvider
	{
        public const String DEFAULT_NAME = "Default";
		/// <summary>
		/// Created once; the protected constructor leaves Instance() as the only way in.
		/// </summary>
		protected static readonly ConnectionProvider mInstance = new ConnectionProvider();

		public static ConnectionProvider Instance()
		{
			return mInstance;
		}

        protected ConnectionProvider()
		{
		}
		
		public AbstractedDatasourceDbConnection GetConnection(String name)
		{
            // Recursing with "Default" means a factory with no connection name gets the default
            // pool.
            if (name == null)
                return GetConnection(DEFAULT_NAME);
            return ConnectionPool.Instance(name).GetConnection();
		}

        public AbstractedDatasourceDbConnection GetConnection(Factory factory)
        {
            return GetConnection(factory.FactoryConfiguration.Connection);
        }

        /**
         * Gets a connection provider scheme
         */
        public static ConnectionScheme GetScheme(String scheme)
        {
	        String schemeClass;
            // An unknown scheme name falls back to the "Default" entry in tornenia/connectionSchemes.
            if (AppSettingsHelper.HasAppSettings("tornenia/connectionSchemes", scheme))
                schemeClass = AppSettingsHelper.GetAppSettings("tornenia/connectionSchemes", scheme);
            else
                schemeClass = AppSettingsHelper.GetAppSettings("tornenia/connectionSchemes", DEFAULT_NAME);

            // GetType returns null for a name it cannot resolve, which is reported as an action
            // failure.
            Type type = Type.GetType(schemeClass);
            if (type == null)
                throw new FactoryActionFailureException("Failed to load connection scheme \"" +
                        schemeClass + "\".");
		    // Needs a public constructor taking one string, which receives the class name itself;
		    // a type that is not a ConnectionScheme fails at the cast.
		    Object obj = type.InvokeMember("", BindingFlags.CreateInstance | BindingFlags.Instance |
					    BindingFlags.Public, null, null, new String[] {schemeClass});
		    return (ConnectionScheme) obj;
        }

        public static ConnectionScheme GetScheme(Factory factory)
        {
            // The factory's connection name doubles as the scheme key.
            return GetScheme(factory.FactoryConfiguration.Connection);
        }
		
		[Obsolete("Use WebServiceRelationshipCachingBroker's method.")]
		public static Factory GetFactory(CachingBroker broker)
		{
			lock(broker)
			{				
				// With true, GetType throws on an unknown name; the class needs a public
				// constructor taking the FactoryConfiguration.
				Type type = Type.GetType(broker.BrokerConfiguration.Factory.Class, true);
				Object obj = type.InvokeMember("", BindingFlags.CreateInstance | BindingFlags.Instance |
					BindingFlags.Public, null, null, new FactoryConfiguration[] {broker.BrokerConfiguration.Factory});
				return (Factory) obj;
			}
		}

        [Obsolete("Use DmlFactory method instead.")]
        public static string GetDml(DmlFactory factory, String function)
        {
            return factory.GetDml(function);
        }
	}
}
