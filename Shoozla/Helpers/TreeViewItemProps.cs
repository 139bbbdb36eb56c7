/*
 * Attached properties of the folder tree's items. IsChecked is the state of the item's check box,
 * which FolderExplorerView binds two-way, so the view model checks and unchecks folders by setting
 * it; IsRootLevel marks the item of the folder the tree starts from.
 */
using System.Windows;

namespace Shoozla.Helpers
{
    public static class TreeViewItemProps
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.RegisterAttached(
            "IsChecked",
            typeof(bool),
            typeof(TreeViewItemProps),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsRootLevelProperty = DependencyProperty.RegisterAttached(
            "IsRootLevel",
            typeof(bool),
            typeof(TreeViewItemProps),
            new PropertyMetadata(false));

        public static bool GetIsChecked(DependencyObject element)
        {
            return (bool)element.GetValue(IsCheckedProperty);
        }

        public static void SetIsChecked(DependencyObject element, bool value)
        {
            element.SetValue(IsCheckedProperty, value);
        }

        public static bool GetIsRootLevel(DependencyObject element)
        {
            return (bool)element.GetValue(IsRootLevelProperty);
        }

        public static void SetIsRootLevel(DependencyObject element, bool value)
        {
            element.SetValue(IsRootLevelProperty, value);
        }
    }
}
