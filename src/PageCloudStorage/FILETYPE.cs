namespace AppCenter.PageCloudStorage
{
    /// <summary>
    /// 文件类型
    /// </summary>
    public enum FILETYPE
    {
        /// <summary>
        /// 文件夹
        /// </summary>
        FOLDER,
        /// <summary>
        /// ppt文件
        /// </summary>
        PPT,
        /// <summary>
        /// doc文件
        /// </summary>
        DOC,
        /// <summary>
        /// excel文件
        /// </summary>
        EXCEL,
        /// <summary>
        /// 图片文件
        /// </summary>
        IMG,
        /// <summary>
        /// 文本文件
        /// </summary>
        TXT,
        /// <summary>
        /// 音频文件
        /// </summary>
        AUDIO,
        /// <summary>
        /// 视频文件
        /// </summary>
        VIDEO,
        /// <summary>
        /// zip文件
        /// </summary>
        ZIP,
        /// <summary>
        /// exe文件
        /// </summary>
        EXE,
        /// <summary>
        /// 未知文件
        /// </summary>
        UNKNOWN
    }
}
