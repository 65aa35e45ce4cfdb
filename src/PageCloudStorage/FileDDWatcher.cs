/*
 * Finds where a drag-and-drop download landed by watching for placeholder names that appear
 * outside the temp staging folder. StartWatcher records the names already in %TEMP%\TempDirectory
 * and puts a recursive watcher on every ready fixed drive. Note runs on watcher threads and either
 * adds newly staged names or records matching paths found elsewhere. StopWatcher waits up to the
 * given number of seconds for a first match and then disposes the watchers, after which
 * GetTempFilePath returns the paths found. The sync lock guards names and found across these
 * threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace AppCenter.PageCloudStorage
{
    /// <summary>
    /// 拖拽下载的落点侦测：拖出去的是 %TEMP%\TempDirectory 里的占位文件，
    /// 拖拽期间监视所有本地磁盘，记下这些占位文件名在临时目录之外的哪里出现，据此得到用户放下的目录。
    /// </summary>
    public class FileDDWatcher
    {
        /// <summary>
        /// There is a single shared instance, and starting again disposes the previous watchers
        /// first.
        /// </summary>
        private static readonly FileDDWatcher instance = new FileDDWatcher();
        private readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
        private readonly List<string> found = new List<string>();
        private readonly object sync = new object();
        private string tempDirectory;
        private HashSet<string> names;
        private int waitSeconds;

        public static FileDDWatcher Instance
        {
            get
            {
                return instance;
            }
        }

        /// <param name="seconds">放下后最多再等多少秒，让资源管理器完成移动、监视器报出事件。</param>
        public void StartWatcher(int seconds)
        {
            // Any watchers left over from an earlier drag are disposed before starting again.
            StopWatchers();
            waitSeconds = seconds;
            tempDirectory = Path.Combine(Path.GetTempPath(), "TempDirectory");
            lock (sync)
            {
                // Names compare case-insensitively, as Windows file names do. A missing temp
                // folder starts the set empty, and Note fills it as placeholders are created.
                names = new HashSet<string>(Directory.Exists(tempDirectory)
                    ? Directory.GetFileSystemEntries(tempDirectory).Select(Path.GetFileName)
                    : Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
                found.Clear();
            }
            // Only fixed drives that are ready are watched, so drops onto other drive types are
            // not detected.
            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady))
            {
                try
                {
                    // Only name changes are reported, which covers a file or folder appearing
                    // through creation, move or rename. A failure on one drive is logged, and the
                    // remaining drives are still watched.
                    FileSystemWatcher watcher = new FileSystemWatcher(drive.RootDirectory.FullName)
                    {
                        IncludeSubdirectories = true,
                        NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                    };
                    watcher.Created += (s, e) => Note(e.FullPath);
                    watcher.Renamed += (s, e) => Note(e.FullPath);
                    watcher.EnableRaisingEvents = true;
                    watchers.Add(watcher);
                }
                catch (Exception ex)
                {
                    AppCenter.Log.LogHelper.Info("FileDDWatcher " + drive.Name + ":" + ex.Message);
                }
            }
        }

        public void StopWatcher()
        {
            // 资源管理器的移动可能在 DoDragDrop 返回后才完成，先等一会儿再停。
            DateTime until = DateTime.Now.AddSeconds(waitSeconds);
            // The loop polls every 50 ms and exits on the first found path, or otherwise after
            // waitSeconds. The calling thread is blocked for that time.
            while (DateTime.Now < until)
            {
                lock (sync)
                {
                    if (found.Count > 0)
                    {
                        break;
                    }
                }
                Thread.Sleep(50);
            }
            StopWatchers();
        }

        /// <summary>占位文件在临时目录之外出现的完整路径。</summary>
        public string[] GetTempFilePath()
        {
            lock (sync)
            {
                // A copy is returned so the caller's array does not change while watcher threads
                // are still adding to found.
                return found.ToArray();
            }
        }

        /// <summary>
        /// 临时目录里新建的名字记为占位文件；其他位置出现同名文件或目录，即为放下的位置。
        /// </summary>
        private void Note(string fullPath)
        {
            string name = Path.GetFileName(fullPath);
            lock (sync)
            {
                // 按目录名比较：GetTempPath 可能是 8.3 短路径，而监视器报的是长路径。
                if (string.Equals(Path.GetFileName(Path.GetDirectoryName(fullPath)), "TempDirectory", StringComparison.OrdinalIgnoreCase))
                {
                    // A new name in any folder named TempDirectory counts as a placeholder, so
                    // names staged after StartWatcher are still recognized.
                    names.Add(name);
                }
                else if (names.Contains(name) && fullPath.IndexOf("\\TempDirectory\\", StringComparison.OrdinalIgnoreCase) == -1)
                {
                    // Matching is by file name only, so one drop can record several paths if the
                    // same name appears elsewhere on a watched drive.
                    found.Add(fullPath);
                }
            }
        }

        private void StopWatchers()
        {
            // Disposing stops the events, and clearing the list lets a later StartWatcher build a
            // fresh set.
            watchers.ForEach(w => w.Dispose());
            watchers.Clear();
        }
    }
}
