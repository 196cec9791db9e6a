using System;
using NUnit.Framework;
using PelroBex.Util.Settings;

namespace Tests.PelroBex
{
    /// <summary>
    /// Under Mono, System.Web (HttpUtility included) swaps the configuration system of a process
    /// that isn't hosted, and the custom sections of the .config file can't be read after that.
    /// A console application that uses the framework therefore names its .config file to
    /// AppSettingsHelper, which then reads it itself; the tests do the same.
    /// </summary>
    [SetUpFixture]
    public class Setup
    {
        [OneTimeSetUp]
        public void ReadConfigurationThroughTheFramework()
        {
            AppSettingsHelper.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        }
    }
}
