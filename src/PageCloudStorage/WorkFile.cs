/*
 * Represents one transfer job as a bindable object. It holds paths, name, type, byte progress,
 * text for speed and time left, a state and a check flag, plus per-job handles for a stream, a
 * cancellation source, a semaphore and a stopwatch. Most setters raise PropertyChanged with their
 * own name. TotalSize and WorkSize instead rebuild and announce WorkSizeStr as done/total text.
 * Speed, LeftTime and the handle properties raise nothing. Setting TotalSize and WorkSize in
 * either order gives the same final text, since each setter formats both fields.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
namespace AppCenter.PageCloudStorage
{
    public class WorkFile : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Invoked on every assignment, even when the value is unchanged; with no subscribers
        /// nothing happens.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string localPath;
        private string remotePath;
        private FILETYPE type;
        private string name;
        private long totalSize;
        /// <summary>
        /// Starts at zero, so setting TotalSize first yields text such as 0B/3.0MB.
        /// </summary>
        private long workSize = 0;
        private string workSizeStr;
        private int percentDone = 0;
        private string speedStr;
        private string leftTimeStr;
        /// <summary>
        /// Left at its default, the first member WORK, until State is assigned.
        /// </summary>
        private STATE state;
        private bool check;
        /// <summary>
        /// Life-cycle values for a job; this class only stores the chosen value and announces it.
        /// </summary>
        public enum STATE
        {
            WORK,
            STOP,
            DELETE
        }
        public string LocalPath
        {
            get
            {
                return localPath;
            }
            set
            {
                localPath = value;
                OnPropertyChanged("LocalPath");
            }
        }
        public string RemotePath
        {
            get
            {
                return remotePath;
            }
            set
            {
                remotePath = value;
                OnPropertyChanged("RemotePath");
            }
        }
        /// <summary>
        /// These five auto-properties hold per-job objects and a position without change
        /// notification; this class neither creates nor disposes any of them.
        /// </summary>
        public System.IO.Stream FileStream { get; set; }
        public System.Threading.CancellationTokenSource Token { get; set; }
        public System.Threading.SemaphoreSlim Semaphore { get; set; }
        public Stopwatch Watch { get; set; }
        public long StopPos { get; set; }
        public FILETYPE Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
                OnPropertyChanged("Type");
            }
        }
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
        public long TotalSize
        {
            get
            {
                return totalSize;
            }
            set
            {
                // The new total is stored without raising TotalSize; only the combined WorkSizeStr
                // change is announced.
                totalSize = value;
                string tsize = "0B";
                // Units step by 1024 with one decimal above bytes: a total of 3145728 gives 3.0MB
                // and one of 800 gives 800B. Values below 1024, including negatives, use the bytes
                // branch.
                if(totalSize < 1024)
                {
                    tsize = String.Format("{0}B", totalSize);
                }
                else if(totalSize < 1024*1024)
                {
                    tsize = String.Format("{0:0.0}KB", (float)totalSize/1024);
                }
                else if(totalSize < 1024 * 1024*1024)
                {
                    tsize = String.Format("{0:0.0}MB", (float)totalSize / (1024 * 1024));
                }
                else
                {
                    tsize = String.Format("{0:0.0}GB", (float)totalSize / (1024 * 1024 * 1024));
                }
                // The done part is scaled independently of the total, so the two halves can use
                // different units, as in 1.5KB/3.0MB for 1536 of 3145728 bytes.
                string wsize = "0B";
                if (workSize < 1024)
                {
                    wsize = String.Format("{0}B", workSize);
                }
                else if (workSize < 1024 * 1024)
                {
                    wsize = String.Format("{0:0.0}KB", (float)workSize / 1024);
                }
                else if (workSize < 1024 * 1024 * 1024)
                {
                    wsize = String.Format("{0:0.0}MB", (float)workSize / (1024 * 1024));
                }
                else
                {
                    wsize = String.Format("{0:0.0}GB", (float)workSize / (1024 * 1024*1024));
                }
                // Formatting uses the current culture, so the decimal separator follows the
                // machine's settings.
                WorkSizeStr = wsize + "/" + tsize;
            }
        }
        public long WorkSize
        {
            get
            {
                return workSize;
            }
            set
            {
                // Mirrors the TotalSize setter: the new done count is stored without raising
                // WorkSize, and the text is rebuilt from both fields, so only bindings to
                // WorkSizeStr refresh.
                workSize = value;
                string tsize = "0B";
                if (totalSize < 1024)
                {
                    tsize = String.Format("{0}B", totalSize);
                }
                else if (totalSize < 1024 * 1024)
                {
                    tsize = String.Format("{0:0.0}KB", (float)totalSize / 1024);
                }
                else if (totalSize < 1024 * 1024 * 1024)
                {
                    tsize = String.Format("{0:0.0}MB", (float)totalSize / (1024 * 1024));
                }
                else
                {
                    tsize = String.Format("{0:0.0}GB", (float)totalSize / (1024 * 1024 * 1024));
                }
                string wsize = "0B";
                if (workSize < 1024)
                {
                    wsize = String.Format("{0}B", workSize);
                }
                else if (workSize < 1024 * 1024)
                {
                    wsize = String.Format("{0:0.0}KB", (float)workSize / 1024);
                }
                else if (workSize < 1024 * 1024 * 1024)
                {
                    wsize = String.Format("{0:0.0}MB", (float)workSize / (1024 * 1024));
                }
                else
                {
                    wsize = String.Format("{0:0.0}GB", (float)workSize / (1024 * 1024*1024));
                }
                WorkSizeStr = wsize +"/"+ tsize;
            }
        }
        public string WorkSizeStr
        {
            get
            {
                return workSizeStr;
            }
            set
            {
                workSizeStr = value;
                OnPropertyChanged("WorkSizeStr");
            }
        }
        public int PercentDone
        {
            get
            {
                return percentDone;
            }
            set
            {
                // Stored as given, with no range check and no link to WorkSize. Nothing here
                // clamps it to 0 through 100 or derives it from the byte counts.
                percentDone = value;
                OnPropertyChanged("PercentDone");
            }
        }
        /// <summary>
        /// Speed and LeftTime are plain numbers with no notification, and this class does not
        /// derive SpeedStr or LeftTimeStr from them, so each text must be set separately.
        /// </summary>
        public long Speed { get; set; }
        public string SpeedStr
        {
            get
            {
                return speedStr;
            }
            set
            {
                speedStr = value;
                OnPropertyChanged("SpeedStr");
            }
        }
        public long LeftTime { get; set; }
        public string LeftTimeStr
        {
            get
            {
                return leftTimeStr;
            }
            set
            {
                leftTimeStr = value;
                OnPropertyChanged("LeftTimeStr");
            }
        }
        public STATE State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                OnPropertyChanged("State");
            }
        }
        public bool Check
        {
            get
            {
                return check;
            }
            set
            {
                check = value;
                OnPropertyChanged("Check");
            }
        }


    }
}
