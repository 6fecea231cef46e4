namespace QuavaLia.Core.Abstractions;

/// <summary>The macOS "credential store" vocabulary on Windows via DPAPI.</summary>
public interface ISecretStore
{
    string? Get(string name);
    void Set(string name, string value);
    void Delete(string name);
}
