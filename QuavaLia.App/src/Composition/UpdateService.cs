/*
 * Wraps a NetSparkle updater configured with the appcast, an Ed25519 signature checker, a custom
 * update UI, a JSON state file and silent installer arguments. Start begins periodic checks, and
 * CheckNow runs a user-requested check. When NetSparkle asks the app to close for installation,
 * the supplied prepareForExit callback runs.
 */
using System.Globalization;
using System.IO;
using QuavaLia.App.Updates;
using QuavaLia.Core.Diagnostics;
using NetSparkleUpdater;
using NetSparkleUpdater.Configurations;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.SignatureVerifiers;

namespace QuavaLia.App.Composition;

/// <summary>
/// The app's entry into NetSparkle — the one place that names the appcast URL and the Ed25519 public key, and
/// that takes the version from <see cref="Core.Diagnostics.AppVersion"/>. Uses its own update UI and a JSON
/// state file; the installer runs silently and NetSparkle does not relaunch the app.
/// </summary>
internal sealed class UpdateService : IDisposable
{
    private const string AppcastUrl = "https://updates.vendor.example/appcast-win.xml";

    private const string PublicKey = "4o0p3nE9P5ZtLkttSVwulVPi87wocsg7OkPjVOnaevQ=";

    public UpdateService(Core.Diagnostics.AppVersion version, Action prepareForExit)
    {
        // Signatures are checked only on downloaded software, with VerificationChunkSize passed to
        // the checker.
        _sparkle = new SparkleUpdater(
            AppcastUrl,
            new Ed25519Checker(
                SecurityMode.OnlyVerifySoftwareDownloads,
                PublicKey,
                "NetSparkle_Ed25519.pub",
                false,
                VerificationChunkSize))
        {
            UIFactory = new UpdateUIFactory(version.Marketing),
            Configuration = new JSONConfiguration(new BuildNumberAccessor(version), StatePath),
            CustomInstallerArguments = "/SILENT /SP- /NOCANCEL /SUPPRESSMSGBOXES",
            RelaunchAfterUpdate = false,
        };

        _sparkle.CloseApplication += () => prepareForExit();
    }

    public void Start()
    {
        // Checks immediately at start, then every CheckInterval (two hours).
        _sparkle.StartLoop(doInitialCheck: true, forceInitialCheck: true, checkFrequency: CheckInterval);
    }

    public void CheckNow()
    {
        _sparkle.CheckForUpdatesAtUserRequest(false);
    }

    public void Dispose()
    {
        _sparkle.Dispose();
    }

    /// <summary>
    /// Update state is stored under the user's roaming application-data folder.
    /// </summary>
    internal static readonly string StatePath =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuavaLia", "update-state.json");

    private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(2);

    /// <summary>
    /// 25 × 1024 × 1024 = 26,214,400 bytes.
    /// </summary>
    private const int VerificationChunkSize = 25 * 1024 * 1024;

    /// <summary>
    /// Supplies the product details NetSparkle reads from an assembly, taking the version from the
    /// app's build number rather than the assembly.
    /// </summary>
    private sealed class BuildNumberAccessor(Core.Diagnostics.AppVersion version) : IAssemblyAccessor
    {
        public string AssemblyCompany => "示例科技有限公司";
        public string AssemblyCopyright => "© 2026 Example Technology Co., Ltd";

        public string AssemblyDescription => "流声AI输入法 " + version.Marketing;

        public string AssemblyTitle => "流声AI输入法";
        public string AssemblyProduct => "流声AI输入法";

        /// <summary>
        /// Formatted with the invariant culture so the build number's text doesn't depend on the
        /// user's locale.
        /// </summary>
        public string AssemblyVersion => version.Build.ToString(CultureInfo.InvariantCulture);
    }

    private readonly SparkleUpdater _sparkle;
}
