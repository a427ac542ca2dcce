/*
 * Keeps the item bound to SelectedItem centred in a ScrollViewer whose Content is an ItemsControl.
 * Each SelectedItem change calls ScrollToItem. It waits for item containers to be generated, finds
 * the item's container and hands it to CenterItemInScrollViewer. While that container is not
 * realized, it scrolls toward the last item and retries on the dispatcher after 10 ms. A selection
 * arriving before the viewer is available is parked in pendingSelectedObject and replayed from the
 * Loaded handler, and counterToStop caps the whole retry loop.
 */
using HelperIO;
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Collections;

namespace InteractiveGameClientWPF.ComponentUI.Behaviours;

public class ScrollToSelectedBehavior : Behavior<ScrollViewer>
{
    public static readonly DependencyProperty SelectedItemProperty =
        DependencyProperty.Register("SelectedItem", typeof(object), typeof(ScrollToSelectedBehavior),
            new PropertyMetadata(null, OnSelectedItemChanged));

    /// <summary>
    /// Selection received before the viewer was usable; OnScrollViewerLoaded replays and clears it,
    /// OnDetaching drops it.
    /// </summary>
    private object pendingSelectedObject;
    /// <summary>
    /// Counts ScrollToItem calls since the last success, retries included; past 10000 the loop
    /// gives up and resets to 0.
    /// </summary>
    private int counterToStop = 0;
    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ScrollToSelectedBehavior behavior)
        {
            behavior.ScrollToItem(e.NewValue);
        }
    }

    private void ScrollToItem(object item)
    {
        counterToStop++;
        if (counterToStop > 10000)
        {
            HelperLog.LogWithConsole("ScrollToSelectedBehavior->ScrollToItem unexpected attempts amount, stop scrolling to item");
            counterToStop = 0;
            return;
        }

        // A null item overwrites any parked one, so clearing the selection also cancels a pending
        // scroll.
        if (AssociatedObject == null || item == null)
        {
            pendingSelectedObject = item;
            return;
        }
        object mainContainer = AssociatedObject.Content;
        // Only a direct ItemsControl Content is handled; other content makes the call a no-op.
        if (mainContainer is not ItemsControl itemsControl)
        {
            return;
        }
        if (itemsControl.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
        {
            // One-shot handler that unsubscribes itself before retrying, so later generator status
            // changes do not replay this item.
            EventHandler statusChangedHandler = null;
            statusChangedHandler = (s, args) =>
            {
                itemsControl.ItemContainerGenerator.StatusChanged -= statusChangedHandler;
                ScrollToItem(item);
            };
            itemsControl.ItemContainerGenerator.StatusChanged += statusChangedHandler;
            return;
        }

        // ContainerFromItem returns null while the item has no realized container, for example
        // when it lies outside a virtualizing panel's viewport.
        FrameworkElement container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
        if (container != null)
        {
            CenterItemInScrollViewer(container);
            counterToStop = 0;
            return;
        }

        // Centring the last item's container moves the viewport toward the end of the list so more
        // containers get generated before the retry; this only happens when ItemsSource is an
        // IList.
        if (itemsControl.ItemsSource is IList items && items.Count > 0)
        {
            object lastItem = items[items.Count - 1];
            if (lastItem != null)
            {
                FrameworkElement lastContainer = itemsControl.ItemContainerGenerator.ContainerFromItem(lastItem) as FrameworkElement;
                if (lastContainer != null)
                {
                    CenterItemInScrollViewer(lastContainer);
                }
            }
        }

        // Retry after a 10 ms delay at ContextIdle so layout and container generation can run
        // first.
        Dispatcher.BeginInvoke(new Func<Task>(async () =>
        {
            await Task.Delay(10).ConfigureAwait(true);
            ScrollToItem(item);
        }), DispatcherPriority.ContextIdle);
    }

    private void CenterItemInScrollViewer(FrameworkElement container)
    {
        try
        {
            // A zero viewport means layout has not run; UpdateLayout forces it once, and if height
            // is still 0 the call is re-queued at Loaded priority.
            if (AssociatedObject.ViewportHeight <= 0 || AssociatedObject.ViewportWidth <= 0)
            {
                AssociatedObject.UpdateLayout();
            }

            if (AssociatedObject.ViewportHeight <= 0)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    CenterItemInScrollViewer(container);
                }), DispatcherPriority.Loaded);
                return;
            }

            Point itemLocation;
            try
            {
                // TransformToAncestor throws InvalidOperationException when the container is not a
                // visual descendant of the viewer; BringIntoView then scrolls without centring.
                itemLocation = container.TransformToAncestor(AssociatedObject)
                    .Transform(new Point(0, 0));
            }
            catch (InvalidOperationException)
            {
                container.BringIntoView();
                return;
            }

            // Position at which the item would sit centred. Example: viewport 400 high, item 40
            // high gives 180, so an item at Y = 300 yields a delta of 120.
            double scrollViewerVerticalCenter = (AssociatedObject.ViewportHeight - container.ActualHeight) / 2;
            double scrollViewerHorizontalCenter = (AssociatedObject.ViewportWidth - container.ActualWidth) / 2;

            double verticalOffsetDelta = itemLocation.Y - scrollViewerVerticalCenter;
            double horizontalOffsetDelta = itemLocation.X - scrollViewerHorizontalCenter;

            // With CanContentScroll, offsets count items rather than pixels, so pixel deltas
            // cannot be added to VerticalOffset. The item is brought into view and re-measured,
            // and the viewer is stepped by whole lines.
            if (AssociatedObject.CanContentScroll)
            {
                container.BringIntoView();

                AssociatedObject.UpdateLayout();
                itemLocation = container.TransformToAncestor(AssociatedObject)
                    .Transform(new Point(0, 0));

                verticalOffsetDelta = itemLocation.Y - (AssociatedObject.ViewportHeight - container.ActualHeight) / 2;
                horizontalOffsetDelta = itemLocation.X - (AssociatedObject.ViewportWidth - container.ActualWidth) / 2;

                if (Math.Abs(verticalOffsetDelta) >= 1)
                {
                    // Lines to step = ceil(|delta| / item height), with height floored at 1; a
                    // delta of 120 with 40-high items gives 3 LineDown calls.
                    int numberOfLines = (int)Math.Ceiling(Math.Abs(verticalOffsetDelta) / Math.Max(1, container.ActualHeight));
                    for (int i = 0; i < numberOfLines; i++)
                    {
                        if (verticalOffsetDelta > 0)
                            AssociatedObject.LineDown();
                        else
                            AssociatedObject.LineUp();
                    }
                }

                if (Math.Abs(horizontalOffsetDelta) >= 1)
                {
                    int numberOfColumns = (int)Math.Ceiling(Math.Abs(horizontalOffsetDelta) / Math.Max(1, container.ActualWidth));
                    for (int i = 0; i < numberOfColumns; i++)
                    {
                        if (horizontalOffsetDelta > 0)
                            AssociatedObject.LineRight();
                        else
                            AssociatedObject.LineLeft();
                    }
                }
            }
            else
            {
                // Pixel scrolling: current offset plus delta, clamped to 0..ScrollableHeight (or
                // width); 500 + 120 = 620 stays only if ScrollableHeight is at least 620, and no
                // scrollable extent forces 0.
                double newVerticalOffset = AssociatedObject.VerticalOffset + verticalOffsetDelta;
                double newHorizontalOffset = AssociatedObject.HorizontalOffset + horizontalOffsetDelta;

                if (AssociatedObject.ScrollableHeight > 0)
                {
                    newVerticalOffset = Math.Max(0, Math.Min(newVerticalOffset, AssociatedObject.ScrollableHeight));
                }
                else
                {
                    newVerticalOffset = 0;
                }

                if (AssociatedObject.ScrollableWidth > 0)
                {
                    newHorizontalOffset = Math.Max(0, Math.Min(newHorizontalOffset, AssociatedObject.ScrollableWidth));
                }
                else
                {
                    newHorizontalOffset = 0;
                }

                AssociatedObject.ScrollToVerticalOffset(newVerticalOffset);
                AssociatedObject.ScrollToHorizontalOffset(newHorizontalOffset);
            }
        }
        catch (Exception ex)
        {
            HelperLog.LogConsole($"ScrollToSelectedBehavior->CenterItemInScrollViewer error: {ex}");
        }
    }

    /// <summary>
    /// Depth-first search returning the first visual descendant of type T, or null if none; the
    /// parent itself is not tested.
    /// </summary>
    private static T FindVisualChild<T>(DependencyObject parent)
        where T : DependencyObject
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);

            if (child is T typedChild)
            {
                return typedChild;
            }

            T result = FindVisualChild<T>(child);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        if (AssociatedObject != null)
        {
            AssociatedObject.Loaded += OnScrollViewerLoaded;

            // Loaded does not fire again for an already-loaded viewer, so the handler is called
            // directly to flush a parked selection.
            if (AssociatedObject.IsLoaded)
            {
                OnScrollViewerLoaded(AssociatedObject, new RoutedEventArgs());
            }
        }
        else
        {
            HelperLog.LogWithConsole("ScrollToSelectedBehavior->OnAttached unexpected error: AssociatedObject null");
        }
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        if (AssociatedObject != null)
        {
            AssociatedObject.Loaded -= OnScrollViewerLoaded;
        }
        else
        {
            HelperLog.LogWithConsole("ScrollToSelectedBehavior->OnDetaching unexpected error: AssociatedObject null");
        }

        pendingSelectedObject = null;
    }

    private void OnScrollViewerLoaded(object sender, RoutedEventArgs e)
    {
        if (pendingSelectedObject != null)
        {
            ScrollToItem(pendingSelectedObject);
            pendingSelectedObject = null;
        }
    }
}
