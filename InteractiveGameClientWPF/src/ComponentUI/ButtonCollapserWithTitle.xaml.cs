/*
 * Toggle control that collapses or expands TargetContainer by animating the ScaleY of its
 * LayoutTransform. It also swaps its icon between ButtonContentOnCollapse and
 * ButtonContentOnExpand. IsCollapsedState holds the state: EndInit and OnPropertyChanged apply it
 * at once, while OnClick flips it and plays the matching storyboard. When a collapse animation
 * completes, the target is set Collapsed and ShowedPlaceholderAfterCollapse is shown.
 */
using HelperIO;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace InteractiveGameClientWPF.ComponentUI;

public partial class ButtonCollapserWithTitle : UserControl
{
    /// <summary>
    /// Built once in the constructor and reused on every click; the element to animate is supplied
    /// to Begin each time.
    /// </summary>
    private readonly Storyboard storyBoardCollapse;
    private readonly Storyboard storyBoardExpand;

    public ButtonCollapserWithTitle()
    {
        try
        {
            InitializeComponent();

            // Collapse runs ScaleY from 1 to 0, and the target is hidden only after it completes,
            // so the shrink is visible before layout drops the element.
            storyBoardCollapse = GenerateStoryBoard(GenerateDoubleAnimation(1, 0));
            storyBoardCollapse.Completed += (o, e) =>
            {
                if (TargetContainer != null)
                {
                    TargetContainer.Visibility = Visibility.Collapsed;
                }
                if (ShowedPlaceholderAfterCollapse != null)
                {
                    ShowedPlaceholderAfterCollapse.Visibility = Visibility.Visible;
                }
            };

            storyBoardExpand = GenerateStoryBoard(GenerateDoubleAnimation(0, 1));
        }
        catch (Exception ex)
        {
            // A failure anywhere above is logged and leaves any storyboard not yet built as null.
            HelperLog.LogWithConsole($"ButtonCollapserWithTitle init error: {ex}");
        }
    }

    /// <summary>
    /// Runs after XAML has set the properties, so the initial state is applied without animation
    /// and the title copied once.
    /// </summary>
    public override void EndInit()
    {
        base.EndInit();

        bool isCollapsed = IsCollapsedState;

        InitContainerVisibility(isCollapsed);
        InitButtonContentBlock(isCollapsed);

        titleTextBlock.Text = TitleText;
    }

    private void InitContainerVisibility(bool baseIsCollapsedState)
    {
        if (TargetContainer != null)
        {
            TargetContainer.Visibility = baseIsCollapsedState ? Visibility.Collapsed : Visibility.Visible;
        }
        if (ShowedPlaceholderAfterCollapse != null)
        {
            ShowedPlaceholderAfterCollapse.Visibility = baseIsCollapsedState ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void InitButtonContentBlock(bool isCollapsed)
    {
        buttonContentBlock.Source = isCollapsed ? ButtonContentOnCollapse : ButtonContentOnExpand;
    }

    private Storyboard GenerateStoryBoard(DoubleAnimation anim)
    {
        Storyboard storyboard = new Storyboard();
        storyboard.Children.Add(anim);
        // Animates LayoutTransform.ScaleY on the element passed to Begin, which needs a
        // ScaleTransform there; OnClick installs one when missing.
        Storyboard.SetTargetProperty(anim, new PropertyPath("LayoutTransform.ScaleY", TargetContainer));
        return storyboard;
    }

    private DoubleAnimation GenerateDoubleAnimation(double from, double to)
    {
        // A 1 second duration at SpeedRatio 6 plays in about 1/6 s, roughly 167 ms.
        return new DoubleAnimation()
        {
            From = from,
            To = to,
            Duration = new Duration(TimeSpan.FromSeconds(1)),
            SpeedRatio = 6
        };
    }

    public static readonly DependencyProperty TargetContainerProperty =
        DependencyProperty.Register(nameof(TargetContainer), typeof(FrameworkElement), typeof(ButtonCollapserWithTitle), new FrameworkPropertyMetadata(null, OnPropertyChanged));

    public FrameworkElement TargetContainer
    {
        get { return GetValue(TargetContainerProperty) as FrameworkElement; }
        set { SetValue(TargetContainerProperty, value); }
    }

    public static readonly DependencyProperty IsCollapsedStateProperty =
        DependencyProperty.Register(nameof(IsCollapsedState), typeof(bool), typeof(ButtonCollapserWithTitle), new FrameworkPropertyMetadata(false, OnPropertyChanged));

    public bool IsCollapsedState
    {
        // The boxed value is read as bool?, so anything other than true counts as expanded.
        get => ((bool?)GetValue(IsCollapsedStateProperty)) == true;
        set => SetValue(IsCollapsedStateProperty, value);
    }

    public static readonly DependencyProperty ButtonContentOnExpandProperty =
        DependencyProperty.Register(nameof(ButtonContentOnExpand), typeof(ImageSource), typeof(ButtonCollapserWithTitle), new FrameworkPropertyMetadata(null));

    public ImageSource ButtonContentOnExpand
    {
        get => GetValue(ButtonContentOnExpandProperty) as ImageSource;
        set => SetValue(ButtonContentOnExpandProperty, value);
    }

    public static readonly DependencyProperty ButtonContentOnCollapseProperty =
        DependencyProperty.Register(nameof(ButtonContentOnCollapse), typeof(ImageSource), typeof(ButtonCollapserWithTitle), new FrameworkPropertyMetadata(null));

    public ImageSource ButtonContentOnCollapse
    {
        get => GetValue(ButtonContentOnCollapseProperty) as ImageSource;
        set => SetValue(ButtonContentOnCollapseProperty, value);
    }

    /// <summary>
    /// Only the target, collapsed-state and title properties are handled; the icon properties have no
    /// callback, so changing them alone does not update the image.
    /// </summary>
    private static void OnPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        if (dependencyObject is not ButtonCollapserWithTitle root) { return; }

        if (args.Property == TargetContainerProperty || args.Property == IsCollapsedStateProperty)
        {
            bool isCollapsed = root.IsCollapsedState;

            root.InitContainerVisibility(isCollapsed);
            root.InitButtonContentBlock(isCollapsed);
        }
        else if (args.Property == TitleContentProperty)
        {
            root.titleTextBlock.Text = root.TitleText;
        }
    }

    private void OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Assigning IsCollapsedState passes through OnPropertyChanged, which re-applies
            // container visibility and the icon for the new state right away.
            bool isCollapsed = !IsCollapsedState;
            IsCollapsedState = isCollapsed;

            if (TargetContainer != null && TargetContainer.LayoutTransform is not ScaleTransform)
            {
                // Base ScaleY is set to the end value of the new state, while the animation's From
                // still supplies its starting value.
                TargetContainer.LayoutTransform = new ScaleTransform()
                {
                    ScaleX = 1,
                    ScaleY = isCollapsed ? 0 : 1
                };
            }

            Storyboard targetStoryboard = isCollapsed ? storyBoardCollapse : storyBoardExpand;

            // prevent image flickering
            if (!isCollapsed)
            {
                // real InitContainerVisibility event will be called inside storyboard
                // the doubled execution will lead to the image flickering
                // so double initialisation performed only for non-collapsed state
                InitContainerVisibility(isCollapsed);
            }

            targetStoryboard.Begin(TargetContainer);
        }
        catch (Exception ex)
        {
            HelperLog.LogWithConsole($"ButtonCollapserWithTitle onClick error: {ex}");
        }
    }

    /// <summary>
    /// Registered under the name TitleText; OnPropertyChanged matches it as TitleContentProperty to
    /// refresh titleTextBlock.
    /// </summary>
    public static readonly DependencyProperty TitleContentProperty =
        DependencyProperty.Register(nameof(TitleText), typeof(string), typeof(ButtonCollapserWithTitle), new FrameworkPropertyMetadata(null, OnPropertyChanged));

    public string TitleText
    {
        get => GetValue(TitleContentProperty) as string;
        set => SetValue(TitleContentProperty, value);
    }

    /// <summary>
    /// No change callback, so the placeholder only updates on the next state change or when a
    /// collapse completes.
    /// </summary>
    public static readonly DependencyProperty ShowedPlaceholderAfterCollapseProperty =
        DependencyProperty.Register(nameof(ShowedPlaceholderAfterCollapse), typeof(FrameworkElement), typeof(ButtonCollapserWithTitle), new FrameworkPropertyMetadata(null));

    public FrameworkElement ShowedPlaceholderAfterCollapse
    {
        get => GetValue(ShowedPlaceholderAfterCollapseProperty) as FrameworkElement;
        set => SetValue(ShowedPlaceholderAfterCollapseProperty, value);
    }
}
