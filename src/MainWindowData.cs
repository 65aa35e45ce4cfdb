/*
 * Holds the main window's bound state. Every setter raises PropertyChanged with the property's
 * name, even when the value is unchanged, so bindings refresh on each assignment. PageIndex
 * selects one of three pages, the two bool flags control the maximize and restore buttons, and
 * MyAppVisibility carries a visibility name as a plain string.
 */
using System.ComponentModel;

namespace AppCenter
{
    /// <summary>
    /// MainWindow 绑定的数据：当前页、最大化/还原按钮的显隐、「我的应用」页签的显隐。
    /// </summary>
    public class MainWindowData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The members take the values 0, 1 and 2 in declaration order.
        /// </summary>
        public enum PAGEINDEX
        {
            STORAGE,
            STORE,
            MYAPP
        }

        private PAGEINDEX pageIndex;
        private bool maxSize;
        private bool normalSize;
        /// <summary>
        /// This is kept as a string rather than a Visibility, so the text read from the ini file is
        /// passed through unchanged.
        /// </summary>
        private string myAppVisibility;

        public PAGEINDEX PageIndex
        {
            get
            {
                return pageIndex;
            }
            set
            {
                pageIndex = value;
                // The name passed here must match the property name exactly, or bindings will not
                // refresh.
                OnPropertyChanged("PageIndex");
            }
        }
        /// <summary>为 true 时显示「最大化」按钮。</summary>
        public bool MaxSize
        {
            get
            {
                return maxSize;
            }
            set
            {
                maxSize = value;
                OnPropertyChanged("MaxSize");
            }
        }
        /// <summary>为 true 时显示「还原」按钮。</summary>
        public bool NormalSize
        {
            get
            {
                return normalSize;
            }
            set
            {
                normalSize = value;
                OnPropertyChanged("NormalSize");
            }
        }
        /// <summary>Visibility 的名字（Visible / Hidden / Collapsed），来自 TabConfig.ini。</summary>
        public string MyAppVisibility
        {
            get
            {
                return myAppVisibility;
            }
            set
            {
                myAppVisibility = value;
                OnPropertyChanged("MyAppVisibility");
            }
        }
    }
}
