/*
 * Builds the list of files for a patch from a project's root directory: recent `.dll`, `.exe` and
 * optionally `.pdb` files from the app export directory, recent `.xml` files from its ConfigFile
 * subfolder, and every `.sql` file under the date-named subfolders of the database script
 * directory whose date lies inside the SQL window. Each kept file becomes a PatchFileInfo holding
 * its name, full path and a target directory. The target directory is the file's folder with the
 * root prefix replaced by ExeName, ExeName\ConfigFile or "DB". The static constructor reads the
 * app settings once into static fields that every instance shares: excluded names, hour windows
 * and the PDB flag. Age checks compare against DateTime.Now, and a window of -1 turns them off.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;

namespace Pelvedex.PatchPack
{
    public class Project
    {
        public string Name { get; set; }

        private string exeName;
        public string ExeName
        {
            get
            {
                // An unset or empty value falls back to "U6", and the fallback is stored so later
                // reads return it; this name becomes the top target folder for app files.
                if (string.IsNullOrEmpty(exeName))
                    exeName = "U6";

                return exeName;
            }

            set
            {
                exeName = value;
            }
        }

        public string AbsoluteRootDirectory { get; set; }

        public string RelativeAppFilePath { get; set; } = "ExportPath";

        public string RelativeDbFilePath { get; set; } = "开发文档\\数据库脚本";

        /// <summary>
        /// Matched against the bare file name with List.Contains, so the comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        private static List<string> ExceptFiles = new List<string>() { "U.Memopad.dll" };

        /// <summary>
        /// Hours a .dll, .exe or .pdb may have been written before now and still be taken.
        /// </summary>
        private static int PatchTimeFrame_Dll = 1;

        /// <summary>
        /// Applied to the date in a folder's name rather than to file times; 720 hours is 30 days.
        /// </summary>
        private static int PatchTimeFrame_Sql = 720;

        private static int PatchTimeFrame_Xml = 720;

        private static bool Exclude_PDB = false;



        static Project()
        {
            var exceptFiles = ConfigurationManager.AppSettings["ExceptFiles"];

            if (!string.IsNullOrEmpty(exceptFiles))
            {
                // Entries are appended to the built-in list, so U.Memopad.dll stays excluded
                // whatever the setting holds; spaces around each name are trimmed.
                var arrFiles = exceptFiles.Split(new char[]{ ','}, StringSplitOptions.RemoveEmptyEntries);
                foreach (var file in arrFiles)
                {
                    if (!ExceptFiles.Contains(file.Trim()))
                        ExceptFiles.Add(file.Trim());
                }
            }

            // A setting that is missing or not a number keeps the field's initial value.
            int timeFrame;
            if (int.TryParse(ConfigurationManager.AppSettings["PatchTimeFrame_Dll"], out timeFrame))
                PatchTimeFrame_Dll = timeFrame;
            if (int.TryParse(ConfigurationManager.AppSettings["PatchTimeFrame_Sql"], out timeFrame))
                PatchTimeFrame_Sql = timeFrame;
            if (int.TryParse(ConfigurationManager.AppSettings["PatchTimeFrame_Xml"], out timeFrame))
                PatchTimeFrame_Xml = timeFrame;

            int exclude_PDB;
            // A failed parse leaves 0, so only the exact value 1 turns PDB exclusion on.
            int.TryParse(ConfigurationManager.AppSettings["Exclude_PDB"], out exclude_PDB);
            if (exclude_PDB == 1)
                Exclude_PDB = true;
        }

        public List<PatchFileInfo> GetAllPatchFiles()
        {
            List<PatchFileInfo> lstPatchFile = new List<PatchFileInfo>();

            // App files come before database files in the combined list.
            var lstAppPatchFile = GetAppPatchFiles();
            var lstDbPatchFile = GetDbPatchFiles();

            lstPatchFile.AddRange(lstAppPatchFile);
            lstPatchFile.AddRange(lstDbPatchFile);

            return lstPatchFile;           
        }

        public List<PatchFileInfo> GetAppPatchFiles()
        {
            List<PatchFileInfo> lstPatchFile = new List<PatchFileInfo>();

            //DLL\exe
            var appDirPath = Path.Combine(AbsoluteRootDirectory, RelativeAppFilePath);
            
            if (Directory.Exists(appDirPath))
            {
                // Only the top directory is searched, and the export directory itself maps to
                // ExeName.
                lstPatchFile.AddRange(GetValidPatchFile(appDirPath, "*.dll", SearchOption.TopDirectoryOnly, appDirPath, ExeName, PatchTimeFrame_Dll));
                lstPatchFile.AddRange(GetValidPatchFile(appDirPath, "*.exe", SearchOption.TopDirectoryOnly, appDirPath, ExeName, PatchTimeFrame_Dll));
              
                if(!Exclude_PDB)
                    lstPatchFile.AddRange(GetValidPatchFile(appDirPath, "*.pdb", SearchOption.TopDirectoryOnly, appDirPath, ExeName, PatchTimeFrame_Dll));
            }

            //xml
            var absoluteConfigPath = Path.Combine(AbsoluteRootDirectory, RelativeAppFilePath, "ConfigFile");
            if ( Directory.Exists(absoluteConfigPath))
            {                               
                // For example, with root C:\P and file C:\P\ExportPath\ConfigFile\a.xml, the
                // target directory becomes U6\ConfigFile.
                lstPatchFile.AddRange(GetValidPatchFile(absoluteConfigPath, "*.xml", SearchOption.TopDirectoryOnly, absoluteConfigPath, ExeName + "\\ConfigFile", PatchTimeFrame_Xml));
            }

            return lstPatchFile;
        }

        public List<PatchFileInfo> GetDbPatchFiles()
        {
            List<PatchFileInfo> lstPatchFile = new List<PatchFileInfo>();

            // The SQL window selects folders here, and the files inside are passed -1, so every
            // .sql in a kept folder and its subfolders is taken whatever its write time.
            var dbPath = GetDbPatchDirectory(PatchTimeFrame_Sql);
            String absoluteDbPath = Path.Combine(AbsoluteRootDirectory, RelativeDbFilePath);

            // Null means the database script directory does not exist.
            if (dbPath == null)
                return lstPatchFile;

            foreach(var dir in dbPath)
            {
                // Replacing the database root rather than the dated folder keeps the folder name
                // in the target, for example DB\<folder>\sub.
                lstPatchFile.AddRange(GetValidPatchFile(dir.FullName, "*.sql", SearchOption.AllDirectories, absoluteDbPath, "DB", -1));
            }

            return lstPatchFile;
        }

        private List<DirectoryInfo> GetDbPatchDirectory(int hours)
        {
            var absoluteDBpath = Path.Combine(AbsoluteRootDirectory, RelativeDbFilePath);
            if (!Directory.Exists(absoluteDBpath))
                return null;

            // Only immediate subfolders are checked against a date.
            var arrDbDirectory = Directory.GetDirectories(absoluteDBpath);
            var lstDirInfo = new List<DirectoryInfo>();

            foreach (var d in arrDbDirectory)
            {
                var dirInfo = new DirectoryInfo(d);
                // A name matching no format yields DateTime.MinValue, which lies far outside any
                // positive window, so that folder is skipped.
                var dirDate = ParseToDateTime(dirInfo.Name);

                if (!IsValid(dirDate, hours))
                {
                    continue;
                }

                lstDirInfo.Add(dirInfo);
            }

            return lstDirInfo;
        }

        private List<PatchFileInfo> GetValidPatchFile(string directoryPath, string searchPattern, SearchOption searchOption, string oldPath, string newPath, double hours)
        {
            string[] files = Directory.GetFiles(directoryPath, searchPattern, searchOption);
            return GetValidPatchFile(files, oldPath, newPath, hours);
        }

        private List<PatchFileInfo> GetValidPatchFile(string[] files, string oldPath, string newPath, double hours)
        {
            List<PatchFileInfo> lstValidFile = new List<PatchFileInfo>();

            if (files == null || files.Length == 0)
                return lstValidFile;

            foreach (var file in files)
            {
                // Skips files that vanished between listing and processing.
                if (!File.Exists(file))
                {
                    continue;
                }

                var fileInfo = new FileInfo(file);

                if (ExceptFiles.Contains(fileInfo.Name))
                {
                    continue;
                }

                if (!IsValid(fileInfo.LastWriteTime, hours))
                {
                    continue;
                }

                // Every occurrence of oldPath is replaced, case-sensitively; a folder that does
                // not contain it is kept unchanged.
                var directoryPath = fileInfo.Directory.FullName.Replace(oldPath, newPath);
                var patchFile = new PatchFileInfo(fileInfo.Name, fileInfo.FullName, directoryPath);

                lstValidFile.Add(patchFile);
            }

            return lstValidFile;
        }

        private bool IsValid(DateTime dateTime, double hours)
        {
            // -1 disables the age check.
            if (hours == -1)
                return true;

            // The boundary counts as valid. For example, a file written at 10:00 with a 1-hour
            // window is kept at 10:59 and at 11:00, but not at 11:01.
            return dateTime.AddHours(hours) >= DateTime.Now;
        }

        private double GetMonthSeconds()
        {
            var dt = DateTime.Now;
            return (dt - dt.AddMonths(-1)).TotalSeconds;
        }

        private DateTime ParseToDateTime(string strTime)
        {
            var result = DateTime.MinValue;

            if (string.IsNullOrEmpty(strTime))
                return result;

            string[] formats = { "yyyy-MM-dd", "yyyy-M-dd", "yyyy-M-d", "yyyy/MM/dd", "yyyy/M/dd", "yyyy/M/d", "yyyy_MM_dd", "yyyy_M_dd", "yyyy_M_d" };
            // A failed parse leaves result as DateTime.MinValue, because TryParseExact sets it to
            // that on failure.
            DateTime.TryParseExact(strTime, formats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out result);

            return result;
        }
    }
}
