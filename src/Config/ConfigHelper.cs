/*
 * Resolves connection strings and app settings from up to three sources, in this order: a host
 * IConfiguration registered through UseConfiguration, XML configuration loaded once on first use,
 * and ConfigurationManager's own collections. A missing connection string ends as "" and a missing
 * setting as null. Lookups made before UseConfiguration is called read only the XML sources.
 */
using System;
using System.Configuration;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace SistemKontrol.Core.Config;

/// <summary>
/// Provides configuration access. Production uses Web.config. Visual Studio F5 (API projects)
/// may point this at <see cref="Microsoft.Extensions.Configuration.IConfiguration"/>.
/// </summary>
public static class ConfigHelper
{
    private static Microsoft.Extensions.Configuration.IConfiguration? _hostConfiguration;

    public static void UseConfiguration(Microsoft.Extensions.Configuration.IConfiguration configuration)
    {
        _hostConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    /// <summary>
    /// Loaded on first access and reused for the life of the process; Lazy caches a load exception
    /// and rethrows it on later reads, and the try blocks below absorb it.
    /// </summary>
    private static readonly Lazy<System.Configuration.Configuration> LazyConfiguration = new(LoadXmlConfiguration);

    private static System.Configuration.Configuration LoadXmlConfiguration()
    {
        // A Web.config beside the binaries takes precedence; otherwise the executable's own
        // .config file is opened.
        var path = Path.Combine(AppContext.BaseDirectory, "Web.config");
        if (File.Exists(path))
            return System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = Path.GetFullPath(path) },
                ConfigurationUserLevel.None);

        return System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
    }

    private static System.Configuration.Configuration Resolved => LazyConfiguration.Value;

    public static string GetConnectionString(string name)
    {
        var fromHost = _hostConfiguration?.GetConnectionString(name);
        // A whitespace-only host value counts as absent and falls through to the XML sources.
        if (!string.IsNullOrWhiteSpace(fromHost))
            return fromHost;

        try
        {
            var cs = Resolved.ConnectionStrings.ConnectionStrings[name];
            if (cs != null && !string.IsNullOrEmpty(cs.ConnectionString))
                return cs.ConnectionString;
        }
        catch { /* fall through to ConfigurationManager XML */ }

        return System.Configuration.ConfigurationManager.ConnectionStrings[name]?.ConnectionString ?? string.Empty;
    }

    /// <summary>Bulunamazsa null döner.</summary>
    public static string? GetAppSetting(string key)
    {
        var fromHostRoot = _hostConfiguration?[key];
        if (!string.IsNullOrEmpty(fromHostRoot))
            return fromHostRoot;

        // Host settings are checked at the root key first and then under an AppSettings section,
        // for example "AppSettings:Foo".
        var fromHostSection = _hostConfiguration?[$"AppSettings:{key}"];
        if (!string.IsNullOrEmpty(fromHostSection))
            return fromHostSection;

        try
        {
            return Resolved.AppSettings.Settings[key]?.Value;
        }
        catch { return System.Configuration.ConfigurationManager.AppSettings[key]; }
    }
}
