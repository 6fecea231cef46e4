/*
 * Theme choice: fixed light, fixed dark, or following the system setting.
 */
namespace QuavaLia.Core.Storage;

public enum AppearanceMode
{
    Light,
    Dark,
    System
}
