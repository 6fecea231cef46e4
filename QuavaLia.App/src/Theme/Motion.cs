/*
 * Provides shared timing constants, easing curves and an Animate helper, plus attached properties
 * that add press, row-press, hover and staggered-entrance effects to elements from XAML. Every
 * effect goes through Animate, which snaps instantly for zero-length requests and otherwise
 * replaces any running animation, starting from the current animated value. Buttons get their
 * press state through a binding from IsPressed into a private mirror property whose change
 * callback drives the visual. Row-press and hover fills share one per-element brush kept in
 * PrivateFill, which FadeFill creates, installs as the background and fades by opacity. Each
 * effect is wired only when its property changes to true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace QuavaLia.App.Theme;

public static class Motion
{
    public const double Press = 0.10; // instant: pressScale on :active
    public const double Hover = 0.12; // secondary hover fade
    public const double Micro = 0.14; // selection switch / highlight move
    public const double Popover = 0.18; // menu dismiss / tooltip
    public const double Modal = 0.20; // window enter (no exit)
    /// <summary>
    /// Stagger is the per-index delay in seconds, StaggerRow the length of each entrance,
    /// StaggerCap the number of indices (0 to 7) that animate, and StaggerOffsetY how far below its
    /// final spot an item starts.
    /// </summary>
    public const double Stagger = 0.04;
    public const double StaggerRow = 0.28;
    const int StaggerCap = 8;
    const double StaggerOffsetY = 8;

    /// <summary>
    /// Frozen so these static splines cannot be modified and can be shared by every animation,
    /// including across threads.
    /// </summary>
    public static readonly KeySpline EaseOutSpline =
        Frozen(new KeySpline(0.23, 1, 0.32, 1));
    public static readonly KeySpline EaseInOutSpline =
        Frozen(new KeySpline(0.77, 0, 0.175, 1));

    static KeySpline Frozen(KeySpline k)
    {
        k.Freeze();
        return k;
    }

    /// <summary>
    /// True when Windows client-area animations are turned off; press scaling and staggered
    /// entrances check it.
    /// </summary>
    public static bool ReduceMotion => !SystemParameters.ClientAreaAnimation;

    /// <summary>
    /// The input is clamped first, so t = 1.5 reads the curve at 1 and t = -0.2 reads it at 0.
    /// </summary>
    public static double EaseOut(double t) =>
        EaseOutSpline.GetSplineProgress(Math.Clamp(t, 0, 1));

    // Builds an ease-out animation. Durations come in seconds (design notation).
    public static DoubleAnimationUsingKeyFrames Spline(
        double to, double seconds, KeySpline? spline = null, double delaySeconds = 0)
    {
        // A single key frame with no From value interpolates from the property's current value to
        // `to`, after waiting BeginTime.
        var animation = new DoubleAnimationUsingKeyFrames
        {
            BeginTime = TimeSpan.FromSeconds(delaySeconds),
        };
        animation.KeyFrames.Add(new SplineDoubleKeyFrame(
            to,
            KeyTime.FromTimeSpan(TimeSpan.FromSeconds(seconds)),
            spline ?? EaseOutSpline));
        return animation;
    }

    // Snaps on a zero-length request.
    public static void Animate(
        IAnimatable target, DependencyProperty dp, double to, double seconds,
        KeySpline? spline = null, double delaySeconds = 0, Action? completed = null)
    {
        // With no duration and no delay, the running animation is removed first so it cannot mask
        // the new local value, and completed runs synchronously before returning.
        if (seconds <= 0 && delaySeconds <= 0)
        {
            target.BeginAnimation(dp, null);
            ((DependencyObject)target).SetValue(dp, to);
            completed?.Invoke();
            return;
        }

        // A zero duration with a positive delay still animates, so the key time is raised to 1 ms
        // rather than left at zero.
        var animation = Spline(to, Math.Max(seconds, 0.001), spline, delaySeconds);
        if (completed is not null)
        {
            animation.Completed += (_, _) => completed();
        }

        // SnapshotAndReplace starts from the value currently on screen, so a release in the middle
        // of a press reverses smoothly instead of jumping.
        target.BeginAnimation(dp, animation, HandoffBehavior.SnapshotAndReplace);
    }

    public static readonly DependencyProperty PressableProperty =
        DependencyProperty.RegisterAttached(
            "Pressable", typeof(bool), typeof(Motion),
            new PropertyMetadata(false, OnPressableChanged));

    public static bool GetPressable(DependencyObject d) => (bool)d.GetValue(PressableProperty);
    public static void SetPressable(DependencyObject d, bool v) => d.SetValue(PressableProperty, v);

    // Press depth. 0.97 small controls, 0.95 larger, 1 none.
    public static readonly DependencyProperty PressScaleProperty =
        DependencyProperty.RegisterAttached(
            "PressScale", typeof(double), typeof(Motion),
            new PropertyMetadata(0.97));

    public static double GetPressScale(DependencyObject d) => (double)d.GetValue(PressScaleProperty);
    public static void SetPressScale(DependencyObject d, double v) => d.SetValue(PressScaleProperty, v);

    /// <summary>
    /// Setting the property to false does nothing here; handlers added on an earlier true stay in
    /// place.
    /// </summary>
    static void OnPressableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement el || e.NewValue is not true) return;

        // Transform every element from one origin so centre and corner controls
        // scale uniformly without moving.
        el.RenderTransformOrigin = new Point(0.5, 0.5);
        // Re-applies the resting look without animation when the enabled state flips, so disabled
        // elements drop to 0.45 opacity right away.
        el.IsEnabledChanged += (_, _) => ApplyPressVisual(el, false, false);

        if (el is System.Windows.Controls.Primitives.ButtonBase button)
        {
            // Binding tracks :active / release-anywhere cleanup natively.
            BindingOperations.SetBinding(
                button, IsPressedMirrorProperty,
                new System.Windows.Data.Binding("IsPressed") { Source = button });
        }
        else
        {
            // Elements that are not buttons press on mouse down and release on mouse up or when
            // the pointer leaves.
            el.PreviewMouseLeftButtonDown += (_, _) => ApplyPressVisual(el, true, true);
            el.PreviewMouseLeftButtonUp += (_, _) => ApplyPressVisual(el, false, true);
            el.MouseLeave += (_, _) => ApplyPressVisual(el, false, true);
        }
        // The unanimated first call installs the ScaleTransform and the resting opacity before any
        // interaction.
        ApplyPressVisual(el, false, false);
    }

    /// <summary>
    /// Exists only so the IsPressed binding has a target whose change callback can run
    /// ApplyPressVisual.
    /// </summary>
    static readonly DependencyProperty IsPressedMirrorProperty =
        DependencyProperty.RegisterAttached(
            "IsPressedMirror", typeof(bool), typeof(Motion),
            new PropertyMetadata(false, OnIsPressedMirrorChanged));

    static void OnIsPressedMirrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is UIElement el) ApplyPressVisual(el, (bool)e.NewValue, true);
    }

    static void ApplyPressVisual(UIElement el, bool pressed, bool animate)
    {
        // Pressed takes priority over disabled: a pressed element gets 0.82 opacity and PressScale
        // (default 0.97), or scale 1 when motion is reduced; a released one gets 1.0, or 0.45 if
        // disabled.
        var scale = pressed && !ReduceMotion ? GetPressScale(el) : 1.0;
        var opacity = pressed ? 0.82 : el.IsEnabled ? 1.0 : 0.45;

        // Any other transform, or a frozen ScaleTransform that cannot be animated, is replaced by
        // a fresh unscaled one.
        if (el.RenderTransform is not ScaleTransform transform || transform.IsFrozen)
        {
            transform = new ScaleTransform(1, 1);
            el.RenderTransform = transform;
        }

        // A zero duration makes Animate snap, which is how the unanimated calls above set their
        // values at once.
        var duration = animate ? Press : 0;
        Animate(transform, ScaleTransform.ScaleXProperty, scale, duration);
        Animate(transform, ScaleTransform.ScaleYProperty, scale, duration);
        Animate(el, UIElement.OpacityProperty, opacity, duration);
    }

    // Opaque press fill for button rows.
    public static readonly DependencyProperty PressableRowProperty =
        DependencyProperty.RegisterAttached(
            "PressableRow", typeof(bool), typeof(Motion),
            new PropertyMetadata(false, OnPressableRowChanged));

    public static bool GetPressableRow(DependencyObject d) => (bool)d.GetValue(PressableRowProperty);
    public static void SetPressableRow(DependencyObject d, bool v) => d.SetValue(PressableRowProperty, v);

    static readonly DependencyProperty RowPressedMirrorProperty =
        DependencyProperty.RegisterAttached(
            "RowPressedMirror", typeof(bool), typeof(Motion),
            new PropertyMetadata(false, OnRowPressedMirrorChanged));

    /// <summary>
    /// Only buttons qualify; the first FadeFill call installs the transparent private brush as
    /// Background immediately, before the IsPressed binding is added.
    /// </summary>
    static void OnPressableRowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not System.Windows.Controls.Primitives.ButtonBase button ||
            e.NewValue is not true) return;
        FadeFill(button, Control.BackgroundProperty, "RowPressFillColor", false, 0);
        BindingOperations.SetBinding(
            button, RowPressedMirrorProperty,
            new System.Windows.Data.Binding("IsPressed") { Source = button });
    }

    static void OnRowPressedMirrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Control control) return;
        // Pressing fades the fill in over Press seconds using the current RowPressFillColor;
        // releasing fades it back out.
        FadeFill(
            control, Control.BackgroundProperty, "RowPressFillColor",
            (bool)e.NewValue, Press);
    }

    /// <summary>
    /// Holds the per-element brush reused by every FadeFill call, so row-press and hover on the
    /// same element share one brush.
    /// </summary>
    static readonly DependencyProperty PrivateFillProperty =
        DependencyProperty.RegisterAttached(
            "PrivateFill", typeof(SolidColorBrush), typeof(Motion));

    static void FadeFill(
        FrameworkElement el, DependencyProperty backgroundDp, string colorKey,
        bool on, double seconds)
    {
        // A new brush starts transparent at opacity 0, so installing it changes nothing visible.
        if (el.GetValue(PrivateFillProperty) is not SolidColorBrush fill)
        {
            fill = new SolidColorBrush(Colors.Transparent) { Opacity = 0 };
            el.SetValue(PrivateFillProperty, fill);
        }
        // Reference comparison: if a style, template or RestingFill has replaced the background,
        // the brush is reset to opacity 0 and installed again.
        if (el.GetValue(backgroundDp) != fill)
        {
            fill.BeginAnimation(Brush.OpacityProperty, null);
            fill.Opacity = 0;
            el.SetValue(backgroundDp, fill);
        }
        // The color is looked up only when turning on, so a theme swap is picked up on the next
        // fade-in; if the key is not found, the previous color stays.
        if (on && el.TryFindResource(colorKey) is Color color)
        {
            // Clearing the opacity animation drops the brush back to its non-animated opacity
            // before the color changes.
            fill.BeginAnimation(Brush.OpacityProperty, null);
            fill.Color = color;
        }
        // Turning off fades only the opacity and keeps the last color on the brush.
        Animate(fill, Brush.OpacityProperty, on ? 1 : 0, seconds);
    }

    // Background-only hover fill.
    public static readonly DependencyProperty HoverHighlightProperty =
        DependencyProperty.RegisterAttached(
            "HoverHighlight", typeof(bool), typeof(Motion),
            new PropertyMetadata(false, OnHoverHighlightChanged));

    public static bool GetHoverHighlight(DependencyObject d) => (bool)d.GetValue(HoverHighlightProperty);
    public static void SetHoverHighlight(DependencyObject d, bool v) => d.SetValue(HoverHighlightProperty, v);

    public static readonly DependencyProperty HoverCornerRadiusProperty =
        DependencyProperty.RegisterAttached(
            "HoverCornerRadius", typeof(double), typeof(Motion),
            new PropertyMetadata(8.0, OnHoverCornerRadiusChanged));

    public static double GetHoverCornerRadius(DependencyObject d) => (double)d.GetValue(HoverCornerRadiusProperty);
    public static void SetHoverCornerRadius(DependencyObject d, double v) => d.SetValue(HoverCornerRadiusProperty, v);

    public static readonly DependencyProperty RestingFillProperty =
        DependencyProperty.RegisterAttached(
            "RestingFill", typeof(Brush), typeof(Motion),
            new PropertyMetadata(null, OnRestingFillChanged));

    public static Brush? GetRestingFill(DependencyObject d) => (Brush?)d.GetValue(RestingFillProperty);
    public static void SetRestingFill(DependencyObject d, Brush? v) => d.SetValue(RestingFillProperty, v);

    public static readonly DependencyProperty SelectedStrokeProperty =
        DependencyProperty.RegisterAttached(
            "SelectedStroke", typeof(Brush), typeof(Motion),
            new PropertyMetadata(Brushes.Transparent));

    public static Brush GetSelectedStroke(DependencyObject d) => (Brush)d.GetValue(SelectedStrokeProperty);
    public static void SetSelectedStroke(DependencyObject d, Brush? v) => d.SetValue(SelectedStrokeProperty, v);

    // Background property for the element's type, or null.
    static DependencyProperty? BackgroundPropertyOf(DependencyObject d) =>
        d is System.Windows.Controls.Border ? System.Windows.Controls.Border.BackgroundProperty
        : d is System.Windows.Controls.Panel ? System.Windows.Controls.Panel.BackgroundProperty
        : d is System.Windows.Controls.Control ? System.Windows.Controls.Control.BackgroundProperty
        : null;

    static void OnHoverHighlightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Elements without a known background property are skipped entirely, including their
        // corner radius.
        if (d is not FrameworkElement el || e.NewValue is not true) return;
        if (BackgroundPropertyOf(d) is not { } bg) return;

        if (el is System.Windows.Controls.Border border)
            border.CornerRadius = new CornerRadius(GetHoverCornerRadius(el));

        // Hover follows MouseEnter and MouseLeave only; the first unanimated call installs the
        // fill in its off state.
        el.MouseEnter += (_, _) => UpdateHover(el, bg, true, animate: true);
        el.MouseLeave += (_, _) => UpdateHover(el, bg, false, animate: true);
        UpdateHover(el, bg, false, animate: false);
    }

    static void OnHoverCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Radius changes reach only Borders that already have HoverHighlight on; a Border switched
        // on later reads the radius in OnHoverHighlightChanged.
        if (d is System.Windows.Controls.Border border && GetHoverHighlight(d))
            border.CornerRadius = new CornerRadius((double)e.NewValue);
    }

    static void OnRestingFillChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Refreshes immediately using the current mouse-over state, so switching RestingFill back
        // to null restores the right hover fill without a fade.
        if (d is FrameworkElement el && GetHoverHighlight(el) &&
            BackgroundPropertyOf(el) is { } bg)
            UpdateHover(el, bg, el.IsMouseOver, animate: false);
    }

    static void UpdateHover(FrameworkElement el, DependencyProperty bg, bool hovering, bool animate = true)
    {
        // A RestingFill overrides hovering and is set directly with no fade; once it is null
        // again, FadeFill sees the foreign background and reinstalls its own brush.
        if (GetRestingFill(el) is { } resting)
        {
            el.SetValue(bg, resting);
            return;
        }
        FadeFill(el, bg, "HoverFillColor", hovering, animate ? Hover : 0);
    }

    // StaggeredAppear="index": TranslateY down, opacity, delay index × 0.04, skips item 9+.
    public static readonly DependencyProperty StaggeredAppearProperty =
        DependencyProperty.RegisterAttached(
            "StaggeredAppear", typeof(int), typeof(Motion),
            new PropertyMetadata(-1, OnStaggeredAppearChanged));

    public static int GetStaggeredAppear(DependencyObject d) => (int)d.GetValue(StaggeredAppearProperty);
    public static void SetStaggeredAppear(DependencyObject d, int v) => d.SetValue(StaggeredAppearProperty, v);

    /// <summary>
    /// Marks an element whose entrance has started, so reloading it or setting the index again does
    /// not replay the animation.
    /// </summary>
    static readonly DependencyProperty StaggerShownProperty =
        DependencyProperty.RegisterAttached(
            "StaggerShown", typeof(bool), typeof(Motion), new PropertyMetadata(false));

    static void OnStaggeredAppearChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement el) return;
        var index = (int)e.NewValue;
        // The default of -1 means unset; indices of 8 and above, reduced motion or an earlier
        // entrance leave the element visible in place with no animation.
        if (index < 0 || index >= StaggerCap || ReduceMotion ||
            el.GetValue(StaggerShownProperty) is true) return;

        // The element is hidden and pushed down now, and the entrance starts only once it is
        // loaded.
        el.Opacity = 0;
        el.RenderTransform = new TranslateTransform(0, StaggerOffsetY);
        el.Loaded += OnStaggerLoaded;
    }

    static void OnStaggerLoaded(object sender, RoutedEventArgs e)
    {
        var el = (FrameworkElement)sender;
        // Unsubscribes straight away so later Loaded events, for example after the element is
        // re-added to the tree, do not call back in.
        el.Loaded -= OnStaggerLoaded;
        if (el.GetValue(StaggerShownProperty) is true) return;
        el.SetValue(StaggerShownProperty, true);

        // Index 5 waits 0.20 s, then fades in and slides up over 0.28 s.
        var delay = GetStaggeredAppear(el) * Stagger;
        Animate(el, UIElement.OpacityProperty, 1, StaggerRow, delaySeconds: delay);
        // The slide runs only if the TranslateTransform set earlier is still the element's
        // transform.
        if (el.RenderTransform is TranslateTransform t)
            Animate(t, TranslateTransform.YProperty, 0, StaggerRow, delaySeconds: delay);
    }
}
