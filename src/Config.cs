/*
 * Holds the tool paths and file-name pattern, which stay null until ReadConfig fills them from
 * appSettings.
 */
using System.Configuration;

namespace YeAndroidDbSyner
{
    public class Config
    {
        public string AaptPath { get; set; }

        public string KeytoolPath { get; set; }

        public string NewFileNamePattern { get; set; }

        /// <summary>
        /// 从程序自己的 .exe.config 的 appSettings 读取配置。
        /// </summary>
        public void ReadConfig()
        {
            // A key absent from appSettings yields null, so callers must handle a null path or
            // pattern.
            AaptPath = ConfigurationManager.AppSettings["AaptPath"];
            KeytoolPath = ConfigurationManager.AppSettings["KeytoolPath"];
            NewFileNamePattern = ConfigurationManager.AppSettings["NewFileNamePattern"];
        }
    }
}
