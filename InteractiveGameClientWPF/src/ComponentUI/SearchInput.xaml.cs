/*
 * Exposes the dependency properties of a search box: text, placeholder, length limit, border
 * brushes for normal, mouse-over and selected states, border thickness and padding. It has no
 * logic beyond InitializeComponent; each property is a plain GetValue/SetValue wrapper settable
 * from XAML, styles or bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace InteractiveGameClientWPF.ComponentUI;

public partial class SearchInput : UserControl
{
    public SearchInput() => InitializeComponent();

    /// <summary>
    /// Defaults to an empty string rather than null, so the getter's cast returns "" until a value
    /// is set.
    /// </summary>
    public static readonly DependencyProperty SearchTextProperty =
        DependencyProperty.Register(nameof(SearchText), typeof(string), typeof(SearchInput), new PropertyMetadata(""));

    public string SearchText
    {
        get => (string)GetValue(SearchTextProperty);
        set => SetValue(SearchTextProperty, value);
    }

    public static readonly DependencyProperty SearchTextPlaceholderProperty =
        DependencyProperty.Register(nameof(SearchTextPlaceholder), typeof(string), typeof(SearchInput), new PropertyMetadata(""));

    public string SearchTextPlaceholder
    {
        get => (string)GetValue(SearchTextPlaceholderProperty);
        set => SetValue(SearchTextPlaceholderProperty, value);
    }

    /// <summary>
    /// Defaults to 20; the getter's int cast depends on the registered type staying int.
    /// </summary>
    public static readonly DependencyProperty SearchTextMaxLengthProperty =
        DependencyProperty.Register(nameof(SearchTextMaxLength), typeof(int), typeof(SearchInput), new PropertyMetadata(20));

    public int SearchTextMaxLength
    {
        get => (int)GetValue(SearchTextMaxLengthProperty);
        set => SetValue(SearchTextMaxLengthProperty, value);
    }

    /// <summary>
    /// Registered without metadata, so this and the other brush properties are null until set.
    /// </summary>
    public static readonly DependencyProperty ContainerBackgroundBrushProperty =
        DependencyProperty.Register(nameof(ContainerBackgroundBrush), typeof(SolidColorBrush), typeof(SearchInput));

    public SolidColorBrush ContainerBackgroundBrush
    {
        get => (SolidColorBrush)GetValue(ContainerBackgroundBrushProperty);
        set => SetValue(ContainerBackgroundBrushProperty, value);
    }

    public static readonly DependencyProperty TextBorderBrushProperty =
        DependencyProperty.Register(nameof(TextBorderBrush), typeof(SolidColorBrush), typeof(SearchInput));

    public SolidColorBrush TextBorderBrush
    {
        get => (SolidColorBrush)GetValue(TextBorderBrushProperty);
        set => SetValue(TextBorderBrushProperty, value);
    }

    /// <summary>
    /// The field name differs from the registered name TextBorderBrush_MouseOver, which is the name
    /// XAML and bindings use.
    /// </summary>
    public static readonly DependencyProperty TextBorderBrushProperty_MouseOver =
        DependencyProperty.Register(nameof(TextBorderBrush_MouseOver), typeof(SolidColorBrush), typeof(SearchInput));

    public SolidColorBrush TextBorderBrush_MouseOver
    {
        get => (SolidColorBrush)GetValue(TextBorderBrushProperty_MouseOver);
        set => SetValue(TextBorderBrushProperty_MouseOver, value);
    }

    public static readonly DependencyProperty TextBorderBrushProperty_IsSelected =
        DependencyProperty.Register(nameof(TextBorderBrush_IsSelected), typeof(SolidColorBrush), typeof(SearchInput));

    public SolidColorBrush TextBorderBrush_IsSelected
    {
        get => (SolidColorBrush)GetValue(TextBorderBrushProperty_IsSelected);
        set => SetValue(TextBorderBrushProperty_IsSelected, value);
    }

    /// <summary>
    /// An int with default 1 rather than a Thickness, so it holds one uniform width.
    /// </summary>
    public static readonly DependencyProperty TextBorderThicknessProperty =
        DependencyProperty.Register(nameof(TextBorderThickness), typeof(int), typeof(SearchInput), new PropertyMetadata(1));

    public int TextBorderThickness
    {
        get => (int)GetValue(TextBorderThicknessProperty);
        set => SetValue(TextBorderThicknessProperty, value);
    }

    /// <summary>
    /// No metadata on a value type, so the default is a Thickness of 0 on every side.
    /// </summary>
    public static readonly DependencyProperty TextPaddingProperty =
        DependencyProperty.Register(nameof(TextPadding), typeof(Thickness), typeof(SearchInput));

    public Thickness TextPadding
    {
        get => (Thickness)GetValue(TextPaddingProperty);
        set => SetValue(TextPaddingProperty, value);
    }
}
