/*
 * Holds one remote file entry as a bindable object. Every property setter except LocalPath stores
 * its value and raises PropertyChanged with the property name, so bound views refresh. The
 * constructor sets Path, Size and LastModified through their setters, so a new instance already
 * has its size text. No handler can be attached before construction ends, so those first
 * notifications reach nobody. Name, State, Type and Check stay at their defaults until assigned.
 */
using System;
using System.ComponentModel;
using System.Windows;
namespace AppCenter.PageCloudStorage
{
    public class CloudFile : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; with no subscribers the null-conditional call
        /// does nothing. Setters call it on every assignment, even when the value is unchanged.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private string name;
        private string state;//本地文件和远程文件的状态
        private FILETYPE type;
        private string path;
        private long size;
        private string sizeStr;
        private DateTime lastModified;
        private bool check;


        /// <summary>
        /// 远程文件总路径，绝对路径
        /// </summary>
        public CloudFile(string path, long size, DateTime lastModified)
        {
            Path = path;
            Size = size;
            LastModified = lastModified;
        }
        /// <summary>
        /// Plain auto-property: changing it raises no notification, so bindings to it do not
        /// refresh.
        /// </summary>
        public string LocalPath { get; set; }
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
        public string State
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
        public long Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
                // Size is announced before SizeStr is recomputed, so a handler for Size that reads
                // SizeStr still sees the previous text.
                OnPropertyChanged("Size");
                // Picks the largest unit the value reaches in steps of 1024, with one decimal
                // above bytes: 512 gives 512B, 1536 gives 1.5KB and 5242880 gives 5.0MB. Negative
                // sizes fall into the bytes branch. String.Format uses the current culture, so the
                // decimal separator follows the machine's settings.
                if(size < 1024)
                {
                    SizeStr = String.Format("{0}B",size);
                }
                else if(size < 1024 * 1024)
                {
                    SizeStr = String.Format("{0:0.0}KB", (float)size / 1024);
                }
                else if(size < 1024*1024*1024)
                {
                    SizeStr = String.Format("{0:0.0}MB", (float)size / (float)(1024 * 1024));
                }
                else
                {
                    SizeStr = String.Format("{0:0.0}GB", (float)size / (float)(1024 * 1024 * 1024));
                }
            }
        }
        public string SizeStr
        {
            get
            {
                return sizeStr;
            }
            set
            {
                sizeStr = value;
                OnPropertyChanged("SizeStr");
            }
        }
        public DateTime LastModified
        {
            get
            {
                return lastModified;
            }
            set
            {
                lastModified = value;
                OnPropertyChanged("LastModified");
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
