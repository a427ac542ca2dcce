/*
 * Holds one bindable flag that tells the view to dim its background, with two methods that turn it
 * on or off and log each change.
 */
using System.Windows;
using HelperIO;

namespace InteractiveGameClientWPF.Feature
{
    public class DimBackgroundVM : DependencyObject
    {
        /// <summary>
        /// Registered under a string literal that must stay equal to the property name below. The
        /// default is false, so the background starts undimmed.
        /// </summary>
        public static readonly DependencyProperty ShowDimBackgroundProperty =
            DependencyProperty.Register("ShowDimBackground", typeof(bool), typeof(DimBackgroundVM),
                new PropertyMetadata(false));

        public DimBackgroundVM()
        {
            HelperLog.LogConsole(nameof(DimBackgroundVM));
        }

        /// <summary>
        /// Like any DependencyObject property, this must be set on the thread that owns this
        /// object.
        /// </summary>
        public void ActivateDimBackground()
        {
            ShowDimBackground = true;
            HelperLog.LogConsole($"{nameof(DimBackgroundVM)}->{nameof(ActivateDimBackground)}");
        }

        public void DeactivateDimBackground()
        {
            ShowDimBackground = false;
            HelperLog.LogConsole($"{nameof(DimBackgroundVM)}->{nameof(DeactivateDimBackground)}");
        }

        public bool ShowDimBackground
        {
            get => (bool) GetValue(ShowDimBackgroundProperty);
            set => SetValue(ShowDimBackgroundProperty, value);
        }
    }
}
