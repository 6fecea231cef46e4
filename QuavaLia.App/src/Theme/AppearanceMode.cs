namespace QuavaLia.App.Theme;

/// <summary>
/// 外观模式，三档语义：0 浅色 / 1 深色 / 2 跟随系统。
/// </summary>
public enum AppearanceMode
{
    Light,
    Dark,
    System,
}
