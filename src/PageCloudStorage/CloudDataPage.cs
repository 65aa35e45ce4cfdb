/*
 * Backs the cloud storage page against an S3-compatible bucket. Init reads the connection settings
 * and builds the client, Flush lists every object into the cached FileList, and FlushFileList
 * filters that cache into FileViewList for the current folder or the active search. Copy, delete
 * and folder creation call the service and then reload the cache with Flush. Uploads and downloads
 * are WorkFile entries run by async void methods, and their progress returns to the UI through the
 * dispatcher captured at construction. The shared State field lets Stop, the delete methods,
 * Finish, Fail and Progress agree on whether a transfer still counts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace AppCenter.PageCloudStorage
{
    /// <summary>
    /// 云盘页的数据：远端文件列表、上传/下载队列与页面状态。
    /// 远端是 S3 兼容的对象存储："/" 为根，目录路径以 "/" 结尾（"/a/b/"），对象键即路径去掉开头的 "/"；
    /// 目录以 "a/b/" 这样的空对象作标记，只作为键前缀出现的目录同样列出。
    /// 连接参数取自程序目录下的 CloudStorage.ini。
    /// </summary>
    public class CloudDataPage : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// These are the page's tabs: file browser, download queue, upload queue and finished list.
        /// DownFile switches to DOWN.
        /// </summary>
        public enum STORAGEINDEX
        {
            FILE,
            DOWN,
            UPLOAD,
            FINISH
        }

        public enum FILESHOWTYPE
        {
            ICON,
            LIST
        }

        /// <summary>创建在界面线程上，后台传输的进度都经它回到界面线程。</summary>
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// The client is created in Init, and initialized turns true only once it has been built.
        /// </summary>
        private AmazonS3Client client;
        private string bucket;
        private bool initialized;
        /// <summary>null 为存储的原始顺序；第一次排序按名称升序，再次排序反转。</summary>
        private bool? sortAscending;
        /// <summary>
        /// This is a separate sort toggle for search results, so sorting a search leaves the folder
        /// view's order unchanged.
        /// </summary>
        private bool? searchSortAscending;
        /// <summary>
        /// Search sets this, and it is kept after leaving search. FlushFileList reads it only while
        /// searchState is true.
        /// </summary>
        private string searchPath;
        private string searchKeyword;

        private STORAGEINDEX pageIndex;
        private FILESHOWTYPE listType;
        /// <summary>
        /// Folder paths here end in "/", like the values Parent returns. FlushFileList compares
        /// them with plain equality, so a path without the trailing slash would match no children.
        /// </summary>
        private string curPath = "/";
        private bool searchState;
        private bool fileListCheck;
        private int spacing;
        private CloudFile selectFile;
        private Visibility mouseRectShow = Visibility.Hidden;
        private Thickness mouseRect;
        private Point mouseStart;
        /// <summary>
        /// This mirrors FinishFileList.Count, and Finish updates it after each completed transfer.
        /// </summary>
        private int doneFileCount;

        public ObservableCollection<NavigationName> CurPathList { get; } = new ObservableCollection<NavigationName>();
        /// <summary>存储里的全部文件和目录。</summary>
        public List<CloudFile> FileList { get; } = new List<CloudFile>();
        /// <summary>界面显示的列表：CurPath 的直接子项，或搜索结果。</summary>
        public ObservableCollection<CloudFile> FileViewList { get; } = new ObservableCollection<CloudFile>();
        /// <summary>
        /// These are the active transfers. Their counts feed SideState's task counters whenever an
        /// item is added or removed.
        /// </summary>
        public ObservableCollection<WorkFile> DownFileList { get; } = new ObservableCollection<WorkFile>();
        public ObservableCollection<WorkFile> UploadFileList { get; } = new ObservableCollection<WorkFile>();
        public ObservableCollection<CloudFile> FinishFileList { get; } = new ObservableCollection<CloudFile>();
        public SideButtonState SideState { get; } = new SideButtonState();

        public STORAGEINDEX PageIndex
        {
            get { return pageIndex; }
            set { pageIndex = value; OnPropertyChanged("PageIndex"); }
        }
        public FILESHOWTYPE ListType
        {
            get { return listType; }
            set { listType = value; OnPropertyChanged("ListType"); }
        }
        /// <summary>设置后按新路径重建显示列表。</summary>
        public string CurPath
        {
            get { return curPath; }
            // Changing the path rebuilds the view at once. While a search is active, the rebuild
            // still shows search results, because FlushFileList checks the search first.
            set { curPath = value; OnPropertyChanged("CurPath"); FlushFileList(); }
        }
        /// <summary>离开搜索时恢复为 CurPath 的子项。</summary>
        public bool SearchState
        {
            get { return searchState; }
            set
            {
                // Only the change from true to false triggers a refresh. Entering a search is done
                // by Search, which sets the field and rebuilds on its own.
                bool leaving = searchState && !value;
                searchState = value;
                OnPropertyChanged("SearchState");
                if (leaving)
                {
                    FlushFileList();
                }
            }
        }
        public bool FileListCheck
        {
            get { return fileListCheck; }
            set { fileListCheck = value; OnPropertyChanged("FileListCheck"); }
        }
        public int Spacing
        {
            get { return spacing; }
            set { spacing = value; OnPropertyChanged("Spacing"); }
        }
        public CloudFile SelectFile
        {
            get { return selectFile; }
            set { selectFile = value; OnPropertyChanged("SelectFile"); }
        }
        public Visibility MouseRectShow
        {
            get { return mouseRectShow; }
            set { mouseRectShow = value; OnPropertyChanged("MouseRectShow"); }
        }
        public Thickness MouseRect
        {
            get { return mouseRect; }
            set { mouseRect = value; OnPropertyChanged("MouseRect"); }
        }
        public Point MouseStart
        {
            get { return mouseStart; }
            set { mouseStart = value; OnPropertyChanged("MouseStart"); }
        }
        public int DoneFileCount
        {
            get { return doneFileCount; }
            set { doneFileCount = value; OnPropertyChanged("DoneFileCount"); }
        }

        /// <summary>
        /// 读取 CloudStorage.ini 的 [S3] 节，建立客户端并加载文件列表；列表加载失败只记日志，刷新时再试。
        /// </summary>
        public async Task Init()
        {
            try
            {
                // A missing ini file or missing keys give the defaults: an empty URL, bucket and
                // keys, and us-east-1 as the region.
                IniFiles ini = new IniFiles();
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudStorage.ini");
                string serviceUrl = ini.Read("S3", "ServiceURL", "", path);
                bucket = ini.Read("S3", "Bucket", "", path);
                // ForcePathStyle addresses the bucket as a path segment under ServiceURL rather
                // than as a subdomain.
                AmazonS3Config config = new AmazonS3Config
                {
                    ServiceURL = serviceUrl,
                    ForcePathStyle = true,
                    AuthenticationRegion = ini.Read("S3", "Region", "us-east-1", path)
                };
                client = new AmazonS3Client(new BasicAWSCredentials(ini.Read("S3", "AccessKey", "", path), ini.Read("S3", "SecretKey", "", path)), config);
                // This is set before the first listing, so CheckInit reports true even if Flush
                // fails, and a later refresh retries the listing.
                initialized = true;
                await Flush();
            }
            catch (Exception ex)
            {
                AppCenter.Log.LogHelper.Info("CloudDataPage Init:" + ex.ToString());
            }
        }

        public bool CheckInit()
        {
            return initialized;
        }

        /// <summary>从存储重新加载全部文件列表；失败时记日志，保留原列表，返回 false。</summary>
        public async Task<bool> Flush()
        {
            List<S3Object> objects;
            try
            {
                // An empty prefix lists the whole bucket, and ListObjects follows the continuation
                // tokens.
                objects = await ListObjects("");
            }
            catch (Exception ex)
            {
                AppCenter.Log.LogHelper.Info("Flush:" + ex.ToString());
                return false;
            }
            // The list is cleared only after the listing has succeeded, so a failed reload leaves
            // the previous list and view as they were.
            FileList.Clear();
            // This set removes duplicates. A folder implied by several keys, or also stored as its
            // own marker object, is added once, with the size and time of the first object that
            // produced it.
            HashSet<string> paths = new HashSet<string>();
            foreach (S3Object obj in objects)
            {
                string path = "/" + obj.Key;
                // 只作为前缀出现的上级目录也要列出
                foreach (string folder in FoldersBetween("/", path))
                {
                    // An implied folder gets size 0 and the timestamp of the object that first
                    // revealed it. A missing LastModified falls back to the current time.
                    AddEntry(paths, folder, 0, obj.LastModified ?? DateTime.Now);
                }
                // For a marker key such as "a/b/", the path ends in "/", so TypeOf classifies it
                // as a folder that carries the marker's size.
                AddEntry(paths, path, obj.Size ?? 0, obj.LastModified ?? DateTime.Now);
            }
            FlushFileList();
            return true;
        }

        /// <summary>按 CurPath（或当前搜索）重建显示列表，保留各项的勾选状态。</summary>
        public void FlushFileList()
        {
            // A search takes precedence over curPath. Until the first Search call, searchPath is
            // null, so the folder view is shown even if searchState is set.
            if (searchState && searchPath != null)
            {
                // This matches every descendant of searchPath, not only its direct children, using
                // a case-insensitive substring test on the name. IsUnder leaves out the search
                // folder itself.
                Show(Ordered(FileList.Where(f => IsUnder(f.Path, searchPath) && f.Name.IndexOf(searchKeyword, StringComparison.OrdinalIgnoreCase) != -1), searchSortAscending));
                return;
            }
            // Only direct children are shown: "/a/b.txt" and "/a/b/" both have Parent "/a/", while
            // "/a/b/c.txt" has Parent "/a/b/" and is left out.
            Show(Ordered(FileList.Where(f => Parent(f.Path) == curPath), sortAscending));
        }

        public void Sort()
        {
            // Both null and false become true, and true becomes false. The first click therefore
            // sorts ascending, and later clicks alternate.
            sortAscending = !(sortAscending ?? false);
            FlushFileList();
        }

        public void SortSearch()
        {
            searchSortAscending = !(searchSortAscending ?? false);
            FlushFileList();
        }

        public void CancelFileSelect()
        {
            // This clears every cached entry, not only the visible ones. FileViewList holds the
            // same CloudFile objects, so its items are cleared too.
            FileList.ForEach(f => f.Check = false);
            FileListCheck = false;
        }

        /// <summary>显示 path 之下名称含 keyword 的全部文件和目录。</summary>
        public void Search(string path, string keyword)
        {
            searchPath = path;
            searchKeyword = keyword;
            // This writes the field directly, bypassing the property setter, whose refresh runs
            // only when leaving a search.
            searchState = true;
            FlushFileList();
        }

        public long TotalSpace(List<string> paths)
        {
            // Only exact path matches are summed, and duplicate paths collapse in the set. A
            // folder path adds its own entry's size, not the size of its contents, and paths
            // missing from FileList add nothing.
            HashSet<string> set = new HashSet<string>(paths);
            return FileList.Where(f => set.Contains(f.Path)).Sum(f => f.Size);
        }

        /// <summary>目录 path 之下的全部路径，目录自身在内；列举失败时记日志，只返回目录自身。</summary>
        public async Task<List<string>> TraverseChildren(string path)
        {
            List<string> result = new List<string> { path };
            HashSet<string> seen = new HashSet<string> { path };
            List<S3Object> objects;
            try
            {
                // Substring(1) turns "/a/" into the prefix "a/". Because the prefix ends in "/", a
                // sibling such as "/ab/" is not listed.
                objects = await ListObjects(path.Substring(1));
            }
            catch (Exception ex)
            {
                AppCenter.Log.LogHelper.Info("TraverseChildren:" + ex.ToString());
                return result;
            }
            foreach (S3Object obj in objects)
            {
                string full = "/" + obj.Key;
                // Where(seen.Add) keeps only paths not yet returned, because Add returns false for
                // a duplicate. Intermediate folders come before the key, so parents come before
                // children. For "/a/" and the key "a/b/c.txt", this adds "/a/b/" and then
                // "/a/b/c.txt".
                result.AddRange(FoldersBetween(path, full).Concat(new[] { full }).Where(seen.Add));
            }
            return result;
        }

        /// <summary>逐项复制；目录路径在目标处建一个空的目录标记。</summary>
        public async Task CopyFile(List<string> from, List<string> to)
        {
            try
            {
                // from and to are parallel lists, and each to[i] is a full destination path. A
                // source folder gets only an empty marker at the destination, so its contents must
                // appear in the lists as separate entries to be copied.
                for (int i = 0; i < from.Count; i++)
                {
                    if (from[i].EndsWith("/"))
                    {
                        // An empty body under the destination key recreates the folder marker.
                        await client.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = to[i].Substring(1), ContentBody = "" });
                    }
                    else
                    {
                        // This is a server-side copy within the same bucket, so the file data is
                        // not downloaded.
                        await client.CopyObjectAsync(bucket, from[i].Substring(1), bucket, to[i].Substring(1));
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure stops the remaining items, but Flush still runs, so the view shows
                // whatever was copied before the error.
                AppCenter.Log.LogHelper.Info("CopyFile:" + ex.ToString());
            }
            await Flush();
        }

        public async Task DeleteFiles(List<string> paths)
        {
            try
            {
                // DeleteObjects 一次最多 1000 个键
                for (int i = 0; i < paths.Count; i += 1000)
                {
                    DeleteObjectsRequest request = new DeleteObjectsRequest
                    {
                        BucketName = bucket,
                        Objects = paths.Skip(i).Take(1000).Select(p => new KeyVersion { Key = p.Substring(1) }).ToList()
                    };
                    await client.DeleteObjectsAsync(request);
                }
            }
            catch (Exception ex)
            {
                AppCenter.Log.LogHelper.Info("DeleteFiles:" + ex.ToString());
            }
            await Flush();
        }

        /// <summary>在 CurPath 下新建「新建文件夹」，重名时依次加 (1)、(2)…</summary>
        public async Task CreateFolder()
        {
            string name = "新建文件夹";
            // This checks only the cached list. If "新建文件夹/" and "新建文件夹(1)/" both exist, the loop
            // stops at "新建文件夹(2)".
            for (int i = 1; FileList.Any(f => f.Path == curPath + name + "/"); i++)
            {
                name = "新建文件夹(" + i + ")";
            }
            try
            {
                await client.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = (curPath + name + "/").Substring(1), ContentBody = "" });
            }
            catch (Exception ex)
            {
                AppCenter.Log.LogHelper.Info("CreateFolder:" + ex.ToString());
            }
            await Flush();
        }

        /// <summary>把本地文件上传到远端目录 remoteDir（以 "/" 结尾）。</summary>
        public void UploadFile(string localPath, string remoteDir)
        {
            // The remote path is remoteDir plus the local file name, so remoteDir needs its
            // trailing "/". The size is read from disk up front, and this throws if the local file
            // is missing.
            WorkFile info = NewWork(localPath, remoteDir + Path.GetFileName(localPath), new FileInfo(localPath).Length);
            UploadFileList.Add(info);
            SideState.UploadTask = UploadFileList.Count;
            ReportManager.Instance.ReportData(Convert.ToInt32(ReportManager.ReportType.eStartUp), "");
            // RunUpload is async void: it returns at its first await and reports errors only
            // through Fail.
            RunUpload(info);
        }

        /// <param name="showList">菜单和对话框发起时为 true，切换到下载列表；拖拽到资源管理器时为 false。</param>
        public void DownFile(string localPath, string remotePath, bool showList)
        {
            string dir = Path.GetDirectoryName(localPath);
            // The folder is created first because a FileStream opened in Create mode does not
            // create missing directories.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            CloudFile remote = FileList.FirstOrDefault(f => f.Path == remotePath);
            // The size comes from the cached list, or 0 when the path is not cached. In that case
            // RunDownload takes the size from the response.
            WorkFile info = NewWork(localPath, remotePath, remote != null ? remote.Size : 0);
            DownFileList.Add(info);
            SideState.DownTask = DownFileList.Count;
            ReportManager.Instance.ReportData(Convert.ToInt32(ReportManager.ReportType.eStartDown), "");
            if (showList)
            {
                // PageIndex changes only when asked, so the page stays in place during a drag to
                // Explorer.
                PageIndex = STORAGEINDEX.DOWN;
            }
            RunDownload(info);
        }

        /// <summary>暂停：取消正在进行的传输，继续时由 Start 决定从哪里接着传。</summary>
        public void Stop(WorkFile info)
        {
            if (info.State != WorkFile.STATE.WORK)
            {
                return;
            }
            // State is set to STOP before Cancel. The resulting cancellation exception then finds
            // a non-WORK state in Fail and Progress, so neither overwrites the paused text.
            info.State = WorkFile.STATE.STOP;
            info.Token.Cancel();
            info.SpeedStr = "已暂停";
        }

        /// <summary>继续：下载用范围请求从 StopPos 续传，上传从头重传。</summary>
        public void Start(WorkFile info)
        {
            if (info.State != WorkFile.STATE.STOP)
            {
                return;
            }
            info.State = WorkFile.STATE.WORK;
            // A fresh token source replaces the cancelled one, and a new stopwatch restarts the
            // speed measurement.
            info.Token = new CancellationTokenSource();
            info.Watch = Stopwatch.StartNew();
            if (DownFileList.Contains(info))
            {
                // 以本地文件实际写入的长度为准续传
                info.StopPos = File.Exists(info.LocalPath) ? new FileInfo(info.LocalPath).Length : 0;
                RunDownload(info);
            }
            else
            {
                // RunUpload resets StopPos to 0 and sends the whole file again.
                RunUpload(info);
            }
        }

        public void DeleteUploadFile(WorkFile info)
        {
            // DELETE is set before Cancel, so the pending run's Finish and Fail return early and
            // the removed item never reaches the finished list.
            info.State = WorkFile.STATE.DELETE;
            info.Token.Cancel();
            UploadFileList.Remove(info);
            SideState.UploadTask = UploadFileList.Count;
        }

        public void DeleteDownFile(WorkFile info)
        {
            // The partly written local file is left on disk.
            info.State = WorkFile.STATE.DELETE;
            info.Token.Cancel();
            DownFileList.Remove(info);
            SideState.DownTask = DownFileList.Count;
        }

        private async void RunUpload(WorkFile info)
        {
            // The token is captured once, so a later Start that replaces info.Token does not
            // affect this run.
            CancellationToken token = info.Token.Token;
            // StopPos is the baseline that Progress subtracts when computing speed. Uploads always
            // restart, so it is 0.
            info.StopPos = 0;
            Progress(info, 0);
            try
            {
                PutObjectRequest request = new PutObjectRequest
                {
                    BucketName = bucket,
                    Key = info.RemotePath.Substring(1),
                    FilePath = info.LocalPath
                };
                // The event can fire off the UI thread, so Progress is queued through the
                // dispatcher without blocking the transfer.
                request.StreamTransferProgress += (s, e) => dispatcher.BeginInvoke(new Action(() => Progress(info, e.TransferredBytes)));
                // Task.Run starts the request off the UI thread. Because RunUpload is called on
                // the UI thread, the code after the await resumes there.
                await Task.Run(() => client.PutObjectAsync(request, token), token);
                // The listing is reloaded before Finish, so the new object is already in FileList
                // when it shows up as finished.
                await Flush();
                Finish(info, UploadFileList, "上传完成", ReportManager.ReportType.eCompleteUp);
            }
            catch (Exception ex)
            {
                Fail(info, ex);
            }
        }

        private async void RunDownload(WorkFile info)
        {
            CancellationToken token = info.Token.Token;
            try
            {
                // pos starts at the resume offset and grows by each chunk written, so it ends as
                // the number of bytes on disk.
                long pos = info.StopPos;
                // The request is skipped when a resumed file already holds at least TotalSize
                // bytes; for example, StopPos 500 with TotalSize 500 goes straight to Finish. A
                // pos of 0 always downloads, including when the size is unknown and recorded as 0.
                if (pos == 0 || pos < info.TotalSize)
                {
                    GetObjectRequest request = new GetObjectRequest { BucketName = bucket, Key = info.RemotePath.Substring(1) };
                    if (pos > 0)
                    {
                        // ByteRange is inclusive at both ends: resuming at 300 of a 1000-byte
                        // object asks for bytes 300 through 999.
                        request.ByteRange = new ByteRange(pos, info.TotalSize - 1);
                    }
                    // The whole read loop runs on a pool thread. Cancelling the token aborts the
                    // read or write with an exception, which Fail ignores once State is no longer
                    // WORK.
                    await Task.Run(async () =>
                    {
                        // Append keeps the bytes already on disk when resuming, while Create
                        // truncates any existing file for a fresh download.
                        using (GetObjectResponse response = await client.GetObjectAsync(request, token))
                        using (FileStream file = new FileStream(info.LocalPath, pos > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                        {
                            // Only a full download takes the response length as the total, because
                            // a ranged response reports just the remaining bytes.
                            if (pos == 0 && response.ContentLength > 0)
                            {
                                // Invoke waits until the UI thread has set TotalSize, so later
                                // percentages use the new value.
                                dispatcher.Invoke(() => info.TotalSize = response.ContentLength);
                            }
                            // 81920 bytes is the same size as Stream.CopyTo's default buffer.
                            byte[] buffer = new byte[81920];
                            int read;
                            long lastReport = 0;
                            while ((read = await response.ResponseStream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                            {
                                await file.WriteAsync(buffer, 0, read, token);
                                pos += read;
                                // Progress is reported at most about every 200 ms of stopwatch
                                // time. The stopwatch runs from NewWork or Start, so the first
                                // chunk can already trigger a report.
                                if (info.Watch.ElapsedMilliseconds - lastReport > 200)
                                {
                                    lastReport = info.Watch.ElapsedMilliseconds;
                                    // pos is copied into a local so the queued lambda reports this
                                    // value rather than a later one.
                                    long done = pos;
                                    _ = dispatcher.BeginInvoke(new Action(() => Progress(info, done)));
                                }
                            }
                        }
                    }, token);
                }
                // This runs back on the UI thread after the await. It also reports the final count
                // when no request was needed.
                Progress(info, pos);
                Finish(info, DownFileList, "下载完成", ReportManager.ReportType.eCompleteDown);
            }
            catch (Exception ex)
            {
                Fail(info, ex);
            }
        }

        private WorkFile NewWork(string localPath, string remotePath, long size)
        {
            return new WorkFile
            {
                LocalPath = localPath,
                RemotePath = remotePath,
                Name = Path.GetFileName(localPath),
                Type = TypeOf(remotePath),
                TotalSize = size,
                State = WorkFile.STATE.WORK,
                Token = new CancellationTokenSource(),
                Watch = Stopwatch.StartNew()
            };
        }

        /// <summary>在界面线程上更新进度、速度与剩余时间。</summary>
        private void Progress(WorkFile info, long done)
        {
            // Updates that arrive after a pause, delete or failure are dropped, so a queued
            // BeginInvoke cannot overwrite the paused or failed text.
            if (info.State != WorkFile.STATE.WORK)
            {
                return;
            }
            info.WorkSize = done;
            // For example, 250 of 1000 bytes gives 25. An unknown total of 0 shows 0 percent.
            info.PercentDone = info.TotalSize > 0 ? (int)(done * 100 / info.TotalSize) : 0;
            double seconds = info.Watch.Elapsed.TotalSeconds;
            // Speed counts only the bytes moved in this run: resumed at 400 and now at 1000 after
            // 2 seconds gives 300 bytes per second.
            info.Speed = seconds > 0 ? (long)((done - info.StopPos) / seconds) : 0;
            info.SpeedStr = SizeText(info.Speed) + "/s";
            // Remaining seconds use integer division: 600 bytes left at 300 per second gives 2.
            info.LeftTime = info.Speed > 0 ? (info.TotalSize - done) / info.Speed : 0;
            info.LeftTimeStr = TimeSpan.FromSeconds(info.LeftTime).ToString(@"hh\:mm\:ss");
        }

        /// <summary>完成的任务离开队列，进入已完成列表。</summary>
        private void Finish(WorkFile info, ObservableCollection<WorkFile> list, string state, ReportManager.ReportType report)
        {
            // A transfer that was paused or deleted just before completing is not moved to the
            // finished list.
            if (info.State != WorkFile.STATE.WORK)
            {
                return;
            }
            list.Remove(info);
            // Both counters are refreshed because this method serves both queues.
            SideState.DownTask = DownFileList.Count;
            SideState.UploadTask = UploadFileList.Count;
            // The finished entry uses the current time, not the remote object's timestamp.
            CloudFile done = new CloudFile(info.RemotePath, info.TotalSize, DateTime.Now)
            {
                Name = info.Name,
                Type = info.Type,
                LocalPath = info.LocalPath,
                State = state
            };
            FinishFileList.Add(done);
            DoneFileCount = FinishFileList.Count;
            SideState.FinishTask++;
            ReportManager.Instance.ReportData(Convert.ToInt32(report), "");
        }

        /// <summary>暂停、删除引起的取消不算失败；其他错误记日志，任务停下等待重试。</summary>
        private void Fail(WorkFile info, Exception ex)
        {
            if (info.State != WorkFile.STATE.WORK)
            {
                return;
            }
            // Logging through LogHelper.Info also triggers its daily log cleanup.
            AppCenter.Log.LogHelper.Info("transfer " + info.RemotePath + ":" + ex.ToString());
            // STOP lets Start retry: downloads resume from the bytes already on disk, and uploads
            // restart from the beginning.
            info.State = WorkFile.STATE.STOP;
            info.SpeedStr = "失败";
        }

        private async Task<List<S3Object>> ListObjects(string prefix)
        {
            List<S3Object> result = new List<S3Object>();
            // Each call returns one page. The loop follows NextContinuationToken until IsTruncated
            // is no longer true, and treats null as the end.
            ListObjectsV2Request request = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix };
            ListObjectsV2Response response;
            do
            {
                response = await client.ListObjectsV2Async(request);
                if (response.S3Objects != null)
                {
                    result.AddRange(response.S3Objects);
                }
                request.ContinuationToken = response.NextContinuationToken;
            }
            while (response.IsTruncated == true);
            return result;
        }

        private void AddEntry(HashSet<string> paths, string path, long size, DateTime lastModified)
        {
            // HashSet.Add returns false for a path already present, so the first entry for each
            // path wins.
            if (!paths.Add(path))
            {
                return;
            }
            FileList.Add(new CloudFile(path, size, lastModified)
            {
                Name = NameOf(path),
                Type = TypeOf(path)
            });
        }

        private void Show(IEnumerable<CloudFile> files)
        {
            // The filter is evaluated once, before the view is cleared and refilled item by item.
            List<CloudFile> list = files.ToList();
            FileViewList.Clear();
            list.ForEach(FileViewList.Add);
        }

        private static IEnumerable<CloudFile> Ordered(IEnumerable<CloudFile> files, bool? ascending)
        {
            if (ascending == null)
            {
                return files;
            }
            // Folders sort before files in both directions, and only the name order flips. With
            // null, the order of FileList is kept.
            IOrderedEnumerable<CloudFile> folders = files.OrderBy(f => f.Type == FILETYPE.FOLDER ? 0 : 1);
            return ascending.Value
                ? folders.ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase)
                : folders.ThenByDescending(f => f.Name, StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>dir 与 path 之间的各级目录："/" 到 "/a/b/c.txt" 为 "/a/"、"/a/b/"，不含 path 自身。</summary>
        private static IEnumerable<string> FoldersBetween(string dir, string path)
        {
            // Scanning starts at dir.Length, which skips the slash that ends dir. It stops before
            // a slash in the last position, so a folder path is not returned as one of its own
            // parents.
            for (int i = path.IndexOf('/', dir.Length); i != -1 && i < path.Length - 1; i = path.IndexOf('/', i + 1))
            {
                yield return path.Substring(0, i + 1);
            }
        }

        private static bool IsUnder(string path, string dir)
        {
            // The length check excludes dir itself. The prefix test is ordinal and case-sensitive,
            // so "/a/" matches "/a/x" but not "/A/x".
            return path.Length > dir.Length && path.StartsWith(dir, StringComparison.Ordinal);
        }

        /// <summary>"/a/b/" 与 "/a/b.txt" 的上级都是 "/a/"。</summary>
        internal static string Parent(string path)
        {
            // Starting the search at Length - 2 skips a folder's trailing slash: "/a/b/" finds the
            // slash at index 2 and gives "/a/", and "/x" gives "/".
            return path.Substring(0, path.LastIndexOf('/', path.Length - 2) + 1);
        }

        private static string NameOf(string path)
        {
            // This strips the parent prefix and a folder's trailing slash, so "/a/b/" gives "b".
            return path.Substring(Parent(path).Length).TrimEnd('/');
        }

        private static FILETYPE TypeOf(string path)
        {
            if (path.EndsWith("/"))
            {
                return FILETYPE.FOLDER;
            }
            // The extension is lowered so the match ignores case. Unlisted or missing extensions
            // give UNKNOWN.
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".ppt": case ".pptx": return FILETYPE.PPT;
                case ".doc": case ".docx": return FILETYPE.DOC;
                case ".xls": case ".xlsx": case ".csv": return FILETYPE.EXCEL;
                case ".png": case ".jpg": case ".jpeg": case ".gif": case ".bmp": return FILETYPE.IMG;
                case ".txt": case ".log": case ".md": return FILETYPE.TXT;
                case ".mp3": case ".wav": case ".flac": case ".aac": return FILETYPE.AUDIO;
                case ".mp4": case ".avi": case ".mkv": case ".mov": case ".wmv": return FILETYPE.VIDEO;
                case ".zip": case ".rar": case ".7z": return FILETYPE.ZIP;
                case ".exe": case ".msi": return FILETYPE.EXE;
                default: return FILETYPE.UNKNOWN;
            }
        }

        private static string SizeText(long size)
        {
            // A throwaway CloudFile with an empty path is used only to reuse its size formatting.
            return new CloudFile("", size, DateTime.Now).SizeStr;
        }
    }
}
