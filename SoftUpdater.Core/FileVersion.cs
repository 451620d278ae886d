/*
 * Models one entry of an update manifest as a directory, file name and MD5 triple, plus a list of
 * such entries tied to a root path. Entries travel as pipe-separated lines. ToString writes
 * "path|file|md5", and Save joins these with CRLF into the version file under the root.
 * CreateFileVersion parses such a line back and refuses entries whose path could leave the root.
 * Both Equals methods compare by field values, and the list version ignores order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;


namespace SoftUpdater.Core
{
    /// <summary>
    /// 文件版本信息
    /// </summary>
    public class FileVersion
    {
        /// <summary>
        /// 文件路径
        /// </summary>
        public string PathName;
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName;
        /// <summary>
        /// 文件MD5码
        /// </summary>
        public string Md5;

        /// <summary>
        /// Returns null for null or empty text, for fewer than three pipe-separated fields, or when
        /// the path check fails. Fields past the third are ignored, and the MD5 is kept as written.
        /// </summary>
        public static FileVersion CreateFileVersion(string obj)
        {
            if (string.IsNullOrEmpty(obj))
            {
                return null;
            }
            string[] data = obj.Split('|');
            if (data.Length < 3)
            {
                return null;
            }
            // Backslashes become slashes before the check, so "\sub\bin" yields "/sub/bin". An
            // empty first field gives an empty path, which stands for the root itself.
            string pathName = string.IsNullOrEmpty(data[0]) ? "" : data[0].Replace('\\', '/').Trim();
            string fileName = data[1].Trim();
            if (!IsRelativeEntry(pathName, fileName))
            {
                return null;
            }
            return new FileVersion()
            {
                PathName = pathName,
                FileName = fileName,
                Md5 = data[2].Trim(),
            };
        }

        private static bool IsRelativeEntry(string pathName, string fileName)
        {
            if (fileName.Length == 0 || fileName == "." || fileName == ".."
                || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }
            // A colon rejects drive-qualified paths such as "C:/x", and a leading "//" rejects
            // network paths. A single leading slash, as Build produces, is accepted.
            if (pathName.IndexOf(':') >= 0 || pathName.StartsWith("//"))
            {
                return false;
            }
            // Each segment is trimmed before the comparison, so "a/ .. /b" is rejected as well as
            // "a/../b".
            foreach (var part in pathName.Split('/'))
            {
                if (part.Trim() == "..")
                {
                    return false;
                }
            }
            return true;
        }

         public virtual bool Equals(FileVersion obj)
        {
            if (this == null || obj == null
              || obj.Md5 != Md5
              || obj.FileName != FileName
              || obj.PathName != PathName)
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return string.Format("{0}|{1}|{2}", PathName, FileName, Md5);
        }      
    }

    /// <summary>
    /// 文件版本信息集
    /// </summary>
    public class FileVersionList
    {
        protected readonly string rootPath;
        protected readonly List<FileVersion> list = new List<FileVersion>();

        public FileVersionList(string rootPath)
        {
            this.rootPath = rootPath;
            if (string.IsNullOrEmpty(this.rootPath))
            {
                throw new ArgumentException("不正确的地址");
            }
        }

        /// <summary>
        /// 文件版本列表
        /// </summary>
        public List<FileVersion> List
        {
            get
            {
                return list;
            }
        }

        public void Clear()
        {
            list.Clear();
        }
        /// <summary>
        /// Overwrites any existing version file. The CRLF separator matches the split used when the
        /// server copy is read.
        /// </summary>
        public void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var file in List)
            {
                sb.Append(file.ToString()).Append("\r\n");
            }
            string filename = Path.Combine(rootPath, VersionBehavior.VersionFileName);
            File.WriteAllText(filename, sb.ToString());
        }

        /// <summary>
        /// Order does not matter here. The counts must match, and then every entry of obj must
        /// equal some entry here on path, name and MD5. Two empty lists compare equal.
        /// </summary>
        public virtual bool Equals(FileVersionList obj)
        {
            bool result = true;
            if (obj == null || obj.list == null || List.Count != obj.List.Count)
            {
                return false;
            }
            foreach (var file1 in obj.List)
            {
                result = false;
                foreach (var file2 in List)
                {
                    if (file1.PathName == file2.PathName
                        && file1.FileName == file2.FileName
                        && file1.Md5 == file2.Md5)
                    {
                        result = true;
                        break;
                    }
                }
                if (!result)
                    break;
            }
            return result;
        }
    }
}
