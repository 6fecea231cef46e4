/*
 * Hands startup, with its command-line arguments, to Bootstrapper, and stops it on exit before the
 * base exit handling.
 */
using System.Windows;
using QuavaLia.App.Composition;

namespace QuavaLia.App;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        Bootstrapper.Start(this, e.Args);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        Bootstrapper.Stop();
        base.OnExit(e);
    }
}
