/*
 * A static logging facade with four loggers, asr, clean, inject and app, each derived from one
 * root logger and tagged with its own SourceContext. Until Initialize or Use runs, all four
 * discard every event. Initialize builds a daily rolling file logger under the logs directory and
 * swaps it in through Use. Shutdown disposes the current root and goes back to the silent logger.
 */
using QuavaLia.Core.Storage;
using Serilog;
using Serilog.Events;

namespace QuavaLia.Core.Diagnostics;

/// <summary>
/// 日志外观。每个日志点都是 AppLog.X.Debug/Information/Error(...)。
/// Serilog 实现侧由应用启动时 Initialize()/Use() 接管；
/// 测试或未初始化时默认静默（Serilog.Core.Logger.None）。
/// </summary>
public static class AppLog
{
    public static ILogger Asr { get; private set; } = Serilog.Core.Logger.None;
    public static ILogger Clean { get; private set; } = Serilog.Core.Logger.None;
    public static ILogger Inject { get; private set; } = Serilog.Core.Logger.None;
    public static ILogger App { get; private set; } = Serilog.Core.Logger.None;

    /// <summary>应用启动时装配 Serilog：按天滚动、单文件 1GB 上限、最多保留 7 个文件。</summary>
    public static void Initialize(
        AppPaths paths,
        LogEventLevel minimumLevel = LogEventLevel.Information)
    {
        Directory.CreateDirectory(paths.LogsDir);
        // MinimumLevel filters events, while the file sink accepts every level. The sink adds the
        // date to the file-name stem. With rollOnFileSizeLimit false, a file that reaches the size
        // limit is not rolled, so further events that day are dropped. shared: true lets several
        // processes write the same file.
        ILogger root = new LoggerConfiguration()
            .MinimumLevel.Is(minimumLevel)
            .WriteTo.File(
                Path.Combine(paths.LogsDir, "teltatix-.log"),
                restrictedToMinimumLevel: LogEventLevel.Verbose,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{SourceContext}] {Message:lj}{NewLine}{Exception}",
                fileSizeLimitBytes: 1073741824L,
                shared: true,
                rollingInterval: RollingInterval.Day,
                rollOnFileSizeLimit: false,
                retainedFileCountLimit: 7)
            .CreateLogger();
        // Captured before Use overwrites _root, so the old logger is disposed only after the new
        // loggers are in place.
        var previous = _root;
        Use(root);
        (previous as IDisposable)?.Dispose();                   // 重入时把上一个 Logger 释放掉
    }

    /// <summary>进程退出前释放 Logger、让 buffer 落盘。</summary>
    public static void Shutdown()
    {
        (_root as IDisposable)?.Dispose();
        Use(Serilog.Core.Logger.None);
    }

    /// <summary>装配用的具体实现：应用启动 Initialize() 会在内部调用。
    /// 外观把写日志能力拆成四个出口，每个出口一个 SourceContext。</summary>
    public static void Use(ILogger root)
    {
        _root = root;
        // Also installed as Serilog's global Log.Logger, so code that writes through the static
        // Log reaches the same file.
        Serilog.Log.Logger = root;
        Asr = root.ForContext("SourceContext", "asr");
        Clean = root.ForContext("SourceContext", "clean");
        Inject = root.ForContext("SourceContext", "inject");
        App = root.ForContext("SourceContext", "app");
    }

    private static ILogger _root = Serilog.Core.Logger.None;
}
