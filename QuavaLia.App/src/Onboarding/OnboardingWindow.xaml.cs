/*
 * Hosts the four-step onboarding flow. One view model decides which left-hand step page and
 * right-hand brand visual are shown. The window mirrors its Step, sign-up blocking and button text
 * into the step bar, the pane gradient and the footer buttons. A step change arrives through
 * PropertyChanged and rebuilds the step bar, replaces the pane wash and fades the content in; a
 * language change rebuilds only the step bar. A close request while the window is visible is
 * cancelled, and onboarding is finished first when the user is signed in.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using QuavaLia.App.Composition;
using QuavaLia.App.Controls;
using QuavaLia.App.Theme;
using QuavaLia.App.Windows;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Onboarding;

/// <summary>
/// Four-step onboarding — refined Qt-style split layout. A brand
/// pane with a soft tint lives on the right; the QtIcon step bar anchors the top of the
/// left column; the content swaps with a subtle fade.
/// </summary>
public partial class OnboardingWindow : Window
{
    // Pastel washes for the brand pane, one per step.
    private static readonly Color[][] Gradients =
    [
        [Rgb(253, 252, 251), Rgb(250, 249, 247), Rgb(246, 244, 241)],
        [Rgb(252, 250, 248), Rgb(249, 245, 243), Rgb(245, 234, 232)],
        [Rgb(253, 248, 246), Rgb(250, 237, 234), Rgb(242, 221, 217)],
        [Rgb(253, 246, 244), Rgb(248, 230, 226), Rgb(237, 205, 198)],
    ];

    /// <summary>
    /// _left, _right and Gradients each hold four entries and are all indexed by the view model's
    /// Step, so Step must stay within 0 to 3.
    /// </summary>
    private readonly OnboardingViewModel _vm;
    private readonly FrameworkElement[] _left;
    private readonly FrameworkElement[] _right;

    public OnboardingWindow(OnboardingDependencies deps)
    {
        _vm = new OnboardingViewModel(deps);
        InitializeComponent();
        WindowChromeHelper.Attach(this);
        DataContext = _vm;

        // Each page and visual is built once and reused, and switching steps only swaps host
        // content, so these controls keep their own state when the user goes back and forth.
        _left = [new SignUpStep(), new PermissionsStep(), new HotkeyStep(), new ReadyStep()];
        _right =
        [
            new SignUpHero { Margin = new Thickness(28) },
            new PrivacyCard { Margin = new Thickness(28) },
            new HotkeyHero { Margin = new Thickness(28) },
            new BrandLogo
            {
                Size = 160,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Effect = new DropShadowEffect
                {
                    Color = Colors.Black, Opacity = 0.18, BlurRadius = 48, ShadowDepth = 10, Direction = 270,
                },
            },
        ];

        CloseButton.Click += (_, _) => Close();
        BackButton.Command = _vm.BackCommand;
        CtaButton.Command = _vm.AdvanceCommand;
        CtaButton.Foreground = Brushes.White;
        Title = L.OnbWindowTitle;
        // Finishing only hides the window; OnClosing likewise refuses a real close while the
        // window is visible.
        _vm.FinishRequested += Hide;
        _vm.PropertyChanged += OnVmChanged;
        // Keeps the view model told whether the window is on screen, including after Hide.
        IsVisibleChanged += (_, _) => _vm.IsWindowVisible = IsVisible;
        // Step titles are localized strings, so a language switch rebuilds the bar; the rebuild is
        // queued on the window's dispatcher rather than run inside the event.
        Strings.LanguageChanged += () => Dispatcher.BeginInvoke(BuildStepBar);
        // The first step is shown without a fade, so the window opens with its content fully
        // opaque.
        ShowStep(animate: false);
        UpdateCta();
    }

    public void ShowOrActivate()
    {
        Show();
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }
        Activate();
    }

    private void OnVmChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(OnboardingViewModel.Step):
                ShowStep(animate: true);
                UpdateCta();
                break;
            case nameof(OnboardingViewModel.IsBlockedOnSignUp):
            // An empty property name signals that any property may have changed, so the footer is
            // refreshed; the step content is not re-shown in that case.
            case "":
                UpdateCta();
                break;
        }
    }

    private void ShowStep(bool animate)
    {
        var s = _vm.Step;
        BuildStepBar();

        var stops = Gradients[s];
        var brush = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 1) };
        brush.GradientStops.Add(new GradientStop(stops[0], 0));
        brush.GradientStops.Add(new GradientStop(stops[1], 0.5));
        brush.GradientStops.Add(new GradientStop(stops[2], 1));
        // A new brush is built on every step change and never modified afterwards, so it can be
        // frozen.
        brush.Freeze();
        RightPanel.Background = brush;

        LeftHost.Content = _left[s];
        RightHost.Content = _right[s];

        // When not animating, opacity is left as it is and the animation to 1 runs with zero
        // duration; when animating, both hosts drop to 0 first and fade back in over 0.18 seconds.
        var dur = animate ? 0.18 : 0;
        foreach (UIElement host in (UIElement[])[LeftHost, RightHost])
        {
            if (dur > 0)
            {
                host.Opacity = 0;
            }
            Motion.Animate(host, OpacityProperty, 1, dur, Motion.EaseInOutSpline);
        }
    }

    private void BuildStepBar()
    {
        StepBar.Children.Clear();
        string[] titles = [L.OnbStepRegister, L.OnbStepSettings, L.OnbStepHotkey, L.OnbStepTry];
        for (var i = 0; i < titles.Length; i++)
        {
            var current = i == _vm.Step;
            var label = new TextBlock
            {
                Text = titles[i],
                FontSize = 14,
                FontWeight = current ? FontWeights.SemiBold : FontWeights.Normal,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            label.SetResourceReference(TextBlock.ForegroundProperty, current ? "PrimaryTextBrush" : "SecondaryTextBrush");

            // Only the current step's dash gets a background; the others stay transparent but keep
            // the 64 by 2 size, so the cells line up.
            var dash = new Border { Width = 64, Height = 2, Margin = new Thickness(0, 8, 0, 0) };
            if (current)
            {
                dash.SetResourceReference(BackgroundProperty, "PrimaryTextBrush");
            }

            var cell = new StackPanel { Margin = new Thickness(i == 0 ? 0 : 14, 0, 0, 0) };
            cell.Children.Add(label);
            cell.Children.Add(dash);
            StepBar.Children.Add(cell);

            // Chevrons go between cells, never after the last one, so four titles yield three
            // chevrons.
            if (i != titles.Length - 1)
            {
                var chev = new QtIcon
                {
                    Glyph = (Geometry)FindResource("IconChevronRight"),
                    Size = 11,
                    Margin = new Thickness(14, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                };
                chev.SetResourceReference(QtIcon.ForegroundProperty, "TertiaryTextBrush");
                StepBar.Children.Add(chev);
            }
        }
    }

    private void UpdateCta()
    {
        var blocked = _vm.IsBlockedOnSignUp;
        CtaButton.Content = _vm.CtaText;
        BackButton.Content = L.OnbBack;
        BackButton.Visibility = _vm.CanGoBack ? Visibility.Visible : Visibility.Collapsed;
        // While sign-up is blocked, the CTA is disabled and drawn with a theme gray; otherwise it
        // is plain black under the white foreground set in the constructor.
        CtaButton.IsEnabled = !blocked;
        if (blocked)
        {
            CtaButton.SetResourceReference(BackgroundProperty, "LocalGray45Brush");
        }
        else
        {
            CtaButton.Background = Brushes.Black;
        }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // During app exit, or when the window is already hidden, the close proceeds normally.
        if (Bootstrapper.IsExiting || !IsVisible)
        {
            base.OnClosing(e);
            return;
        }
        // A close of the visible window is always cancelled; if the user is signed in,
        // FinishCommand runs so onboarding completes instead.
        e.Cancel = true;
        if (_vm.IsSignedIn)
        {
            _vm.FinishCommand.Execute(null);
        }
        base.OnClosing(e);
    }

    private static Color Rgb(byte r, byte g, byte b)
    {
        return Color.FromRgb(r, g, b);
    }
}
