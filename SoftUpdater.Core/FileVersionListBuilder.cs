/*
 * Produces FileVersionList manifests from three sources: a disk scan that hashes every file under
 * a root, the version file saved under a local root, and the version file downloaded over HTTP.
 * The scan reports progress through events in a fixed order. MaxValueGet fires once with the total
 * file count, FileGet fires after each file that is recorded, and BuildOk fires with the finished
 * list before it is returned. Both loaders parse lines with FileVersion.CreateFileVersion and
 * silently drop any line it rejects.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace SoftUpdater.Core
{
    /// <summary>
    /// 文件版本集合构建者
    /// </summary>
    public class FileVersionListBuilder
    {
        public event Action<int> MaxValueGet;
        public event Action<String> FileGet;
        public event Action<FileVersionList> BuildOk;
        /// <summary>
        /// Names and extensions are compared in lower case, so "SoftUpdater2.EXE" and "Data.DB" are
        /// skipped as well.
        /// </summary>
        private static readonly string[] noDownloadFileExts = new string[] { ".db", ".pdb" };
        private static readonly string[] noDownloadFiles = new string[] { "softupdater2.exe", "lastlogin.config" };
        /// <summary>
        /// 扫描指定目录下的版本信息
        /// </summary>
        /// <param name="rootPath"></param>
        /// <returns></returns>
        public FileVersionList Build(string rootPath)
        {
            MD5 md5 = MD5.Create();
            string[] files = Directory.GetFiles(rootPath, "*.*", SearchOption.AllDirectories);
            //文件扫描
            if (MaxValueGet != null)
            {
                // The count includes files that are skipped later, so FileGet may fire fewer times
                // than this value.
                MaxValueGet.Invoke(files.Length);
            }
            FileVersionList fileVersionList = new FileVersionList(rootPath);
            foreach (var file in files)
            {
                FileVersion fileVersion = new FileVersion();
                //文件名
                fileVersion.FileName = Path.GetFileName(file);
                
                // 是否为忽略更新的文件
                if (string.IsNullOrEmpty(fileVersion.FileName) 
                    || noDownloadFiles.Contains(fileVersion.FileName.ToLower()))
                    continue;

                // 是否为忽略更新的后缀
                var fileExt = Path.GetExtension(fileVersion.FileName.ToLower());
                if (!string.IsNullOrEmpty(fileExt) &&
                    noDownloadFileExts.Contains(fileExt))
                    continue;

                // Stripping the root leaves the relative directory with its leading separator. For
                // example, root "C:\App" and file "C:\App\sub\a.dll" give "\sub", while files
                // directly in the root get an empty path.
                fileVersion.PathName = Path.GetDirectoryName(file).Replace(rootPath.TrimEnd('\\', '/'), "");

                FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
                byte[] values = md5.ComputeHash(fs);
                fs.Close();
                string hashValue = "";
                // Each hash byte becomes two lower-case hex digits, which gives a 32-character MD5
                // string.
                for (int i = 0; i < values.Length; i++)
                {
                    hashValue += values[i].ToString("x2");
                }
                fileVersion.Md5 = hashValue;
                fileVersionList.List.Add(fileVersion);
                //文件扫描
                if (FileGet != null)
                {
                    FileGet.Invoke(file);
                }
            }
            //构建
            if (BuildOk != null)
            {
                BuildOk.Invoke(fileVersionList);
            }
            return fileVersionList;
        }

        /// <summary>
        /// 加载本地版本文件
        /// </summary>
        /// <param name="rootPath"></param>
        /// <returns></returns>
        public FileVersionList LoadLocal(string rootPath)
        {
            FileVersionList l = new FileVersionList(rootPath);
            string ff = Path.Combine(rootPath, VersionBehavior.VersionFileName);
            
            if (!File.Exists(ff))
            {
                // A root without a version file yields an empty list rather than an error.
                return l;
            }
            string[] lines = File.ReadAllLines(ff);

            foreach (var line in lines)
            {
                FileVersion fv = FileVersion.CreateFileVersion(line);
                if (fv != null)
                {
                    l.List.Add(fv);
                }
            }
            return l;
        }

        /// <summary>
        /// 加载服务器端版本信息
        /// </summary>
        /// <param name="serverUrl"></param>
        /// <returns></returns>
        public FileVersionList LoadServer(string serverUrl)
        {           
            // The full file URL becomes the root path of the returned list.
            serverUrl += "/"+VersionBehavior.VersionFileName;
            FileVersionList l = new FileVersionList(serverUrl);
            using (WebClient http = new WebClient())
            {
                byte[] bytes = null;
                try
                {
                    bytes = http.DownloadData(serverUrl);
                    var ss = Encoding.UTF8.GetString(bytes);
                    // The text is decoded as UTF-8, and entries are split on CRLF, as Save writes
                    // them. Empty lines are discarded.
                    var lines = ss.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var line in lines)
                    {
                        if (string.IsNullOrEmpty(line))
                        {
                            continue;
                        }
                        FileVersion fv = FileVersion.CreateFileVersion(line);
                        if (fv != null)
                        {
                            l.List.Add(fv);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Download and parse failures propagate to the caller, and no partial list is
                    // returned.
                    throw e;
                }
            }
            
            return l;
        }

        /// <summary>
        /// Returns a list with no entries. A null or empty root throws ArgumentException from the
        /// FileVersionList constructor.
        /// </summary>
        public FileVersionList Empty(string rootPath)
        {
            return new FileVersionList(rootPath);
        }

    }

}
