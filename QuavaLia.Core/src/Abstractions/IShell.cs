/*
 * Hands URLs, file paths and the microphone privacy page to the operating system.
 */
namespace QuavaLia.Core.Abstractions;

public interface IShell
{
    void OpenUrl(string url);
    void RevealInExplorer(string path);
    void OpenFile(string path);
    void OpenMicrophonePrivacySettings();
}
