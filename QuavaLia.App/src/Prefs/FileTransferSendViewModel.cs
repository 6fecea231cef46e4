/*
 * Keeps a queue of local files and uploads them one at a time to a chosen device. LoadDevicesAsync
 * fills Devices and picks Target. Add appends rows, marking oversize files TooLarge up front.
 * SendPendingAsync creates one batch per run and keeps taking the first Waiting row, and
 * UploadAsync maps each outcome onto the row and writes attempted sends to history. When every row
 * has ended Sent or TooLarge, AllSent fires.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using QuavaLia.Core.Localization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Net;
using QuavaLia.Core.Storage;
using QuavaLia.Core.Sync;

namespace QuavaLia.App.Prefs;

/// <summary>
/// 互传 ⑥ 的发送页 ViewModel。
/// </summary>
public sealed partial class FileTransferSendViewModel : ObservableObject
{
    private readonly DeviceRegistry _registry;
    private readonly TransferHistoryStore _history;
    /// <summary>
    /// Called once per SendPendingAsync run, so each run uses a new FileSendBatch.
    /// </summary>
    private readonly Func<FileSendBatch> _newBatch;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowNoDevice)), NotifyPropertyChangedFor(nameof(ShowPicker))]
    private IReadOnlyList<OpsDevice> _devices = [];

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSend), nameof(HasTarget))]
    private string? _target;

    /// <summary>
    /// Starts true so neither ShowNoDevice nor ShowPicker is true until the first LoadDevicesAsync
    /// finishes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowNoDevice)), NotifyPropertyChangedFor(nameof(ShowPicker))]
    private bool _loading = true;

    /// <summary>
    /// Stops SendPendingAsync from starting a second loop and turns CanSend off while set.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSend))]
    private bool _sending;

    public ObservableCollection<TransferRow> Rows { get; } = new();

    public FileTransferSendViewModel(
        DeviceRegistry registry,
        TransferHistoryStore history,
        Func<FileSendBatch> newBatch)
    {
        _registry = registry;
        _history = history;
        _newBatch = newBatch;
        // 队列一增一删、某行状态一变都会影响「能不能发」「发完没有」。
        Rows.CollectionChanged += (_, _) =>
        {
            // Fires on add, remove or clear of rows only, not when a status changes inside an
            // existing row.
            OnPropertyChanged(nameof(CanSend));
            OnPropertyChanged(nameof(HasRows));
        };
    }

    /// <summary>
    /// 队列里的文件全部发完时触发（含「一开始就全超限、一个也没发成」——
    /// 那也算「发完了」）。页面用它二选一：🏠 进发送完成页、📱 进接收 ② 页。
    /// 清空队列不触发。
    /// </summary>
    public Action? AllSent { get; set; }

    public bool ShowNoDevice => !Loading && Devices.Count == 0;
    public bool ShowPicker => !Loading && Devices.Count > 0;
    public bool HasRows => Rows.Count > 0;
    public bool HasTarget => Target is not null;
    /// <summary>
    /// Example: a target is chosen, nothing is sending and the rows are [Sent, Waiting], so this is
    /// true; with rows [TooLarge] only, it is false.
    /// </summary>
    public bool CanSend => Target is not null && !Sending
        && Rows.Any(r => r.Status == TransferRowStatus.Waiting);

    /// <summary>页面开时拉一次设备列表；当前所选不在列表里时，改选第一台在线设备（都不在线则选第一台）。</summary>
    public async Task LoadDevicesAsync()
    {
        await _registry.RefreshAsync();
        Devices = _registry.OtherDevices;
        // All on an empty list is true, so with no devices Target becomes null through
        // FirstOrDefault and the ?. operator.
        if (Devices.All(d => d.DeviceId != Target))
            Target = (Devices.FirstOrDefault(d => d.Online) ?? Devices.FirstOrDefault())?.DeviceId;
        Loading = false;
    }

    /// <summary>把选来/拖来的文件加进队列：不存在的跳过；大于 4 GB 的记一行但不发。</summary>
    public void Add(IEnumerable<string> paths)
    {
        foreach (var p in paths)
        {
            var fi = new FileInfo(p);
            // Missing paths are dropped silently and get no row.
            if (!fi.Exists) continue;
            var row = new TransferRow(p, fi.Name, fi.Length);
            // Rows over the LAN body limit stay visible as TooLarge, so the send loop, which takes
            // only Waiting rows, never uploads them.
            if (fi.Length > LanProtocol.MaxBodyBytes)
            {
                row.Message = L.TransferOverLanLimit;
                row.Status = TransferRowStatus.TooLarge;
            }
            Rows.Add(row);
        }
    }

    /// <summary>失败行点「重试」：改回待发，再发送队列。</summary>
    [RelayCommand]
    private void Retry(TransferRow row)
    {
        row.Status = TransferRowStatus.Waiting;
        // If a run is already going, SendPending returns at the Sending check, but the running
        // loop still picks up this row because it re-queries Rows each pass.
        SendPending();
    }

    /// <summary>发送队列里所有待发的文件（失败的需单独点重试）。</summary>
    [RelayCommand]
    private async Task SendPendingAsync()
    {
        // Copies Target into to, so changing the selection mid-run does not redirect this run.
        if (Sending || Target is not { } to) return;
        Sending = true;
        // May be null when Target is no longer in Devices; the platform and history name then fall
        // back to empty strings.
        var device = Devices.FirstOrDefault(d => d.DeviceId == to);
        var batch = _newBatch(); // 每次发送新建一个 batch
        // Each pass sets the row off Waiting, so the loop ends, and rows added or retried during
        // the run are sent too.
        while (Rows.FirstOrDefault(r => r.Status == TransferRowStatus.Waiting) is { } row)
            await UploadAsync(batch, row, to, device);
        Sending = false;
        // Example: [Sent, TooLarge] fires AllSent and [Sent, Failed] does not; with no rows All is
        // true, so it fires as well.
        if (Rows.All(r => r.Status is TransferRowStatus.Sent or TransferRowStatus.TooLarge)) AllSent?.Invoke();
    }

    /// <summary>
    /// Starts the send without awaiting it, for callers that cannot await.
    /// </summary>
    private void SendPending() => _ = SendPendingAsync();

    private async Task UploadAsync(FileSendBatch batch, TransferRow row, string toDeviceId, OpsDevice? device)
    {
        // Clears the progress and route a retried row kept from its last attempt; Message is not
        // cleared here.
        row.Progress = 0;
        row.Route = "";
        row.Status = TransferRowStatus.Uploading;
        // Core 进度回调在任意线程，投回 UI 赋值
        var progress = new Progress<double>(f => row.Progress = f);
        // 路由回调同样在任意线程
        var ui = SynchronizationContext.Current;
        var outcome = await batch.SendAsync(row.Path, toDeviceId, device?.Platform ?? "",
            route => { if (ui is null) row.Route = route; else ui.Post(_ => row.Route = route, null); },
            progress);
        // The final route replaces the streamed one only when it is non-empty.
        if (outcome.Route.Length > 0) row.Route = outcome.Route;
        switch (outcome.Status)
        {
            case TransferSendStatus.Sent:
                row.Status = TransferRowStatus.Sent;
                break;
            case TransferSendStatus.TooLarge:
                row.Message = L.TransferTooLarge;
                row.Status = TransferRowStatus.TooLarge;
                break;
            case TransferSendStatus.TooLargeOpenPhone:
                row.Message = L.TransferOpenPhoneApp;
                // Ends as Failed, not TooLarge, so Retry applies and AllSent stays off.
                row.Status = TransferRowStatus.Failed;
                break;
            case TransferSendStatus.OverLanLimit:
                row.Message = L.TransferOverLanLimit;
                row.Status = TransferRowStatus.TooLarge;
                break;
            default: // Error
                row.Message = outcome.Error ?? "";
                row.Status = TransferRowStatus.Failed;
                break;
        }
        if (!outcome.Attempted) return; // 没开始发的不入账、不留历史记录
        // History maps only Sent to Done; every other attempted outcome, TooLarge included, is
        // stored as Failed.
        _history.RecordSent(row.Path, row.Name, row.Size, toDeviceId, device?.Name ?? "",
            row.Status == TransferRowStatus.Sent ? TransferStatus.Done : TransferStatus.Failed,
            outcome.Route);
    }

    /// <summary>把字节数格式化为大小字符串（十进制单位，InvariantCulture）。</summary>
    public static string FormatBytes(long bytes) => bytes switch
    {
        < 1_000 => bytes.ToString(CultureInfo.InvariantCulture) + " B",
        < 1_000_000 => Math.Round(bytes / 1e3).ToString(CultureInfo.InvariantCulture) + " KB",
        < 1_000_000_000 => (bytes / 1e6).ToString("0.#", CultureInfo.InvariantCulture) + " MB",
        _ => (bytes / 1e9).ToString("0.##", CultureInfo.InvariantCulture) + " GB",
    };
}

/// <summary>发送队列里的一行：队列/发送中/已完成/失败；发出时显示所走的「网络路线」。</summary>
public sealed partial class TransferRow : ObservableObject
{
    /// <summary>
    /// Status starts at the enum's default value; Message and Route start empty.
    /// </summary>
    public TransferRow(string path, string name, long size)
    {
        Path = path;
        Name = name;
        Size = size;
        _message = "";
        _route = "";
    }

    public string Path { get; }
    public string Name { get; }
    public long Size { get; }
    /// <summary>
    /// Decimal units: 1_500_000 gives "1.5 MB", and 999_999 rounds to "1000 KB" because Math.Round
    /// runs before the unit check could move up.
    /// </summary>
    public string SizeText => FileTransferSendViewModel.FormatBytes(Size);

    [ObservableProperty] private TransferRowStatus _status;
    [ObservableProperty] private double _progress;
    [ObservableProperty] private string _message;
    /// <summary>
    /// 网络路线：发送中为寻路中（空）→「lan」(LAN) /「relay」(Relay)；
    /// 送达/失败后为发出路线（"" = 未知）。线协议词，显示用 <see cref="RouteText"/>。
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(RouteText), nameof(SentText))]
    private string _route;

    /// <summary>「发送中 · 路线」展示文案。</summary>
    public string RouteText => Route switch
    {
        TransferRoute.Lan => L.TransferRouteLan,
        TransferRoute.Relay => L.TransferRouteRelay,
        _ => L.TransferRouteFinding,
    };

    /// <summary>「发送完成 · 路线」状态行（路线未知时只显示「发送完成」）。</summary>
    public string SentText => Route.Length > 0
        ? L.TransferSent + " · " + RouteText : L.TransferSent;
}
