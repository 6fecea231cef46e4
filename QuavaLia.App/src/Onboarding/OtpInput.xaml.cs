/*
 * Keeps the borderless TextBox, the Code dependency property and six display cells in step. User
 * edits flow from the TextBox, are cut down to digits, then go into Code and the cells. Outside
 * writes to Code flow into the TextBox and then the cells. The _syncing flag marks this control's
 * own writes to the TextBox, so its TextChanged handler does not loop back. Border colours mark
 * filled cells, empty cells and, while focused, the cell at the caret.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace QuavaLia.App.Onboarding;

/// <summary>
/// One-time-code input, fully themed. A borderless TextBox layered over six
/// bordered boxes, a single digit per cell, the cell at the caret highlighted while
/// focused. Typing, pasting and backspace go through the real TextBox (sanitised down
/// to digits); the cells are just display.
/// </summary>
public partial class OtpInput : UserControl
{
    /// <summary>
    /// Binds two-way by default, so a binding on Code receives typed digits without setting
    /// Mode=TwoWay.
    /// </summary>
    public static readonly DependencyProperty CodeProperty = DependencyProperty.Register(
        nameof(Code), typeof(string), typeof(OtpInput),
        new FrameworkPropertyMetadata(
            string.Empty,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, _) => ((OtpInput)d).SyncFromCode()));

    private const int Length = 6;

    private readonly Border[] _cells = new Border[Length];
    private readonly TextBlock[] _digits = new TextBlock[Length];
    /// <summary>
    /// True only while this control writes Input.Text itself, so the TextChanged that follows is
    /// ignored.
    /// </summary>
    private bool _syncing;

    public OtpInput()
    {
        InitializeComponent();
        for (var i = 0; i < Length; i++)
        {
            var digit = new TextBlock
            {
                FontFamily = (FontFamily)FindResource("FontMono"),
                FontSize = 22,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            digit.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");

            var cell = new Border
            {
                Height = 52,
                Margin = new Thickness(5, 0, 5, 0),
                CornerRadius = new CornerRadius(12),
                BorderThickness = new Thickness(1.5),
                Child = digit,
            };
            cell.SetResourceReference(BackgroundProperty, "PaperBrush");
            _cells[i] = cell;
            _digits[i] = digit;
            Cells.Children.Add(cell);
        }

        Input.TextChanged += (_, _) => OnInputChanged();
        Input.GotKeyboardFocus += (_, _) => UpdateBorders();
        Input.LostKeyboardFocus += (_, _) => UpdateBorders();
        // Keep the caret pinned to the end — there's no other place to be in the field.
        Input.SelectionChanged += (_, _) =>
        {
            if (Input.SelectionStart != Input.Text.Length || Input.SelectionLength != 0)
            {
                Input.Select(Input.Text.Length, 0);
            }
        };
        // A click anywhere on the control, a cell included, focuses the TextBox; marking the click
        // handled keeps it from reaching the TextBox and moving the caret or starting a selection.
        PreviewMouseLeftButtonDown += (_, e) =>
        {
            FocusInput();
            e.Handled = true;
        };
        UpdateBorders();
    }

    public string Code
    {
        get => (string)GetValue(CodeProperty);
        set => SetValue(CodeProperty, value);
    }

    public void FocusInput()
    {
        Input.Focus();
        Keyboard.Focus(Input);
    }

    private void OnInputChanged()
    {
        if (_syncing)
        {
            return;
        }
        // OTP is digits only — also drops anything else that slipped in via paste.
        var digits = new string(Input.Text.Where(char.IsAsciiDigit).Take(Length).ToArray());
        // Example: pasting "12-34 56 78" keeps the first six digits, "123456", which differs from
        // the text, so the box is rewritten and the caret is put at the end.
        if (digits != Input.Text)
        {
            _syncing = true;
            Input.Text = digits;
            Input.Select(digits.Length, 0);
            _syncing = false;
        }
        // SetCurrentValue updates Code without replacing a binding on it.
        SetCurrentValue(CodeProperty, digits);
        Render();
    }

    private void SyncFromCode()
    {
        // Stops the echo when OnInputChanged has just pushed this same value into Code.
        if (Input.Text == Code)
        {
            return;
        }
        _syncing = true;
        Input.Text = Code;
        Input.Select(Code.Length, 0);
        _syncing = false;
        Render();
    }

    private void Render()
    {
        var text = Input.Text;
        for (var i = 0; i < Length; i++)
        {
            _digits[i].Text = i < text.Length ? text[i].ToString() : string.Empty;
        }
        UpdateBorders();
    }

    private void UpdateBorders()
    {
        var caret = Input.Text.Length;
        // The highlighted cell is the next empty one, clamped to the last: with 3 digits cell 3 is
        // highlighted, with 6 digits cell 5.
        var focusIndex = Math.Min(caret, Length - 1);
        var focused = Input.IsKeyboardFocused;
        for (var i = 0; i < Length; i++)
        {
            // Outside the highlighted cell, cells before the caret, which hold digits, get one
            // gray and the cells after it another.
            var resource = focused && i == focusIndex
                ? "CinnabarBrush"
                : i < caret ? "LocalGray50Brush" : "LocalGray30Brush";
            _cells[i].SetResourceReference(BorderBrushProperty, resource);
        }
    }
}
