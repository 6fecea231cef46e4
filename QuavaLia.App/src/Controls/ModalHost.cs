using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;

namespace QuavaLia.App.Controls;

/// <summary>
/// Modal layer over its <see cref="ContentControl.Content"/>: <see cref="Open"/> puts a scrim over the content and
/// centres <see cref="ModalContent"/> on it (inside this host's visual tree, so the modal can find its host by
/// walking up); opening while open replaces the modal. <see cref="Close"/> detaches the modal (it gets Unloaded)
/// and raises <see cref="Closed"/> with it, as does a replace for the replaced one. Clicking the scrim or Esc
/// closes, unless the modal is marked <see cref="IsAlertProperty"/>. Closed, the layer is collapsed.
/// </summary>
public sealed class ModalHost : ContentControl
{
    public static readonly DependencyProperty ModalContentProperty = DependencyProperty.Register(
        nameof(ModalContent), typeof(object), typeof(ModalHost), new PropertyMetadata(null));

    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
        nameof(IsOpen), typeof(bool), typeof(ModalHost), new PropertyMetadata(false));

    /// <summary>Set on a modal before opening it: an alert is dismissed only by its own buttons.</summary>
    public static readonly DependencyProperty IsAlertProperty = DependencyProperty.RegisterAttached(
        "IsAlert", typeof(bool), typeof(ModalHost), new PropertyMetadata(false));

    public static bool GetIsAlert(DependencyObject d) => (bool)d.GetValue(IsAlertProperty);

    public static void SetIsAlert(DependencyObject d, bool value) => d.SetValue(IsAlertProperty, value);

    private static readonly ControlTemplate HostTemplate = BuildTemplate();

    public ModalHost()
    {
        Template = HostTemplate;
        Focusable = false;
    }

    public event Action<object>? Closed;

    public object? ModalContent
    {
        get => GetValue(ModalContentProperty);
        private set => SetValue(ModalContentProperty, value);
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        private set => SetValue(IsOpenProperty, value);
    }

    public void Open(object content)
    {
        var previous = ModalContent;
        if (ReferenceEquals(previous, content)) return;
        ModalContent = content;
        IsOpen = true;
        if (previous is not null) Closed?.Invoke(previous);
    }

    public void Close()
    {
        if (ModalContent is not { } content) return;
        ModalContent = null;
        IsOpen = false;
        Closed?.Invoke(content);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (GetTemplateChild("Scrim") is UIElement scrim)
            scrim.MouseLeftButtonUp += (_, e) =>
            {
                if (!IsAlert()) Close();
                e.Handled = true;
            };
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Key == Key.Escape && IsOpen && !IsAlert())
        {
            Close();
            e.Handled = true;
        }
    }

    private bool IsAlert() => ModalContent is DependencyObject d && GetIsAlert(d);

    private static ControlTemplate BuildTemplate()
    {
        var root = new FrameworkElementFactory(typeof(Grid));
        root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

        var layer = new FrameworkElementFactory(typeof(Grid), "ModalLayer");
        layer.SetBinding(VisibilityProperty, new Binding(nameof(IsOpen))
        {
            RelativeSource = RelativeSource.TemplatedParent,
            Converter = new BooleanToVisibilityConverter(),
        });

        var scrim = new FrameworkElementFactory(typeof(Border), "Scrim");
        var scrimBrush = new SolidColorBrush(Color.FromArgb(0x66, 0, 0, 0));
        scrimBrush.Freeze();
        scrim.SetValue(Border.BackgroundProperty, scrimBrush);
        layer.AppendChild(scrim);

        var panel = new FrameworkElementFactory(typeof(Border), "ContentPanel");
        panel.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        panel.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        panel.SetValue(MarginProperty, new Thickness(24));
        panel.SetValue(Border.CornerRadiusProperty, new CornerRadius(12));
        panel.SetValue(WindowChrome.IsHitTestVisibleInChromeProperty, true);
        panel.SetResourceReference(Border.BackgroundProperty, "PaperBrush");
        var modal = new FrameworkElementFactory(typeof(ContentPresenter));
        modal.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(ModalContent))
        {
            RelativeSource = RelativeSource.TemplatedParent,
        });
        panel.AppendChild(modal);
        layer.AppendChild(panel);

        root.AppendChild(layer);
        return new ControlTemplate(typeof(ModalHost)) { VisualTree = root };
    }
}
