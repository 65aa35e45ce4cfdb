/*
 * A button that carries a path string as a dependency property, so XAML can bind it and click
 * handlers can read it; a button whose path is never set reports "/".
 */
using System.Windows;
using System.Windows.Controls;

namespace AppCenter.PageCloudStorage
{
    /// <summary>
    /// 路径导航按钮，Path 可绑定到 NavigationName.Path。
    /// </summary>
    public class NavigationButton : Button
    {
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(NavigationButton), new PropertyMetadata("/"));

        public string Path
        {
            get
            {
                return (string)GetValue(PathProperty);
            }
            set
            {
                SetValue(PathProperty, value);
            }
        }
    }
}
