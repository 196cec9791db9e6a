  using System;
  using System.IO;
  using System.Text;
  using System.Reflection;

  using System.Collections.Generic;

  using PelroBex.Util.Settings;

  namespace PelroBex.Util.Templating
  {
    /// <summary>Provides a generic means to parse conditional directives
    /// of the format defined in
    /// <c>PelroBex.Util.Templating.ConditionalDirective</c>.
    /// It is implemented as a singleton in order to autoload its
    /// preferences file.</summary>
    public class ConditionalDirectiveParser
    {
      /// <summary>The prefix to use to get conditionals.</summary>
      protected static String mPrefix
        = AppSettingsHelper.GetAppSettings( "tornenia/cdp", "prefix" );
      /// <summary>The suffix to use to get conditionals.</summary>
      protected static String mSuffix
        = AppSettingsHelper.GetAppSettings( "tornenia/cdp", "suffix" );
      /// <summary>The assembly from which to load conditionals.</summary>
      protected static String mAssembly
        = AppSettingsHelper.GetAppSettings( "tornenia/cdp", "assembly" );
      /// <summary>The conditionals to use.</summary>
      protected static Dictionary<String, ConditionalDirective> mCds
        = new Dictionary<String, ConditionalDirective>();

      /// <summary>A singleton constructor.</summary>
      protected ConditionalDirectiveParser()
      { }

      /// <summary>Get a reference to the singleton.</summary>
      /// <returns>The singleton.</returns>
      public static ConditionalDirectiveParser Instance()
      {
        // The instance is built by a static initializer, so the settings read in the static fields
        // above are loaded before the first call.
        return mCdp;
      }
      /// <summary>The singleton.</summary>
      protected static ConditionalDirectiveParser mCdp = new ConditionalDirectiveParser();

      /// <summary>The prefix to use to represent an Include CDP.</summary>
      public const String CDP_START = "<!-- cdp:";
      /// <summary>The suffix to use to represent an Include CDP.</summary>
      public const String CDP_END = " -->";

      /// <summary>Parse all directives in the supplied include.</summary>
      /// <param name="include">The include to parse.</param>
      /// <returns>The parsed include as a String.</returns>
      public static String Parse( String include )
      {
        StringBuilder builder = new StringBuilder();
        builder.Append( include );
        return Parse( builder );
      }

      /// <summary>Obtains exception handling behaviour from the application
      /// settings.</summary>
      /// <returns>An <see cref="ExceptionHandlingBehaviour"/> member.</returns>
      public static ExceptionHandlingBehaviour GetExceptionHandlingBehaviour()
      {
        // The setting is parsed case-insensitively; a missing or unknown value throws rather than
        // falling back to a default.
        return (ExceptionHandlingBehaviour)Enum.Parse( ExceptionHandlingBehaviour.Verbose.GetType(),
          AppSettingsHelper.GetAppSettings( "tornenia/util", "xssiIncludeWarning" ), true );
      }

      /// <summary>Parse all directives in the supplied include, which
      /// may be in use for other document operations (and hence may
      /// not be a simple string).</summary>
      /// <param name="include">The include to parse.</param>
      /// <returns>The parsed include as a String.</returns>
      public static String Parse( StringBuilder include )
      {
        String returnString = include.ToString();

        // A missing or non-boolean "enabled" setting throws here, on every call.
        bool enabled = Boolean.Parse( AppSettingsHelper.GetAppSettings( "tornenia/cdp", "enabled" ) );
        if( enabled )
        {
          int i = 0;
          /* replace #includes with cdp:Includes */
          returnString = returnString.Replace( "<!-- #include file=\"", "<!-- cdp:File file=\"" );

          include = new StringBuilder( returnString );
          // Each pass replaces the directive at i and resumes searching at i, so output that
          // itself contains a directive is expanded again and a directive that returns itself
          // never ends.
          while( returnString.IndexOf( CDP_START, i ) > -1 )
          {
            i = returnString.IndexOf( CDP_START, i );

            // A directive without a closing marker, or without a space after its name, makes j or
            // k -1 and the ToString calls below throw.
            int j = returnString.IndexOf( CDP_END , i );

            int k = returnString.IndexOf( ' ', i + CDP_START.Length );

            // For "<!-- cdp:File file=\"a\" -->" the directive is "File" and the arguments are "
            // file=\"a\"".
            String directive = include.ToString( i + CDP_START.Length, k - ( i + CDP_START.Length ) );
            String arguments = include.ToString( k, j - k );

            // The whole directive, closing marker included, is removed before its output is
            // inserted at the same position.
            include.Remove( i, ( j + CDP_END.Length ) - i );
            include.Insert( i, ParseDirective( directive, arguments, include, (long)i ) );

            returnString = include.ToString();
          }
        }

        return returnString;
      }

      /// <summary>Gets the Conditional Directive object for the name
      /// supplied.</summary>
      /// <param name="name">The member's name, prefix and suffix.</param>
      /// <returns>The requested Conditional Directive.</returns>
      protected static ConditionalDirective GetConditionalDirective( String name )
      {
        // The cache is locked because parsing can run on several threads; each directive type is
        // created at most once and then shared.
        lock( mCds )
        {
          if( mCds.ContainsKey( name ) )
            return mCds[ name ];

          // The type name is prefix, directive name and suffix, qualified by the configured
          // assembly; for File that is prefix + "File" + suffix.
          String directive = mPrefix + name + mSuffix +
            ", " + mAssembly;

          Type type = Type.GetType(directive, true);
          ConditionalDirective cd = (ConditionalDirective)type.InvokeMember("",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance,
            null, null, new Object[ 0 ] );

          mCds.Add( name, cd );

          return cd;
        }
      }

      /// <summary>Parse the supplied directive, wherein the first line
      /// of the directive contains the name of the directive to parse,
      /// the subsequent lines containing name=value pairs.  When a name
      /// comes first on a line, its value is expected to follow an "=" and
      /// to be wrapped with quotation marks for multi-word values.
      /// Accepted pairs are uniqueName=uniqueValue.  Identical names will
      /// overwrite one another and be a source of poor practise [despite
      /// not causing an error], so please use unique names as I could not
      /// provide for them while keeping the directives in a readable format
      /// [not to mention they wouldn't be allowed in my good friend XML].
      /// </summary>
      /// <param name="directive">The directive to parse.</param>
      /// <param name="arguments">A string containing the arguments to use.</param>
      /// <param name="include">The include to which the supplied directive
      /// belongs.  When warnings become necessary this will be used to
      /// insert the warning.  If the exception handling is verbose this
      /// will be ignored.</param>
      /// <param name="includeStart">The position within the include
      /// of the directive.  Again used in the same way as
      /// <code>include</code>.  If the exception handling is verbose this
      /// will be ignored.</param>
      /// <returns>The output [or failure message] generated by the
      /// directive.</returns>
      public static String ParseDirective( String directive, String arguments,
        StringBuilder include, long includeStart )
      {
        Dictionary<String, String> potentialArguments = new Dictionary<String, String>();

        int j = 0, k = 0;
        // Each pass takes the text before the next "=" as a name, so an "=" inside a quoted value
        // starts a new name.
        while( arguments.IndexOf( '=', j ) > -1 )
        {
          k = arguments.IndexOf( '=', j );
          String name = arguments.Substring( j, ( k - j ) ).Trim();

          j = k + 1;

          bool wordStart = false;
          bool wordQuotedStart = false;
          // The value scan stops at the first space after the value starts, or at the closing
          // quote if it began with a quote.
          while( j < arguments.Length && ( !( wordStart && arguments[ j ] == ' ' ) || wordQuotedStart ) )
          {
            if( !wordStart && arguments[ j ] != ' ' )
            {
              wordStart = true;
              k = j;
              if( arguments[ j ] == '"' )
              {
                wordQuotedStart = true;
              }
            }
            else
            {
              if( wordStart && wordQuotedStart == false && arguments[ j ] == ' ' )
              {
                j++;
                break;
              }
              else if( wordStart && wordQuotedStart != false && arguments[ j ] == '"' )
              {
                j++;
                break;
              }
            }

            j++;
          }

          // Trailing quotes are trimmed only for quoted values, so a="x y" yields x y while an
          // unquoted value keeps any quotes inside it.
          String value = arguments.Substring( k, j - k ).Trim( ' ' );
          if( wordQuotedStart )
            value = value.Trim( '"' );

          // A repeated name takes the later value.
          potentialArguments[ name ] = value;
        }

        return ParseDirective( directive, potentialArguments, include, includeStart );
      }

      /// <summary>Parse the supplied directive, wherein the first line
      /// of the directive contains the name of the directive to parse,
      /// the subsequent lines containing name=value pairs.  When a name
      /// comes first on a line, its value is expected to follow an "=" and
      /// to be wrapped with quotation marks for multi-word values.
      /// Accepted pairs are uniqueName=uniqueValue.  Identical names will
      /// overwrite one another and be a source of poor practise [despite
      /// not causing an error], so please use unique names as I could not
      /// provide for them while keeping the directives in a readable format
      /// [not to mention they wouldn't be allowed in my good friend XML].
      /// </summary>
      /// <param name="directive">The directive to parse.</param>
      /// <param name="arguments">A Dictionary containing the arguments to
      /// use.</param>
      /// <returns>The output [or failure message] generated by the directive.
      /// </returns>
      public static String ParseDirective( String directive, Dictionary<String, String> arguments )
      {
        // Without an include or a position, a directive cannot insert warnings into the
        // surrounding document.
        return ParseDirective( directive, arguments, null, 0 );
      }

      /// <summary>Parse the supplied directive, wherein the first line
      /// of the directive contains the name of the directive to parse,
      /// the subsequent lines containing name=value pairs.  When a name
      /// comes first on a line, its value is expected to follow an "=" and
      /// to be wrapped with quotation marks for multi-word values.
      /// Accepted pairs are uniqueName=uniqueValue.  Identical names will
      /// overwrite one another and be a source of poor practise [despite
      /// not causing an error], so please use unique names as I could not
      /// provide for them while keeping the directives in a readable format
      /// [not to mention they wouldn't be allowed in my good friend XML].
      /// </summary>
      /// <param name="directive">The directive to parse.</param>
      /// <param name="arguments">A Dictionary containing the arguments to use.
      /// </param>
      /// <param name="include">The include to which the supplied directive
      /// belongs.  When warnings become necessary this will be used to
      /// insert the warning.  If the exception handling is verbose this
      /// will be ignored.</param>
      /// <param name="includeStart">The position within the include
      /// of the directive.  Again used in the same way as
      /// <code>include</code>.  If the exception handling is verbose this
      /// will be ignored.</param>
      /// <returns>The output [or failure message] generated by the
      /// directive.</returns>
      public static String ParseDirective( String directive,
        Dictionary<String, String> arguments, StringBuilder include, long includeStart )
      {
        // The behaviour is read before the try block, so a bad setting throws directly instead of
        // being reported as a directive error.
        ExceptionHandlingBehaviour ehb = GetExceptionHandlingBehaviour();
        try
        {
          // A missing directive type surfaces as a TypeLoadException from Type.GetType and is
          // reported as a load failure.
          ConditionalDirective cd = GetConditionalDirective( directive );
          return cd.ParseDirective( arguments, include, includeStart );
        }
        catch( ArgumentException e )
        {
          // Verbose and Visible both notify and show a red marker; Visible hides the detail in a
          // comment, and Invisible shows only the comment without notifying.
          if( ehb == ExceptionHandlingBehaviour.Verbose )
          {
            ExceptionHelper.NotifyException( e );

            return "<font style=\"color: red;\">" + "[CDP Error: "
              + directive + mSuffix + " reported bad arguments \""
              + e.Message + "\"]</font>";
          }
          else if( ehb == ExceptionHandlingBehaviour.Visible )
          {
            ExceptionHelper.NotifyException( e );

            return "<!-- " + directive + mSuffix + " reported bad arguments \""
              + e.Message + "\" --><font style=\"color: red;\">[CDP Error]</font>";
          }
          else if( ehb == ExceptionHandlingBehaviour.Invisible )
            return "<!-- " + directive + mSuffix + " reported bad arguments \""
              + e.Message + "\" -->";

          // Any other behaviour value rethrows wrapped, so the page is not rendered.
          throw new ConditionalDirectiveParserException(
            directive + mSuffix + " reported bad arguments", e );
        }
        catch( TypeLoadException e )
        {
          if( ehb == ExceptionHandlingBehaviour.Verbose )
          {
            ExceptionHelper.NotifyException( e );

            return "<font style=\"color: red;\">" + "[CDP Error: Couldn't load "
              + directive + mSuffix + " \""
              + e.Message + "\"]</font>";
          }
          else if( ehb == ExceptionHandlingBehaviour.Visible )
          {
            ExceptionHelper.NotifyException( e );

            return "<!-- Couldn't load " + directive + mSuffix + " \""
              + e.Message + "\" --><font style=\"color: red;\">[CDP Error]</font>";
          }
          else if( ehb == ExceptionHandlingBehaviour.Invisible )
            return "<!-- Couldn't load " + directive + mSuffix + " \""
              + e.Message + "\" -->";

          throw new ConditionalDirectiveParserException(
            "Couldn't load " + directive + mSuffix, e );
        }
        catch( Exception e )
        {
          if( ehb == ExceptionHandlingBehaviour.Verbose )
          {
            ExceptionHelper.NotifyException( e );

            return "<font style=\"color: red;\">" + "[CDP Error: "
              + directive + mSuffix + " reported an exception \""
              + e.Message + "\"]</font>";
          }
          else if( ehb == ExceptionHandlingBehaviour.Visible )
          {
            ExceptionHelper.NotifyException( e );

            return "<!-- " + directive + mSuffix + " reported an exception \""
              + e.Message + "\" --><font style=\"color: red;\">[CDP Error]</font>";
          }
          else if( ehb == ExceptionHandlingBehaviour.Invisible )
            return "<!-- " + directive + mSuffix + " reported an exception \""
              + e.Message + "\" -->";

          throw new ConditionalDirectiveParserException(
            directive + mSuffix + " reported an exception ", e );
        }
      }
    }
  }
