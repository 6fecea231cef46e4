namespace QuavaLia.App.Prefs;
// Record of (value, localized label) used by the preferences pane.
public sealed record PrefsOption<T>(T Value, string Label);
