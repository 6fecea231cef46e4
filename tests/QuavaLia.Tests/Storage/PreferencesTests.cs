using QuavaLia.Core.Hotkey;
using QuavaLia.Core.Storage;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Storage;

public class PreferencesTests
{
    private static readonly HotkeyConfig CtrlShiftT = new(HotkeyTrigger.Toggle, ModifierKeys.LCtrl | ModifierKeys.RShift, 'T');

    [Fact]
    public void ChangeIsSavedReloadedAndAnnouncedByName()
    {
        using var root = new TempRoot();
        var prefs = Preferences.Load(root.Paths);
        var names = new List<string?>();
        prefs.PropertyChanged += (_, e) => names.Add(e.PropertyName);

        prefs.HistoryRetentionDays = 7;
        prefs.AppearanceMode = AppearanceMode.Dark;
        prefs.SetHotkey(HotkeySlot.PrimaryAlt, CtrlShiftT);
        prefs.HistoryRetentionDays = 7; // unchanged: no event

        var reloaded = Preferences.Load(root.Paths);
        Assert.Equal(7, reloaded.HistoryRetentionDays);
        Assert.Equal(AppearanceMode.Dark, reloaded.AppearanceMode);
        Assert.Equal(CtrlShiftT, reloaded.HotkeyConfigAlt);
        Assert.Equal(["HistoryRetentionDays", "AppearanceMode", "HotkeyConfigAlt"], names);
    }

    [Theory]
    [InlineData(HotkeySlot.Primary)]
    [InlineData(HotkeySlot.Translate)]
    [InlineData(HotkeySlot.PrimaryAlt)]
    [InlineData(HotkeySlot.TranslateAlt)]
    public void SetHotkeyAnnouncesAPropertyThatMapsBackToItsSlot(HotkeySlot slot)
    {
        using var root = new TempRoot();
        var prefs = Preferences.Load(root.Paths);
        HotkeySlot? announced = null;
        prefs.PropertyChanged += (_, e) => announced = Preferences.HotkeySlotOf(e.PropertyName);

        prefs.SetHotkey(slot, CtrlShiftT);

        Assert.Equal(slot, announced);
        Assert.Equal(CtrlShiftT, prefs.GetHotkey(slot));
    }

    [Fact]
    public void ClearingRemovesAnOptionalHotkeyButNeverThePrimary()
    {
        using var root = new TempRoot();
        var prefs = Preferences.Load(root.Paths);
        prefs.SetHotkey(HotkeySlot.Translate, CtrlShiftT);

        prefs.SetHotkey(HotkeySlot.Translate, null);
        prefs.SetHotkey(HotkeySlot.Primary, null);

        var reloaded = Preferences.Load(root.Paths);
        Assert.Null(reloaded.GetHotkey(HotkeySlot.Translate));
        Assert.Equal(HotkeyConfig.Default, reloaded.GetHotkey(HotkeySlot.Primary));
    }

    [Theory]
    [InlineData("{ not json", null)]
    [InlineData("", null)]
    [InlineData("""{"historyRetentionDays":30}""", 30)]
    [InlineData("""{"historyRetentionDays":30,"uiLanguage":1}""", null)] // integer enums are refused
    public void UnreadableFileGivesDefaultsAndMissingFieldsKeepTheirs(string content, int? retention)
    {
        using var root = new TempRoot();
        File.WriteAllText(root.Paths.PreferencesFile, content);

        var prefs = Preferences.Load(root.Paths);

        Assert.Equal(retention, prefs.HistoryRetentionDays);
        Assert.True(prefs.IsEnabled);
        Assert.Equal(HotkeyConfig.Default, prefs.HotkeyConfig);
    }
}
