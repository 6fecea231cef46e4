/*
 * When started with Arg, shows the three update windows at fixed screen positions, using a made-up
 * appcast item and no network access. The fake item takes its short version and description from
 * the latest release note, serialized as camelCase JSON with enums as camelCase strings. If there
 * is no release note, the current version is used and the description is null.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.ReleaseNotes;
using NetSparkleUpdater;

namespace QuavaLia.App.Updates;

/// 开发期自测：`--preview-update-ui` 启动后不进 app，把三个更新对话框摆出来看样式/文案。
/// 用假条目，不碰任何网络。
internal static class UpdateUiPreview
{
    /// <summary>
    /// Command-line switch that selects this preview in place of the normal app.
    /// </summary>
    public const string Arg = "--preview-update-ui";

    public static void Show()
    {
        var current = AppVersion.Current.Marketing;
        // May be null, in which case ShortVersion falls back to the current version and the
        // description stays null.
        var note = ReleaseNotesCatalog.Latest;

        // Version 取比当前 Build 高一号，像一次真更新
        var fake = new AppCastItem
        {
            Version = (AppVersion.Current.Build + 1).ToString(CultureInfo.InvariantCulture),
            ShortVersion = note?.Version ?? current,
            Description = note is null ? null : JsonSerializer.Serialize(note, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) },
            }),
        };

        new UpdateAvailableWindow(new List<AppCastItem> { fake }, current)
        {
            WindowStartupLocation = System.Windows.WindowStartupLocation.Manual,
            Left = 10,
            Top = 10,
        }.Show();

        // 下载窗：演示 38% 的样子
        var progress = new UpdateProgressWindow(fake.ShortVersion!)
        {
            WindowStartupLocation = System.Windows.WindowStartupLocation.Manual,
            Left = 10,
            Top = 440,
        };
        // The window is shown before the progress event is fed in; the cast is needed because the
        // method is implemented explicitly, and the event reports 38% of 23,190,000 out of
        // 61,000,000 bytes.
        progress.Show();
        ((NetSparkleUpdater.Interfaces.IDownloadProgress)progress).OnDownloadProgressChanged(
            progress, new NetSparkleUpdater.Events.ItemDownloadProgressEventArgs(38, null, 23_190_000L, 61_000_000L));

        // 下载完成态
        var ready = new UpdateProgressWindow(fake.ShortVersion!)
        {
            WindowStartupLocation = System.Windows.WindowStartupLocation.Manual,
            Left = 500,
            Top = 440,
        };
        ready.Show();
        // ShowReady is internal, so the preview jumps straight to the finished state without any
        // download callbacks.
        ready.ShowReady();
    }
}
