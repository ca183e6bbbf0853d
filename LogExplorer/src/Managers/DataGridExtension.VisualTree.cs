using System.Windows;
using System.Windows.Media;

namespace LogExplorer.Managers;

public static partial class DataGridExtension
{
    /// <summary>
    /// First descendant of type T in the visual tree, depth first; null when there is none (for
    /// example before the element has been laid out).
    /// </summary>
    private static T? GetVisualChild<T>(DependencyObject parent) where T : Visual
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T found)
            {
                return found;
            }

            var descendant = GetVisualChild<T>(child);
            if (descendant != null)
            {
                return descendant;
            }
        }

        return null;
    }
}
