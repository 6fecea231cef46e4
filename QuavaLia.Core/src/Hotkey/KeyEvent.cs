namespace QuavaLia.Core.Hotkey;

/// <summary>状態機械へ渡すキーボードイベント。</summary>
/// <param name="Vk">仮想キーコード。</param>
/// <param name="ScanCode">スキャンコード。</param>
/// <param name="IsDown">押下なら true、解放なら false。</param>
/// <param name="IsInjected">注入されたイベントか。</param>
/// <param name="IsOwnInjection">自アプリが注入したイベントか。</param>
/// <param name="TimeMs">イベントの時刻 (ミリ秒)。</param>
public readonly record struct KeyEvent(
    int Vk,
    int ScanCode,
    bool IsDown,
    bool IsInjected,
    bool IsOwnInjection,
    uint TimeMs);
