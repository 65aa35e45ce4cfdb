/*
 * Pairs a name with a path as a bindable object. Each setter stores its value and raises
 * PropertyChanged with the property name on every assignment, including repeated equal values.
 * Nothing ties the two together, so each must be set on its own.
 */
using System.ComponentModel;
namespace AppCenter.PageCloudStorage
{
    public class NavigationName : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private string name;
        private string path;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
                OnPropertyChanged("Path");
            }
        }
    }
}
