/*
 * Maps a bool to WPF Visibility, using Collapsed rather than Hidden so the element takes no layout
 * space; the inverse method flips the mapping.
 */
using System.Windows;

namespace InteractiveGameClientWPF.Extension
{
    /// <summary>
    /// Extension methods for bool
    /// </summary>
    public static class BoolExtension
    {
        public static Visibility ToVisibilityUI(this bool show)
        {
            return show ? Visibility.Visible : Visibility.Collapsed;
        }
        public static Visibility ToInverseVisibilityUI(this bool show)
        {
            return show ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
