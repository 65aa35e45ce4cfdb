/*
 * Runs the cloud storage page by turning clicks, keys, drags and drops on the file, upload,
 * download and finished lists into calls on one CloudDataPage instance. That instance holds the
 * current path, the breadcrumb list, the item lists and the selection state that the XAML binds
 * to. Navigation handlers keep CurPath and CurPathList in step, and a rubber-band box plus
 * per-item mouse handlers set each CloudFile's Check flag. Most commands then read those flags to
 * decide what to act on. Uploads expand local folders into at most 50 files and map each one to a
 * remote folder under CurPath; downloads expand remote folders through TraverseChildren, check
 * local free space first and then queue each file.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Threading;

namespace AppCenter.PageCloudStorage
{
    public partial class CloudStorage : Page
    {
        /// <summary>
        /// Holds all the page's state: every handler reads and writes paths, lists, selection and
        /// view mode through this object, and it is also the DataContext the XAML binds against.
        /// </summary>
        private CloudDataPage dataSource = new CloudDataPage();

        /// <summary>
        /// Starts on the file tab in icon mode and binds the breadcrumb control to CurPathList. The
        /// file and transfer list views get their sources later, in PageLoaded.
        /// </summary>
        public CloudStorage()
        {
            this.InitializeComponent();
            dataSource.PageIndex = CloudDataPage.STORAGEINDEX.FILE;
            dataSource.ListType = CloudDataPage.FILESHOWTYPE.ICON;
            Navigation.ItemsSource = dataSource.CurPathList;
            this.DataContext = dataSource;
        }

        /// <summary>
        /// Binds the five list views to their collections through each view's Dispatcher, awaiting
        /// each one in turn. Init is awaited only after all five are bound, so whatever Init loads
        /// goes into lists that are already attached to their views.
        /// </summary>
        private async void PageLoaded(Object o, RoutedEventArgs args)
        {
            var action = new System.Action(() =>
            {
                FileIconView.ItemsSource = dataSource.FileViewList;
            });
            await FileIconView.Dispatcher.BeginInvoke(action);

            var action2 = new System.Action(() =>
            {
                FileListView.ItemsSource = dataSource.FileViewList;
            });
            await FileListView.Dispatcher.BeginInvoke(action2);

            var actionDown = new System.Action(() =>
            {
                DownListView.ItemsSource = dataSource.DownFileList;
            });
            await DownListView.Dispatcher.BeginInvoke(actionDown);

            var actionUpload = new System.Action(() =>
            {
                UploadListView.ItemsSource = dataSource.UploadFileList;
            });
            await UploadListView.Dispatcher.BeginInvoke(actionUpload);

            var actionFinish = new System.Action(() =>
            {
                FinishListView.ItemsSource = dataSource.FinishFileList;
            });
            await FinishListView.Dispatcher.BeginInvoke(actionFinish);

            await dataSource.Init();
        }


        /// <summary>
        /// Starts a rename. The box's ToolTip holds the current name, which is copied into Text
        /// before focusing, so editing begins from the full name. It is also called directly for F2
        /// with null args and from the item menu, which is why the args are null-checked before
        /// being marked handled.
        /// </summary>
        private void EditNameBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox).Text = (sender as TextBox).ToolTip.ToString();
            (sender as TextBox).Focus();
            if(e != null)
            {
                e.Handled = true;
            }
        }


        /// <summary>
        /// Selects the whole name on entry and unhooks the mouse-down handler. Later clicks inside
        /// the box then move the caret instead of resetting Text from the ToolTip; LostFocus hooks
        /// the handler back up.
        /// </summary>
        private void EditNameBoxGotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tb.SelectAll();
            e.Handled = false;
            tb.PreviewMouseDown -= EditNameBoxPreviewMouseDown;
        }


        /// <summary>
        /// Clearing Text on exit empties the box again, and re-adding the mouse-down handler that
        /// GotFocus removed lets the next click start a fresh rename.
        /// </summary>
        private void EditNameBoxLostFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).Text = "";
            TextBox tb = sender as TextBox;
            e.Handled = false;
            tb.PreviewMouseDown += EditNameBoxPreviewMouseDown;
        }


        /// <summary>
        /// Commits a rename on Enter. An empty name, an unchanged name, a name containing one of
        /// the characters listed below, or a row with no CloudFile leaves the name as it is. In
        /// those cases focus just moves back to the row, which takes it away from the box and so
        /// runs LostFocus.
        /// </summary>
        private async void EditNameBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            // Walks up the visual tree from the key's source to the enclosing row; the row's
            // DataContext is the CloudFile being renamed.
            DependencyObject obj = e.OriginalSource as DependencyObject;
            while (obj != null && obj.GetType() != typeof(ListViewItem))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            ListViewItem item = obj as ListViewItem;
            TextBox nameBox = sender as TextBox;
            string oldName = nameBox.ToolTip.ToString();
            string newName = nameBox.Text;
            if (newName == "")
            {
                item.Focus();
                return;
            }
            if (newName == oldName)
            {
                item.Focus();
                return;
            }
            char[] CloudFileInvalidChars = { ('/'), ('\\'), (':'), ('*'), ('?'), ('"'), ('<'), ('>'), ('|') };
            if (newName.IndexOfAny(CloudFileInvalidChars) != -1)
            {
                item.Focus();
                return;
            }
            CloudFile node = item.DataContext as CloudFile;
            if (node == null) {
                item.Focus();
                return; 
            }
          
            // A folder is renamed by moving every path TraverseChildren returns for it; a plain
            // file moves only its own path.
            List<string> fromPath = new List<string>();
            if (node.Type == FILETYPE.FOLDER)
            {
                List<string> temp = await dataSource.TraverseChildren(node.Path);
                fromPath.AddRange(temp);
            }
            else
            {
                fromPath.Add(node.Path);
            }

            List<string> toPath = new List<string>();
            // Maps each source path by swapping the CurPath+oldName prefix for CurPath+newName,
            // which relies on every source starting with that prefix. Example: with CurPath /docs/
            // and a renamed to b, /docs/a/x.txt keeps its tail /x.txt and becomes /docs/b/x.txt. A
            // path no longer than /docs/a becomes /docs/b.
            toPath = fromPath.Select(p =>
            {
                string oldFullPath = dataSource.CurPath + oldName;
                string newFullPath = dataSource.CurPath + newName;
                if (p.Length <= oldFullPath.Length)
                {
                    return newFullPath;
                }
                string after = p.Substring(oldFullPath.Length);
                return newFullPath + after;
            }).ToList();

            // The rename is a copy followed by a delete of the sources. The delete waits for the
            // copy to finish, and the shown name changes only after both have completed.
            await dataSource.CopyFile(fromPath, toPath);
            await dataSource.DeleteFiles(fromPath);
            node.Name = newName;
            item.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Drops the last breadcrumb and rebuilds CurPath from the remaining names, each followed
        /// by a slash: [docs, a] becomes /docs/. Callers must not call this at the root, because
        /// RemoveAt(-1) on an empty list throws.
        /// </summary>
        private void Back()
        {
            dataSource.CancelFileSelect();
            int index = dataSource.CurPathList.Count - 1;
            dataSource.CurPathList.RemoveAt(index);
            string path = "/";
            foreach (NavigationName n in dataSource.CurPathList)
            {
                path += n.Name;
                path += "/";
            }
            dataSource.CurPath = path;
        }

        /// <summary>
        /// Searches on Enter. An empty keyword leaves search mode by stepping back out of the
        /// search breadcrumb, and does nothing if no search is active. A keyword while already
        /// searching reruns the search on the folder the search started from. Otherwise a search
        /// breadcrumb is pushed and the current folder is searched.
        /// </summary>
        private void SearchBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            string keyWord = (sender as TextBox).Text;
            if (keyWord == "")
            {
                if (!dataSource.SearchState)
                {
                    return;
                }
                Back();
                dataSource.SearchState = false;
                return;
            }

            if (dataSource.SearchState)
            {
                // While searching, CurPath ends with this five-character segment, so cutting that
                // length off gives the folder being searched. Example: /docs/ plus the segment has
                // length 11, giving index 6 and searching /docs/ again; at the root the index is 1
                // and the search path is /.
                string SearchString = "搜索结果/";
                int index = dataSource.CurPath.Length - SearchString.Length;
                if (index <= 0)
                {
                    return;
                }
                string searchPath = dataSource.CurPath.Substring(0, index);
                dataSource.Search(searchPath, keyWord);
                return;
            }

            // prePath is kept before CurPath gets the search segment, because the search must run
            // on the real folder and not on the search path.
            string prePath = dataSource.CurPath;
            dataSource.CurPath += "搜索结果/";
            NavigationName name = new NavigationName();
            name.Name = "搜索结果";
            name.Path = dataSource.CurPath;
            dataSource.CurPathList.Add(name);
            dataSource.Search(prePath, keyWord);
            dataSource.SearchState = true;
        }


        /// <summary>
        /// Spreads the leftover width evenly as spacing between icon columns. Example: an
        /// ActualWidth of 600 gives width 555; four 128-wide columns use 512, so each gets
        /// (555-512)/4 = 10. The exact type check skips subclasses of ListView.
        /// </summary>
        private void ViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListView view = sender as ListView;
            if (view == null || view.GetType() != typeof(ListView))
            {
                return;
            }
            //128为item默认宽度，45为滚轮和右侧余量
            int width = (int)view.ActualWidth - 45;
            int count = width / 128;
            // Forces at least one column so the division below never divides by zero. For narrow
            // views the spacing then goes negative: a width of 100 gives (100-128)/1 = -28.
            count = count == 0 ? 1 : count;
            int sp = (width - count * 128) / count;
            dataSource.Spacing = sp;
        }

        /// <summary>
        /// Uploads files chosen in the picker into CurPath, and only runs once CheckInit passes. A
        /// Ret of 1 returns silently, while 2 and 3 each show a message and stop; any other value
        /// goes on to upload.
        /// </summary>
        private async void Upload(object sender, RoutedEventArgs e)
        {
            if (!dataSource.CheckInit())
            {
                return;
            }
            FileSelect fileSelect = new FileSelect();
            fileSelect.Open();
            if (fileSelect.Ret == 1)
            {
                return;
            }
            if (fileSelect.Ret == 2)
            {
                MsgBox prompt = new MsgBox();
                prompt.Owner = System.Windows.Application.Current.MainWindow;
                prompt.SetContent("选择了太多文件");
                prompt.ShowDialog();
                return;
            }
            if (fileSelect.Ret == 3)
            {
                MsgBox prompt = new MsgBox();
                prompt.Owner = System.Windows.Application.Current.MainWindow;
                prompt.SetContent("系统异常");
                prompt.ShowDialog();
                return;
            }
            // dir holds each chosen folder with a trailing backslash and is used below to tell
            // which files came from which folder. files gathers every file to upload across all
            // picks, so the 50-file limit counts the total.
            List<string> dir = new List<string>();
            List<string> files = new List<string>();
            foreach (string path in fileSelect.Path)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(path);
                    if ((fileInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        dir.Add(path + "\\");
                        // TraverseRoot returns false once more than 50 files have been gathered.
                        // The loop then stops, and the limit check below reports it.
                        if (TraverseRoot(new DirectoryInfo(path), files))
                        {
                            continue;
                        }
                        break;
                    }
                    else
                    {
                        files.Add(path);
                    }
                    
                }
                catch (System.Exception)
                {
                    // A path that cannot be read is reported and skipped; the loop carries on with
                    // the next pick.
                    MsgBox prompt = new MsgBox();
                    prompt.Owner = System.Windows.Application.Current.MainWindow;
                    prompt.SetContent("无法读取：" + path);
                    prompt.ShowDialog();
                }
            }

            // More than 50 files in total cancels the whole upload, so nothing is queued.
            if (files.Count > 50)
            {
                MsgBox prompt = new MsgBox();
                prompt.Owner = System.Windows.Application.Current.MainWindow;
                prompt.SetContent("最多同时上传50个文件");
                prompt.ShowDialog();
                ReportManager.Instance.ReportData(Convert.ToInt32(ReportManager.ReportType.eErr), "3");
                return;
            }

            // Files from a chosen folder go to a remote folder that keeps that folder's own name
            // and its subfolders. Loose files go straight into CurPath.
            foreach (string path in files)
            {
                string remoteDir = dataSource.CurPath;
                foreach (string dirname in dir)
                {
                    if (path.StartsWith(dirname))
                    {
                        // index is where the chosen folder's own name starts, and end is the
                        // length up to and including the file's last backslash. Example: dir
                        // C:\a\b\ gives index 5; file C:\a\b\c\f.txt has its last backslash at 8,
                        // so end is 4, and the substring b\c\ becomes the remote folder
                        // CurPath+b/c/.
                        int index = dirname.LastIndexOf("\\", dirname.Length - 2) + 1;
                        int end = path.LastIndexOf("\\", path.Length) - index + 1;
                        string tempPath = path.Substring(index, end);
                        tempPath = tempPath.Replace("\\", "/");
                        remoteDir = dataSource.CurPath + tempPath;
                        break;
                    }
                }
                dataSource.UploadFile(path, remoteDir);
            }
        }

        /// <summary>
        /// Native free-space query, used when the DriveInfo lookup below yields 0.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        /// <summary>
        /// Looks the root up among DriveInfo names, which end in a backslash such as C:\. If that
        /// gives 0, either because no drive matched or because the drive reports nothing free, it
        /// asks GetDiskFreeSpaceEx with exactly one trailing backslash. It returns 0 when both
        /// lookups fail.
        /// </summary>
        public long GetHardDiskFreeSpace(string diskName)
        {
            long freeSpace = 0;
            var allDrives = DriveInfo.GetDrives();
            foreach (var item in allDrives)
            {
                if (item.Name == diskName)
                {
                    freeSpace = item.TotalFreeSpace;
                    break;
                }
            }
            if (freeSpace == 0 && GetDiskFreeSpaceEx(diskName.TrimEnd('\\') + "\\", out _, out _, out ulong totalFree))
            {
                freeSpace = (long)totalFree;
            }
            return freeSpace;
        }

        //判断本地磁盘空间是否足够存放下载文件
        public bool CheckEnoughSpace(string filename, List<string> remotenames)
        {
            // Compares free space on the target path's root with TotalSpace of the remote names.
            // Equal values count as enough room, and a free space of 0 from failed lookups fails
            // the check unless the total is also 0.
            string diskName = Path.GetPathRoot(filename);
            long freeSpace = GetHardDiskFreeSpace(diskName);
            long totalSpace = dataSource.TotalSpace(remotenames);
            if (freeSpace < totalSpace)
            {
                return false;
            }
            return true;
        }

        //批量下载
        private async void DownFile(CloudFile node)
        {
            // A file gets a save dialog and is downloaded under the chosen name after a space
            // check. A folder gets a folder picker, a space check over everything TraverseChildren
            // returns for it, and then each of those entries is recreated under the chosen folder.
            if (node.Type != FILETYPE.FOLDER)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.FileName = node.Name;
                sfd.Title = "下载文件";
                if (sfd.ShowDialog() == true)
                {
                    if (!CheckEnoughSpace(sfd.FileName, new List<string> { node.Path }))
                    {
                        MsgBox prompt = new MsgBox();
                        prompt.Owner = System.Windows.Application.Current.MainWindow;
                        prompt.SetContent("磁盘空间不足");
                        prompt.ShowDialog();
                        ReportManager.Instance.ReportData(Convert.ToInt32(ReportManager.ReportType.eErr), "4");
                        return;
                    }
                    dataSource.DownFile(sfd.FileName, node.Path, true);
                }
            }
            else
            {
                System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                dlg.Description = "请选择下载文件夹";
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                List<string> remotenames = await dataSource.TraverseChildren(node.Path);
                if (!CheckEnoughSpace(dlg.SelectedPath, remotenames))
                {
                    MsgBox prompt = new MsgBox();
                    prompt.Owner = System.Windows.Application.Current.MainWindow;
                    prompt.SetContent("磁盘空间不足");
                    prompt.ShowDialog();
                    ReportManager.Instance.ReportData(Convert.ToInt32(ReportManager.ReportType.eErr), "4");
                    return;
                }

                // Entries ending in '/' are created as local folders and all others are queued as
                // file downloads, while entries of length 0 or 1 are skipped. The local name is
                // the remote path with its first Parent(node.Path).Length characters removed,
                // joined to the chosen folder.
                foreach (string remoteName in remotenames)
                {
                    if (remoteName.Length <= 1)
                    {
                        continue;
                    }
                    string localName = remoteName.Substring(CloudDataPage.Parent(node.Path).Length);
                    //FOLDER
                    if (remoteName[remoteName.Length - 1] == '/')
                    {
                        string total = Path.Combine(dlg.SelectedPath, localName);
                        if (!Directory.Exists(total))
                        {
                            Directory.CreateDirectory(total);
                        }
                        continue;
                    }

                    string filename = Path.Combine(dlg.SelectedPath, localName);
                    dataSource.DownFile(filename, remoteName, true);
                }
            }

        }
        //右键下载
        private async void Down(Object sender, RoutedEventArgs e)
        {
            // Downloads the checked items. A single item goes through DownFile with its own
            // dialog; several items share one folder picker.
            List<CloudFile> selectFile = dataSource.FileViewList.Where(n => n.Check == true).ToList();
            if (selectFile.Count == 0)
            {
                return;
            }
            if (selectFile.Count == 1)
            {
                CloudFile node = selectFile[0];
                DownFile(node);
                return;
            }

            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = "请选择下载文件夹";
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // Everything is listed first so that the space check covers all selected files and
            // folder contents before anything is queued. Folders are traversed a second time below
            // for the actual download.
            List<string> remotefile = new List<string>();

            foreach (CloudFile node in selectFile)
            {
                if (node.Type != FILETYPE.FOLDER)
                {
                    remotefile.Add(node.Path);
                }
                else
                {
                    List<string> temp = await dataSource.TraverseChildren(node.Path);
                    remotefile.AddRange(temp);
                }
            }
            if (!CheckEnoughSpace(dlg.SelectedPath, remotefile))
            {
                MsgBox prompt = new MsgBox();
                prompt.Owner = System.Windows.Application.Current.MainWindow;
                prompt.SetContent("磁盘空间不足");
                prompt.ShowDialog();
                ReportManager.Instance.ReportData(Convert.ToInt32(ReportManager.ReportType.eErr), "4");
                return;
            }
            // Single files land directly in the chosen folder under their own names, and folder
            // contents keep their relative layout in the same way as DownFile.
            foreach (CloudFile node in selectFile)
            {
                if (node.Type != FILETYPE.FOLDER)
                {
                    string path = Path.Combine(dlg.SelectedPath, node.Name);
                    dataSource.DownFile(path, node.Path, true);
                }
                else
                {
                    List<string> files = await dataSource.TraverseChildren(node.Path);
                    foreach (string remoteName in files)
                    {
                        if (remoteName.Length <= 1)
                        {
                            continue;
                        }
                        string localName = remoteName.Substring(CloudDataPage.Parent(node.Path).Length);
                        //FOLDER
                        if (remoteName[remoteName.Length - 1] == '/')
                        {
                            string total = Path.Combine(dlg.SelectedPath, localName);
                            if (!Directory.Exists(total))
                            {
                                Directory.CreateDirectory(total);
                            }
                            continue;
                        }

                        string filename = Path.Combine(dlg.SelectedPath, localName);
                        dataSource.DownFile(filename, remoteName, true);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the checked items in one DeleteFiles call, with each folder contributing every
        /// path TraverseChildren returns for it.
        /// </summary>
        private async void Delete(Object sender, RoutedEventArgs e)
        {
            List<string> dels = new List<string>();
            List<CloudFile> selectFile = dataSource.FileViewList.Where(n => n.Check == true).ToList();
            foreach (CloudFile node in selectFile) 
            {
                if (node.Type == FILETYPE.FOLDER)
                {
                    List<string> temp = await dataSource.TraverseChildren(node.Path);
                    dels.AddRange(temp);
                }
                else 
                {
                    dels.Add(node.Path);
                }
            }
            await dataSource.DeleteFiles(dels);
        }

        private async void Create(Object sender, RoutedEventArgs e)
        {
            dataSource.FileListCheck = false;
            await dataSource.CreateFolder();
        }

        private void Move(Object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// At the root there is no breadcrumb to pop, so nothing happens; otherwise the step back
        /// also ends any search mode.
        /// </summary>
        private void Back(Object sender, RoutedEventArgs e)
        {
            if (dataSource.CurPath == "/")
            {
                return;
            }
            Back();
            dataSource.SearchState = false;
        }

        /// <summary>
        /// Refresh runs only once CheckInit passes, the same gate Upload uses.
        /// </summary>
        private void Flush(Object sender, RoutedEventArgs e)
        {
            if (!dataSource.CheckInit())
            {
                return;
            }
            dataSource.Flush();
        }

        /// <summary>
        /// Resets to the root by clearing selection, breadcrumbs and search mode together, which
        /// keeps CurPath and CurPathList in step.
        /// </summary>
        private void Home(Object sender, RoutedEventArgs e)
        {
            if (dataSource.CurPath == "/")
            {
                return;
            }
            dataSource.CancelFileSelect();
            dataSource.CurPath = "/";
            dataSource.CurPathList.Clear();
            dataSource.SearchState = false;
        }

        /// <summary>
        /// Jumps to a breadcrumb by keeping the entries whose Path is no longer than the clicked
        /// one, which relies on breadcrumb paths growing longer with depth. The list is rebuilt
        /// with Clear and Add, which keeps the surviving entries in their order.
        /// </summary>
        private void Navigate(Object sender, RoutedEventArgs e)
        {
            NavigationButton nb = sender as NavigationButton;
            if (nb.Path == dataSource.CurPath)
            {
                return;
            }
            dataSource.CancelFileSelect();
            List<NavigationName> preName = new List<NavigationName>();
            foreach (NavigationName n in dataSource.CurPathList)
            {
                if (n.Path.Length <= nb.Path.Length)
                {
                    preName.Add(n);
                }
            }
            dataSource.CurPathList.Clear();
            preName.ForEach(item =>
            {
                dataSource.CurPathList.Add(item);
            });
            dataSource.CurPath = nb.Path;
            dataSource.SearchState = false;
        }

        /// <summary>
        /// Search results have their own sort, so search mode picks SortSearch over Sort.
        /// </summary>
        private void Sort(Object sender, RoutedEventArgs e)
        {
            if(dataSource.SearchState)
            {
                dataSource.SortSearch();
                return;
            }
            dataSource.Sort();
        }

        /// <summary>
        /// Opens a folder by appending its name to CurPath and pushing a breadcrumb whose Path is
        /// the folder's own Path; double clicks on files are ignored.
        /// </summary>
        private void ItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListViewItem listViewItem = sender as ListViewItem;
            if(listViewItem == null)
            {
                return;
            }
            CloudFile node = listViewItem.DataContext as CloudFile;
            if(node == null)
            {
                return;
            }
            if(node.Type != FILETYPE.FOLDER)
            {
                return;
            }
            dataSource.CancelFileSelect();
            string name = node.Name;
            string path = node.Path;
            dataSource.CurPath += name + "/";
            NavigationName n = new NavigationName();
            n.Name = name;
            n.Path = path;
            dataSource.CurPathList.Add(n);
        }

        /// <summary>
        /// Tests current itself first and then each visual parent, returning null when none is a T.
        /// Here it tells clicks in the rename box apart from clicks on the row.
        /// </summary>
        private T FindAnchestor<T>(DependencyObject current) where T : FrameworkElement
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);

            return null;
        }

        /// <summary>
        /// Searches the visual tree depth-first for the first T with the given Name, returning null
        /// if none is found. The children of a matching element are not searched. Here it reaches a
        /// row's rename box.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject obj, string name) where T : System.Windows.FrameworkElement
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T && (child as T).Name == name)
                {
                    return child as T;
                }
                else
                {
                    T childItem = FindVisualChild<T>(child, name);
                    if (childItem != null) return childItem;
                }
            }
            return null;
        }

        /// <summary>
        /// First half of a single-click select. Ctrl clicks are left to the ListView's own
        /// multi-select, and a press at the same point as the last recorded one or inside the
        /// rename box is ignored. Otherwise the press point and the pressed item are recorded, and
        /// marking the event handled stops the default selection.
        /// </summary>
        private void ItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                return;
            }
            Point CurPoint = e.GetPosition(FileIconView);
            if (dataSource.MouseStart == CurPoint)
            {
                return;
            }
            var val = FindAnchestor<TextBox>((DependencyObject)e.OriginalSource);
            if (val != null)
            {
                return;
            }
            // MouseStart also serves as the drag origin that ItemMouseMove measures against.
            dataSource.MouseStart = CurPoint;
            ListViewItem listViewItem = sender as ListViewItem;
            if(listViewItem == null)
            {
                return;
            }
            CloudFile node = listViewItem.DataContext as CloudFile;
            if(node == null)
            {
                return;
            }
            dataSource.SelectFile = node;
            e.Handled = true;
        }

        /// <summary>
        /// Second half of the click: only when the button comes up on the same item that was
        /// pressed does that item become the only checked one.
        /// </summary>
        private void ItemMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                return;
            }
            var val = FindAnchestor<TextBox>((DependencyObject)e.OriginalSource);
            if (val != null)
            {
                return;
            }
            ListViewItem listViewItem = sender as ListViewItem;
            if (listViewItem == null)
            {
                return;
            }
            CloudFile node = listViewItem.DataContext as CloudFile;
            if (node == null)
            {
                return;
            }

            if (dataSource.SelectFile != node)
            {
                return;
            }
            // Checks the clicked item, matched by Path, and unchecks every other checked item.
            for (int i = 0; i < dataSource.FileViewList.Count; i++)
            {
                if (node.Path == dataSource.FileViewList[i].Path)
                {
                    dataSource.FileViewList[i].Check = true;
                }
                else
                {
                    if (dataSource.FileViewList[i].Check)
                    {
                        dataSource.FileViewList[i].Check = false;
                        // An unchecked item with no container in the icon view is taken out and
                        // put back at the same index, so the order is unchanged. Items that do
                        // have a container are left alone after unchecking.
                        if (FileIconView.ItemContainerGenerator.ContainerFromItem(dataSource.FileViewList[i]) is System.Windows.Controls.ListViewItem temp)
                        {
                            continue;
                        }
                        CloudFile info = dataSource.FileViewList[i];
                        dataSource.FileViewList.Remove(info);
                        dataSource.FileViewList.Insert(i, info);
                    }
                }
            }
            listViewItem.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// A right click makes the clicked row the only checked one and opens the item menu 5
        /// pixels up and to the left of the pointer, in screen coordinates. Download and delete
        /// from the menu act on whatever is checked when they run, and rename reaches the row's
        /// rename box by its name.
        /// </summary>
        private void ItemMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            List<CloudFile> uncheck = dataSource.FileViewList.Where(n => n.Check == true).ToList();
            uncheck.ForEach(n => n.Check = false);
            ListViewItem listViewItem = sender as ListViewItem; 
            (listViewItem.DataContext as CloudFile).Check = true;
            Point position = e.GetPosition(listViewItem);
            position = listViewItem.PointToScreen(position);
            FileItemMenu menu = new FileItemMenu();
            menu.ShowInTaskbar = false;
            menu.Left = position.X - 5;
            menu.Top = position.Y - 5;
            menu.downHandler += () => { Down(sender, e); };
            menu.deleteHandler += () => { Delete(sender, e); };
            var editname = FindVisualChild<TextBox>(listViewItem, "EditNameBox");
            menu.renameHandler += () => { EditNameBoxPreviewMouseDown(editname, e); };
            menu.Show();
            e.Handled = true;
        }

        /// <summary>
        /// F2 starts renaming the focused row. Enter opens the checked item only when exactly one
        /// item is checked and it is a folder, following the same steps as a double click. Keys
        /// reaching a row that is not itself focused are ignored.
        /// </summary>
        private void ItemPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            if (!item.IsFocused)
            {
                return;
            }
            if(e.Key == Key.F2)
            {
                var editname = FindVisualChild<TextBox>(item, "EditNameBox");
                EditNameBoxPreviewMouseDown(editname, null);
                return;
            }
            if (e.Key != Key.Return)
            {
                return;
            }
            List<CloudFile> selectFile = dataSource.FileViewList.Where(n => n.Check == true).ToList();
            if(selectFile.Count == 0)
            {
                return;
            }
            if(selectFile.Count > 1)
            {
                return;
            }
            CloudFile node = selectFile[0];
            if (node.Type != FILETYPE.FOLDER)
            {
                return;
            }

            dataSource.CancelFileSelect();
            string name = node.Name;
            string path = node.Path;
            dataSource.CurPath += name + "/";
            NavigationName navName = new NavigationName();
            navName.Name = name;
            navName.Path = path;
            dataSource.CurPathList.Add(navName);
    
        }

        /// <summary>
        /// Drags the checked items out to the shell. Nothing happens during a rubber-band
        /// selection, without the left button held, or before the pointer has moved past the system
        /// drag distance from MouseStart.
        /// </summary>
        private async void ItemMouseMove(object sender, MouseEventArgs e)
        {
            if (dataSource.MouseRectShow == Visibility.Visible)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Point endPoint = e.GetPosition(FileIconView);
            Vector v = dataSource.MouseStart - endPoint;
            if (Math.Abs(v.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(v.Y) < SystemParameters.MinimumVerticalDragDistance)//鼠标不动的距离
                return;
            CloudFile node = (sender as ListViewItem).DataContext as CloudFile;
            // If the dragged item is not among the checked ones, the selection is replaced by just
            // that item.
            List<CloudFile> selectFile = dataSource.FileViewList.Where(n => n.Check == true).ToList();
            bool isContain = false;
            foreach (CloudFile info in selectFile)
            {
                if (info == node)
                {
                    isContain = true;
                    break;
                }
            }
            if (!isContain)
            {
                selectFile.ForEach(n => n.Check = false);
                node.Check = true;
                selectFile = dataSource.FileViewList.Where(n => n.Check == true).ToList();
            }
            // The watcher runs from before the placeholders are made until right after the drop,
            // and its paths are read afterwards to find the target folder.
            FileDDWatcher.Instance.StartWatcher(1);
            // For each item an empty placeholder file or folder is created in TempDirectory under
            // the system temp folder and handed to the shell as the dragged data.
            // FileIconView_Drop ignores drops that contain these paths.
            string tempPath = Path.Combine(Path.GetTempPath(), "TempDirectory");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            string[] files = new string[selectFile.Count];
            for (int i = 0; i < selectFile.Count; i++)
            {
                string tempFilePath = Path.Combine(tempPath, selectFile[i].Name != null ? selectFile[i].Name : "");
                try
                {
                    if (selectFile[i].Type != FILETYPE.FOLDER)
                    {
                        File.Create(tempFilePath).Close();
                    }
                    else
                    {
                        // A folder placeholder replaces any file or folder of that name left
                        // behind by an earlier drag. Failures are swallowed, and the path is still
                        // offered.
                        if (File.Exists(tempFilePath))
                        {
                            File.Delete(tempFilePath);
                        }
                        if (Directory.Exists(tempFilePath))
                        {
                            Directory.Delete(tempFilePath, true);
                        }
                        Directory.CreateDirectory(tempFilePath);
                    }
                }
                catch (Exception)
                {
                }
                files[i] = tempFilePath;
            }

            System.Windows.DataObject dragData = new DataObject(DataFormats.FileDrop, files);
            // DoDragDrop blocks until the drop ends, and only a Move result leads on to a
            // download.
            DragDropEffects dde = DragDrop.DoDragDrop(FileIconView, dragData, DragDropEffects.Move);
            FileDDWatcher.Instance.StopWatcher();
            if (dde == DragDropEffects.Move)
            {
                string[] downFiles = FileDDWatcher.Instance.GetTempFilePath();
                if(downFiles.Length == 0)
                {
                    return;
                }
                // Finds a watcher path that contains the name of a selected item. The outer loop
                // does not stop at a match, so the last matching path wins.
                int index = -1;
                for(int i = 0; i < downFiles.Length; i++)
                {
                    foreach (CloudFile info in selectFile)
                    {
                        if (downFiles[i].IndexOf(info.Name) != -1)
                        {
                            index = i;
                            break;
                        }
                    }
                }
                if(index == -1)
                {
                    return;
                }

                // The target folder is the path up to its last backslash, ignoring a trailing one.
                // Example: D:\out\f.txt gives D:\out\, and D:\out\dir\ also gives D:\out\.
                int selectIndex = downFiles[index].LastIndexOf("\\", downFiles[index].Length - 2) + 1;
                string SelectedPath = downFiles[index].Substring(0, selectIndex);
                // Runs the same full listing and space check as the other download paths, but
                // against the drop folder.
                List<string> remotefile = new List<string>();
                foreach (CloudFile file in selectFile)
                {
                    if (file.Type != FILETYPE.FOLDER)
                    {
                        remotefile.Add(file.Path);
                    }
                    else
                    {
                        List<string> temp = await dataSource.TraverseChildren(file.Path);
                        remotefile.AddRange(temp);
                    }
                }
                if (!CheckEnoughSpace(SelectedPath, remotefile))
                {
                    MsgBox prompt = new MsgBox();
                    prompt.Owner = System.Windows.Application.Current.MainWindow;
                    prompt.SetContent("磁盘空间不足");
                    prompt.ShowDialog();
                    ReportManager.Instance.ReportData(Convert.ToInt32(ReportManager.ReportType.eErr), "4");
                    return;
                }
                foreach (CloudFile file in selectFile)
                {
                    if (file.Type != FILETYPE.FOLDER)
                    {
                        string path = Path.Combine(SelectedPath, file.Name);
                        dataSource.DownFile(path, file.Path, false);
                    }
                    else
                    {
                        List<string> fileList = await dataSource.TraverseChildren(file.Path);
                        foreach (string remoteName in fileList)
                        {
                            if(remoteName.Length <= 1)
                            {
                                continue; 
                            }
                            // Folder entries become local folders. Example: if the part left after
                            // removing the parent length is dir/sub/, cutting at the last slash
                            // gives dir/sub, and the folder dir\sub is created under the drop
                            // folder.
                            if (remoteName[remoteName.Length - 1] == '/')//FOLDER
                            {
                                string foldername = remoteName.Substring(CloudDataPage.Parent(file.Path).Length);
                                int index1 = foldername.LastIndexOf("/");
                                foldername = foldername.Substring(0, index1);
                                foldername = foldername.Replace('/', '\\');
                                string total = Path.Combine(SelectedPath, foldername);
                                if (!Directory.Exists(total))
                                {
                                    Directory.CreateDirectory(total);
                                }
                                continue;
                            }

                            // Files keep the same relative path with backslashes in place of
                            // slashes, matching the folders created above.
                            string localName = remoteName.Substring(CloudDataPage.Parent(file.Path).Length);
                            localName = localName.Replace('/', '\\');
                            string filename = Path.Combine(SelectedPath, localName);
                            dataSource.DownFile(filename, remoteName, false);
                        }
                    }
                }
            }
        }

        private void SlideFile(Object sender, RoutedEventArgs e)
        {
            dataSource.PageIndex = CloudDataPage.STORAGEINDEX.FILE;
        }

        private void SlideDown(Object sender, RoutedEventArgs e)
        {
            dataSource.PageIndex = CloudDataPage.STORAGEINDEX.DOWN;
        }

        private void SlideUpload(Object sender, RoutedEventArgs e)
        {
            dataSource.PageIndex = CloudDataPage.STORAGEINDEX.UPLOAD;
        }

        /// <summary>
        /// Opening the finished tab also sets SideState.FinishTask to 0.
        /// </summary>
        private void SlideFinish(Object sender, RoutedEventArgs e)
        {
            dataSource.PageIndex = CloudDataPage.STORAGEINDEX.FINISH;
            dataSource.SideState.FinishTask = 0;
        }

        /// <summary>
        /// The icon and list views show the same FileViewList; switching views changes only
        /// ListType.
        /// </summary>
        private void ClickFileIconView(Object sender, RoutedEventArgs e)
        {
            dataSource.ListType = CloudDataPage.FILESHOWTYPE.ICON;
        }

        private void ClickFileListView(Object sender, RoutedEventArgs e)
        {
            dataSource.ListType = CloudDataPage.FILESHOWTYPE.LIST;
        }


        /// <summary>
        /// Copies the header checkbox state onto every item in the file list; the three handlers
        /// below do the same for their own lists.
        /// </summary>
        private void SelectAllFile(Object sender, RoutedEventArgs e)
        {
            FileListCheckBox checkbox = sender as FileListCheckBox;
            foreach(var n in dataSource.FileViewList)
            {
                n.Check = checkbox.IsChecked.Value;
            }
        }

        private void SelectAllUpload(Object sender, RoutedEventArgs e)
        {
            FileListCheckBox checkbox = sender as FileListCheckBox;
            foreach (var n in dataSource.UploadFileList)
            {
                n.Check = checkbox.IsChecked.Value;
            }
        }

        private void SelectAllDown(Object sender, RoutedEventArgs e)
        {
            FileListCheckBox checkbox = sender as FileListCheckBox;
            foreach (var n in dataSource.DownFileList)
            {
                n.Check = checkbox.IsChecked.Value;
            }
        }

        private void SelectAllFinish(Object sender, RoutedEventArgs e)
        {
            FileListCheckBox checkbox = sender as FileListCheckBox;
            foreach (var n in dataSource.FinishFileList)
            {
                n.Check = checkbox.IsChecked.Value;
            }
        }

        /// <summary>
        /// Row buttons find their WorkFile by walking up from the clicked element to the enclosing
        /// ListViewItem; Stop and the single-row delete handlers below do the same.
        /// </summary>
        private void Start(Object sender, RoutedEventArgs e)
        {
            DependencyObject obj = e.OriginalSource as DependencyObject;
            while (obj != null && obj.GetType() != typeof(ListViewItem))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            WorkFile info = (obj as ListViewItem).DataContext as WorkFile;
            dataSource.Start(info);
        }

        /// <summary>
        /// Starts every checked row of the upload list; the other "All" handlers below act on the
        /// checked rows of their own lists in the same way.
        /// </summary>
        private void StartAllUpload(Object sender, RoutedEventArgs e)
        {
            List<WorkFile> selectFile = dataSource.UploadFileList.Where(n => n.Check == true).ToList();
            foreach (WorkFile info in selectFile)
            {
                dataSource.Start(info);
            }
        }

        private void StartAllDown(Object sender, RoutedEventArgs e)
        {
            List<WorkFile> selectFile = dataSource.DownFileList.Where(n => n.Check == true).ToList();
            foreach (WorkFile info in selectFile)
            {
                dataSource.Start(info);
            }
        }

        private void Stop(Object sender, RoutedEventArgs e)
        {
            DependencyObject obj = e.OriginalSource as DependencyObject;
            while (obj != null && obj.GetType() != typeof(ListViewItem))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            WorkFile info = (obj as ListViewItem).DataContext as WorkFile;
            dataSource.Stop(info);

        }

        private void StopAllUpload(Object sender, RoutedEventArgs e)
        {
            List<WorkFile> selectFile = dataSource.UploadFileList.Where(n => n.Check == true).ToList();
            foreach (WorkFile info in selectFile)
            {
                dataSource.Stop(info);
            }
        }

        private void StopAllDown(Object sender, RoutedEventArgs e)
        {
            List<WorkFile> selectFile = dataSource.DownFileList.Where(n => n.Check == true).ToList();
            foreach (WorkFile info in selectFile)
            {
                dataSource.Stop(info);
            }
        }

        /// <summary>
        /// After a single-row delete the view is refreshed explicitly, whereas the bulk delete
        /// handlers make no refresh call.
        /// </summary>
        private void DeleteUpload(Object sender, RoutedEventArgs e)
        {
            DependencyObject obj = e.OriginalSource as DependencyObject;
            while (obj != null && obj.GetType() != typeof(ListViewItem))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            WorkFile info = (obj as ListViewItem).DataContext as WorkFile;
            dataSource.DeleteUploadFile(info);
            UploadListView.Items.Refresh();
        }

        private void DeleteAllUpload(Object sender, RoutedEventArgs e)
        {
            List<WorkFile> selectFile = dataSource.UploadFileList.Where(n => n.Check == true).ToList();
            foreach (WorkFile info in selectFile)
            {
                dataSource.DeleteUploadFile(info);
            }
        }

        private void DeleteDown(Object sender, RoutedEventArgs e)
        {
            DependencyObject obj = e.OriginalSource as DependencyObject;
            while (obj != null && typeof(ListViewItem) != obj.GetType())
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            WorkFile info = (obj as ListViewItem).DataContext as WorkFile;
            dataSource.DeleteDownFile(info);
            DownListView.Items.Refresh();
        }

        private void DeleteAllDown(Object sender, RoutedEventArgs e)
        {
            List<WorkFile> selectFile = dataSource.DownFileList.Where(n => n.Check == true).ToList();
            foreach (WorkFile info in selectFile)
            {
                dataSource.DeleteDownFile(info);
            }
        }

        /// <summary>
        /// Finished rows hold CloudFile rather than WorkFile. Removing one also lowers
        /// DoneFileCount by one, keeping the count in line with the list.
        /// </summary>
        private void DeleteFinish(Object sender, RoutedEventArgs e)
        {
            DependencyObject obj = e.OriginalSource as DependencyObject;
            while (obj != null && typeof(ListViewItem) != obj.GetType())
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            CloudFile info = (obj as ListViewItem).DataContext as CloudFile;
            dataSource.FinishFileList.Remove(info);
            dataSource.DoneFileCount--;
            FinishListView.Items.Refresh();
        }

        /// <summary>
        /// Opens Explorer on the folder that holds the row's local file.
        /// </summary>
        private void OpenDirectory(Object sender, RoutedEventArgs e)
        {
            DependencyObject obj = e.OriginalSource as DependencyObject;
            while(obj != null && typeof(ListViewItem) != obj.GetType())
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            WorkFile info = (obj as ListViewItem).DataContext as WorkFile;
            string dir = Path.GetDirectoryName(info.LocalPath);
            System.Diagnostics.Process.Start("explorer.exe", dir);
        }

        /// <summary>
        /// Starts a rubber-band selection, but only on the file tab in icon mode. Every check on
        /// FileList is cleared and FlushFileList is called before the box is shown.
        /// </summary>
        private void Page_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            if(dataSource.PageIndex != CloudDataPage.STORAGEINDEX.FILE)
            {
                return;
            }
            if(dataSource.ListType != CloudDataPage.FILESHOWTYPE.ICON)
            {
                return;
            }
            for (int i = 0; i < dataSource.FileList.Count; i++)
            {
                if (dataSource.FileList[i].Check)
                {
                    dataSource.FileList[i].Check = false;
                }
            }
            dataSource.FlushFileList();
            FileIconView.Focus();
            dataSource.MouseRectShow = Visibility.Visible;
            Point point = e.GetPosition(FileIconView);
            double right = FileIconView.ActualWidth - point.X;
            double bottom = FileIconView.ActualHeight - point.Y;
            // MouseRect is a margin inside FileIconView, so a zero-size box at the press point has
            // left x, top y, right width-x and bottom height-y. Example: in an 800x600 view, a
            // press at (100,100) gives (100,100,700,500).
            dataSource.MouseRect = new System.Windows.Thickness(point.X, point.Y, right, bottom);
            dataSource.MouseStart = point;
            e.Handled = true;
        }

        /// <summary>
        /// Ends the box. When exactly one item was caught, its row gets focus so that keys such as
        /// F2 and Enter reach it.
        /// </summary>
        private void Page_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            if(dataSource.MouseRectShow == Visibility.Visible)
            {
                List<CloudFile> selectFile = dataSource.FileViewList.Where(n => n.Check == true).ToList();
                if(selectFile.Count == 1)
                {
                    (FileIconView.ItemContainerGenerator.ContainerFromItem(selectFile[0]) as System.Windows.Controls.ListViewItem).Focus();
                }
            }
            dataSource.MouseRectShow = Visibility.Hidden;
            e.Handled = true;
        }

        /// <summary>
        /// Grows the box between MouseStart and the pointer. Each branch handles one quadrant,
        /// putting the smaller X and Y into left and top and deriving right and bottom from the
        /// larger. Example: in an 800x600 view with start (100,100) and pointer (50,300), the
        /// fourth branch gives margin (50,100,700,300), a box from x 50 to 100 and from y 100 to
        /// 300.
        /// </summary>
        private void Page_MouseMove(Object sender, MouseEventArgs e)
        {
            if(dataSource.MouseRectShow == Visibility.Hidden)
            {
                e.Handled = true;
                return;
            }
            Point point = e.GetPosition(FileIconView);
            Point start = dataSource.MouseStart;

            if (point.X >= start.X && point.Y >= start.Y)
            {
                double right = FileIconView.ActualWidth - point.X;
                double bottom = FileIconView.ActualHeight - point.Y;
                dataSource.MouseRect = new System.Windows.Thickness(start.X, start.Y, right, bottom);
            }
            else if(point.X >= start.X && start.Y > point.Y)
            {
                double right = FileIconView.ActualWidth - point.X;
                double bottom = FileIconView.ActualHeight - start.Y;
                dataSource.MouseRect = new System.Windows.Thickness(start.X, point.Y, right, bottom);
            }
            else if (start.X > point.X && start.Y > point.Y)
            {
                double right = FileIconView.ActualWidth - start.X;
                double bottom = FileIconView.ActualHeight - start.Y;
                dataSource.MouseRect = new System.Windows.Thickness(point.X, point.Y, right, bottom);
            }
            else if (start.X > point.X && point.Y >= start.Y)
            {
                double right = FileIconView.ActualWidth - start.X;
                double bottom = FileIconView.ActualHeight - point.Y;
                dataSource.MouseRect = new System.Windows.Thickness(point.X, start.Y, right, bottom);
            }

            // The hit rectangle uses the margin's top-left corner and the pointer distances, which
            // is (50,100,50,200) in the example above. Each row with a container is checked
            // exactly when its layout slot overlaps the rectangle; rows without a container keep
            // their state.
            Rect rect = new Rect(dataSource.MouseRect.Left, dataSource.MouseRect.Top, Math.Abs(point.X - start.X), Math.Abs(point.Y - start.Y));
            foreach (CloudFile info in FileIconView.Items) 
            {
                if (FileIconView.ItemContainerGenerator.ContainerFromItem((object)info) is System.Windows.Controls.ListViewItem item)
                {
                    Rect itemRect = System.Windows.Controls.Primitives.LayoutInformation.GetLayoutSlot((System.Windows.FrameworkElement)item);
                    info.Check = itemRect.IntersectsWith(rect);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Leaving the page hides any box, so it does not stay visible when no button-up arrives.
        /// </summary>
        private void Page_MouseLeave(Object sender, MouseEventArgs e)
        {
            dataSource.MouseRectShow = Visibility.Hidden;
            e.Handled = true;
        }

        /// <summary>
        /// Works depth-first: it adds a folder's files, then recurses into its subfolders, all into
        /// the shared list. The count is tested after each folder's files are added, so the list
        /// can go past 50 before false is returned, and a false result passes straight up.
        /// </summary>
        private bool TraverseRoot(DirectoryInfo drive, List<string> files)
        {
            for (int i = 0; i < drive.GetFiles().Length; i++)
            {
                FileInfo file = drive.GetFiles()[i];
                files.Add(file.FullName);
            }
            if(files.Count > 50)
            {
                return false;
            }
            for (int i = 0; i < drive.GetDirectories().Length; i++)
            {
                DirectoryInfo dirs = drive.GetDirectories()[i];
                if (!TraverseRoot(dirs, files))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uploads files and folders dropped from the shell into CurPath, using the same expansion,
        /// 50-file limit and remote-folder mapping as Upload.
        /// </summary>
        private void FileIconView_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                return;
            }
            string[] dropfiles = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
            if (dropfiles == null)
            {
                return;
            }
            // A drop in which any path contains TempDirectory comes from this page's own drag-out
            // placeholders, and the whole drop is ignored.
            foreach (string filename in dropfiles)
            {
                if(filename.IndexOf("TempDirectory") != -1)
                {
                    return;//ignore drag in window file 
                }
            }
            List<string> dir = new List<string>();
            List<string> files = new List<string>();
            foreach (string path in dropfiles)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(path);
                    // Folder paths never reach the Add below the if, because both of the folder
                    // branch's exits leave the iteration; only file paths are added there.
                    if ((fileInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        dir.Add(path + "\\");
                        if (TraverseRoot(new DirectoryInfo(path), files))
                        {
                            continue;
                        }
                        break;
                    }
                    files.Add(path);
                }
                catch (System.Exception)
                {
                    MsgBox prompt = new MsgBox();
                    prompt.Owner = System.Windows.Application.Current.MainWindow;
                    prompt.SetContent("无法读取：" + path);
                    prompt.ShowDialog();
                }
            }

            if (files.Count > 50)
            {
                MsgBox prompt = new MsgBox();
                prompt.Owner = System.Windows.Application.Current.MainWindow;
                prompt.SetContent("最多同时上传50个文件");
                prompt.ShowDialog();
                ReportManager.Instance.ReportData(Convert.ToInt32(ReportManager.ReportType.eErr), "3");
                return;
            }

            foreach (string path in files)
            {
                string remoteDir = dataSource.CurPath;
                foreach (string dirname in dir)
                {
                    if (path.StartsWith(dirname))
                    {
                        int index = dirname.LastIndexOf("\\", dirname.Length - 2) + 1;
                        int end = path.LastIndexOf("\\", path.Length) - index + 1;
                        string tempPath = path.Substring(index, end);
                        tempPath = tempPath.Replace("\\", "/");
                        remoteDir = dataSource.CurPath + tempPath;
                        break;
                    }
                }
                dataSource.UploadFile(path, remoteDir);
            }
            return;
        }

        /// <summary>
        /// A right click on the file list opens the list menu for upload and new folder, placed 5
        /// pixels up and to the left of the pointer.
        /// </summary>
        private void FileIconView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(FileIconView);
            position = (e.Source as FrameworkElement).PointToScreen(position);
            FileListMenu menu = new FileListMenu();
            menu.ShowInTaskbar = false;
            menu.Left = position.X - 5;
            menu.Top = position.Y - 5;
            menu.uploadHandler += () => { Upload(sender, e); };
            menu.createHandler += () => { Create(sender, e); };
            menu.Show();
        }
        
    }
}
