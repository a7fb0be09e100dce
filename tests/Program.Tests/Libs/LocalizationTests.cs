/*
 * Checks the JSON string localizer from Localization.Json, using resource files written to a fresh
 * temp folder with the UI culture set to zh-CN for each test. Build writes the files, routes
 * logging into _log, registers a stub hosting environment and calls AddJsonLocalization pointed at
 * the folder with the chosen ResourcesType. The two tests contrast type-based files, named after
 * the type and the culture, with culture-based files that all types share.
 */
using System.Globalization;
using Localization.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Program.Tests.Libs;

public class LibsTexts
{
    public string Title { get; set; }
}

public class LocalizationTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly CultureInfo _savedCulture = CultureInfo.CurrentUICulture;
    private readonly List<string> _log = new List<string>();

    /// <summary>
    /// Stub registered as the IHostingEnvironment service; its content root is empty and serves no
    /// files.
    /// </summary>
    private class Host : IHostingEnvironment
    {
        public string EnvironmentName { get; set; } = "Test";
        public string ApplicationName { get; set; } = "Test";
        public string ContentRootPath { get; set; } = "";
        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
    }

    /// <summary>
    /// Acts as its own logger for every category and records each formatted message, so tests can
    /// check which files the localizer searched.
    /// </summary>
    private class ListLoggerProvider : ILoggerProvider, ILogger
    {
        private readonly List<string> _log;
        public ListLoggerProvider(List<string> log) => _log = log;
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel level, EventId id, TState state, Exception ex, Func<TState, Exception, string> formatter) => _log.Add(formatter(state, ex));
        public void Dispose()
        {
        }
    }

    public LocalizationTests()
    {
        Directory.CreateDirectory(_dir);
        // The type-based test has no zh-CN file, so lookups there fall back to the parent culture
        // zh.
        CultureInfo.CurrentUICulture = new CultureInfo("zh-CN");
    }

    public void Dispose()
    {
        CultureInfo.CurrentUICulture = _savedCulture;
        Directory.Delete(_dir, true);
    }

    private IServiceProvider Build(ResourcesType type, params (string File, string Json)[] files)
    {
        foreach (var (file, json) in files)
        {
            File.WriteAllText(Path.Combine(_dir, file), json);
        }
        var services = new ServiceCollection();
        services.AddLogging(b => b.SetMinimumLevel(LogLevel.Debug).AddProvider(new ListLoggerProvider(_log)));
        services.AddSingleton<IHostingEnvironment, Host>();
        services.AddJsonLocalization(o =>
        {
            o.ResourcesPath = _dir;
            o.ResourcesType = type;
        });
        return services.BuildServiceProvider();
    }

    [Fact]
    public void LocalizersReadStringsFromJsonFiles()
    {
        // No LibsTexts.zh-CN.json exists, so the typed localizer reads LibsTexts.zh.json through
        // the parent culture, while the untyped localizer reads zh.json.
        var provider = Build(ResourcesType.TypeBased,
            ("LibsTexts.zh.json", "{\"Title\":\"标题\",\"Greet\":\"你好, {0}\"}"),
            ("zh.json", "{\"Title\":\"通用标题\"}"));
        var localizer = provider.GetRequiredService<IStringLocalizer<LibsTexts>>();

        Assert.Equal("标题", localizer["Title"].Value);
        Assert.Equal("你好, Tom", localizer["Greet", "Tom"].Value);
        Assert.Equal("标题", localizer.GetString<LibsTexts>(x => x.Title).Value);
        // A missing key comes back as its own name, with ResourceNotFound set.
        var missing = localizer["Missing"];
        Assert.Equal("Missing", missing.Value);
        Assert.True(missing.ResourceNotFound);
        Assert.Equal("通用标题", provider.GetRequiredService<IStringLocalizer>()["Title"].Value);
    }

    [Fact]
    public void CultureBasedFilesWinByCultureThenFallBackToTheParentAndLogEachSearch()
    {
        // In culture-based mode the type-named file is not read, so Title comes from zh-CN.json
        // and not from the file holding "type".
        var provider = Build(ResourcesType.CultureBased,
            ("zh-CN.json", "{\"Title\":\"简体\"}"),
            ("zh.json", "{\"Title\":\"中文\",\"Only\":\"父\"}"),
            ("LibsTexts.zh-CN.json", "{\"Title\":\"type\"}"));
        var localizer = provider.GetRequiredService<IStringLocalizer<LibsTexts>>();

        Assert.Equal("简体", localizer["Title"].Value);
        // Only is absent from zh-CN.json and is found in the parent zh.json.
        Assert.Equal("父", localizer["Only"].Value);
        Assert.False(localizer["Only"].ResourceNotFound);
        // A missing key is still formatted with its arguments.
        Assert.Equal("Nope 1", localizer["Nope {0}", 1].Value);
        // With parents included, Title appears once although both files define it; without
        // parents, only the keys from zh-CN.json are listed.
        Assert.Equal(new[] { "Title", "Only" }, localizer.GetAllStrings(true).Select(s => s.Name));
        Assert.Equal(new[] { "Title" }, localizer.GetAllStrings(false).Select(s => s.Name));
        Assert.Contains(_log, line => line.Contains(Path.Combine(_dir, "zh-CN.json")));
        Assert.Contains(_log, line => line.Contains(Path.Combine(_dir, "zh.json")));
    }
}
