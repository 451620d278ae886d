/*
 * Holds the update server settings, which can be built from or written back to a five-field
 * pipe-separated string, and derives the update URL from them. The static UpdaterRoot and
 * VersionFileName are shared, writable settings. The URL and the manifest load and save code read
 * them, so changing them affects every instance. WriteLog appends timestamped lines to a file for
 * each day.
 */
using System;
using System.IO;

namespace SoftUpdater.Core
{
    /// <summary>
    /// 版本管理器
    /// </summary>
    public class VersionBehavior
    {
        /// <summary>
        /// 更新根目录
        /// </summary>
        public static string UpdaterRoot = "UpdaterRoot";
        /// <summary>
        /// 版本文件名
        /// </summary>
        public static string VersionFileName = "FileVersion.txt";

        public VersionBehavior(string serverHost, int serverPort, string exeName, string serverLink, int updaterLevel = 1)
        {
            ServerHost = serverHost;
            ServerPort = serverPort;
            ExeName = exeName;
            ServerLink = serverLink;
            UpdaterLevel = updaterLevel;
        }
        /// <summary>
        /// 创建
        /// </summary>
        /// <param name="param">服务器|端口|执行文件名|更新地址前缀|更新方式</param>
        /// <returns></returns>
        public static VersionBehavior CreateVersionBehavior(string param)
        {
            if (string.IsNullOrEmpty(param))
            {
                return null;
            }
            // The fields are host|port|exe|link|level, and any fields past the fifth are ignored.
            // An unparseable port falls back to 80 and an unparseable level falls back to 1, while
            // the text fields are kept as given.
            string[] args = param.Split('|');
            if (args == null || args.Length < 5)
            {
                return null;
            }
            string serverHost = args[0];
            int serverPort;
            if (!int.TryParse(args[1], out serverPort))
                serverPort = 80;
            string exeName = args[2];
            string serverLink = args[3];
            int updaterLevel;
            if (!int.TryParse(args[4], out updaterLevel))
                updaterLevel = 1;
            return new VersionBehavior(serverHost, serverPort, exeName, serverLink, updaterLevel);
        }

        /// <summary>
        ///  执行文件名
        /// </summary>
        public string ExeName { private set; get; }
        /// <summary>
        /// 服务器域名或IP
        /// </summary>
        public string ServerHost { private set; get; }
        /// <summary>
        /// 服务器更新地址前缀
        /// </summary>
        public string ServerLink { private set; get; }
        /// <summary>
        /// 服务器端口
        /// </summary>
        public int ServerPort { private set; get; }

        /// <summary>
        /// 全部地址
        /// </summary>
        public string Url
        {
            get
            {
                return string.Format("http://{0}:{1}/Service/{2}/{3}/", ServerHost, ServerPort, UpdaterRoot, ServerLink);
            }
        }

        /// <summary>
        ///    更新方式 1 用启动登录时内置更新地址
        ///             2 用客户端保存的服务器地址
        ///             3 不强制更新
        /// </summary>
        public int UpdaterLevel { private set; get; }

        public override string ToString()
        {
            // Uses the same field order as CreateVersionBehavior, so settings with no '|' in their
            // text fields parse back unchanged.
            return string.Format("{0}|{1}|{2}|{3}|{4}", ServerHost, ServerPort, ExeName, ServerLink, UpdaterLevel);
        }

        public static void WriteLog(string msg)
        {
            // The relative directory resolves against the process's current working directory and
            // is created on first use.
            string dir = "LogFiles";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            string file = System.IO.Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // The file is opened in append mode, so each day's file accumulates lines, and each
            // line starts with a timestamp to the second.
            StreamWriter sw = new StreamWriter(file, true);
            sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + msg);
            sw.Close();
        }
    }
}
