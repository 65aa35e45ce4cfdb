/*
 * Wraps a multi-select open-file dialog. Callers call Open, then read the outcome in Ret and the
 * chosen files in Path.
 */
using System;
using Microsoft.Win32;

namespace AppCenter.PageCloudStorage
{
    /// <summary>
    /// 上传用的多选文件对话框。
    /// </summary>
    public class FileSelect
    {
        /// <summary>一次上传最多的文件数。</summary>
        public const int MaxFiles = 50;

        /// <summary>0 已选择，1 取消，2 选择的文件超过 50 个，3 对话框异常。</summary>
        public int Ret { get; private set; }

        public string[] Path { get; private set; } = new string[0];

        public void Open()
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog
                {
                    Multiselect = true,
                    Title = "上传文件"
                };
                if (dialog.ShowDialog() != true)
                {
                    // On cancel Path is left unchanged, so a second Open can leave the previous
                    // selection in place.
                    Ret = 1;
                    return;
                }
                Path = dialog.FileNames;
                // With 51 files Ret becomes 2, yet Path still holds all 51, so callers must check
                // Ret before using Path.
                Ret = Path.Length > MaxFiles ? 2 : 0;
            }
            catch (Exception ex)
            {
                // Any exception from the dialog is logged and reported as Ret 3, and Path keeps
                // its earlier value.
                AppCenter.Log.LogHelper.Info("FileSelect:" + ex.ToString());
                Ret = 3;
            }
        }
    }
}
