/*
 * Keeps three task counters, for down, upload and finished tasks, each paired with a Visibility
 * that a bound view can use. Setting a counter raises its own change notification and then sets
 * the matching Show property, which raises a second one. All counters start at zero with their
 * Show values Hidden, which matches what the setters would produce for zero.
 */
using System.ComponentModel;
using System.Windows;

namespace AppCenter.PageCloudStorage
{
    public class SideButtonState: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private int downTask = 0;
        /// <summary>
        /// Hidden, unlike Collapsed, keeps the element's layout space, so showing it later does not
        /// shift the elements around it.
        /// </summary>
        private Visibility showDownTask = Visibility.Hidden;
        private int uploadTask = 0;
        private Visibility showUploadTask = Visibility.Hidden;
        private int finishTask = 0;
        private Visibility showFinishTask = Visibility.Hidden;
        public int DownTask
        {
            get
            {
                return downTask;
            }
            set
            {
                downTask = value;
                OnPropertyChanged("DownTask");
                // Only exactly zero hides the indicator; any other value, including a negative
                // count, makes it Visible. For example, going from 3 to 0 hides it and going from
                // 0 to 1 shows it.
                if (downTask == 0)
                {
                    ShowDownTask = Visibility.Hidden;
                }
                else
                {
                    ShowDownTask = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Assigning this directly is not checked against DownTask, so the two can disagree until
        /// DownTask is next set.
        /// </summary>
        public Visibility ShowDownTask
        {
            get
            {
                return showDownTask;
            }
            set
            {
                showDownTask = value;
                OnPropertyChanged("ShowDownTask");
            }
        }
        public int UploadTask
        {
            get
            {
                return uploadTask;
            }
            set
            {
                uploadTask = value;
                OnPropertyChanged("UploadTask");
                // Same zero-hides rule as DownTask, applied to the upload indicator.
                if (uploadTask == 0)
                {
                    ShowUploadTask = Visibility.Hidden;
                }
                else
                {
                    ShowUploadTask = Visibility.Visible;
                }
            }
        }
        public Visibility ShowUploadTask
        {
            get
            {
                return showUploadTask;
            }
            set
            {
                showUploadTask = value;
                OnPropertyChanged("ShowUploadTask");
            }
        }
        public int FinishTask
        {
            get
            {
                return finishTask;
            }
            set
            {
                finishTask = value;
                OnPropertyChanged("FinishTask");
                // Same zero-hides rule, applied to the finished indicator.
                if (finishTask == 0)
                {
                    ShowFinishTask = Visibility.Hidden;
                }
                else
                {
                    ShowFinishTask = Visibility.Visible;
                }
            }
        }
        public Visibility ShowFinishTask
        {
            get
            {
                return showFinishTask;
            }
            set
            {
                showFinishTask = value;
                OnPropertyChanged("ShowFinishTask");
            }
        }

    }
}
