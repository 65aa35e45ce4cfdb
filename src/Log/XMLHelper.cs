/*
 * ReadXml reads no file and only sets log retention to one day; any exception is logged as an
 * error through LogHelper.log.
 */
using System;

namespace AppCenter.Log
{
    /// <summary>
    /// XML读取类
    /// </summary>
    public static class XMLHelper
    {
        /// <summary>
        /// XML读取
        /// </summary>
        public static void ReadXml()
        {
            try
            {
                Parameter.LogFileExistDay = 1;
            }
            catch (Exception ex)
            {
                LogHelper.log.Error(string.Format("XML文件读取失败。{0}", ex));
            }
        }
    }
}
