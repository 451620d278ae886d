/*
 * Exercises patch listing against a temporary project tree, and the saved project list against the
 * project.json beside the test binary. The first test checks which application and SQL files are
 * picked and the folders they are listed under; the second checks saving, reading back, and
 * reading a bad, null or missing file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pelvedex.PatchPack;
using Xunit;

namespace Tests
{
    // App.config here: ExceptFiles "skip.dll, skip.xml", Exclude_PDB 1, no PatchTimeFrame_* keys.
    public class PatchPackTests
    {
        /// <summary>
        /// Creates the parent folders, writes the file and sets its write time, which the
        /// time-based selection depends on.
        /// </summary>
        private static string Touch(string path, DateTime lastWrite)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "x");
            File.SetLastWriteTime(path, lastWrite);
            return path;
        }

        [Fact]
        public void GetAllPatchFiles_ListsRecentAppFilesThenSqlInDatedFolders()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var project = new Project { Name = "demo", AbsoluteRootDirectory = root };
            var app = Path.Combine(root, "ExportPath");
            var db = Path.Combine(root, project.RelativeDbFilePath);
            var now = DateTime.Now;
            var today = now.ToString("yyyy-MM-dd");

            var newDll = Touch(Path.Combine(app, "new.dll"), now);
            // Expected to be left out: old.dll, written two hours ago; skip.dll and skip.xml,
            // named in ExceptFiles; app.pdb, under Exclude_PDB; and U.Memopad.dll.
            Touch(Path.Combine(app, "old.dll"), now.AddHours(-2));
            Touch(Path.Combine(app, "U.Memopad.dll"), now);
            Touch(Path.Combine(app, "skip.dll"), now);
            var exe = Touch(Path.Combine(app, "app.exe"), now);
            Touch(Path.Combine(app, "app.pdb"), now);
            var xml = Touch(Path.Combine(app, "ConfigFile", "c.xml"), now);
            Touch(Path.Combine(app, "ConfigFile", "skip.xml"), now);
            var sql = Touch(Path.Combine(db, today, "sub", "x.sql"), now);
            // Only the SQL file under today's dated folder is expected; a folder dated sixty days
            // back and one whose name is not a date yield nothing.
            Touch(Path.Combine(db, now.AddDays(-60).ToString("yyyy-MM-dd"), "old.sql"), now);
            Touch(Path.Combine(db, "notadate", "n.sql"), now);

            var files = project.GetAllPatchFiles();

            var expected = new[]
            {
                "U6|" + newDll, "U6|" + exe, "U6\\ConfigFile|" + xml,
                Path.Combine("DB", today, "sub") + "|" + sql,
            };
            Assert.Equal(expected, files.Select(f => f.DirectoryPath + "|" + f.FullName));

            // With the database folder gone, listing still succeeds and returns only the three
            // application files.
            Directory.Delete(db, true);
            Assert.Equal(3, project.GetAllPatchFiles().Count);
            Directory.Delete(root, true);
        }

        [Fact]
        public void ProjectList_SavedAndReadBack_EmptyWhenNull_ThrowsWhenUnreadable()
        {
            // Running this test overwrites and then deletes any project.json in that folder.
            var file = Path.Combine(Application.StartupPath, "project.json");

            Assert.True(ProjectHelp.Save(new Dictionary<string, Project>
            {
                { "a", new Project { Name = "a", AbsoluteRootDirectory = "/work/a", ExeName = "App" } },
            }));
            var project = ProjectHelp.Read()["a"];
            Assert.Equal(new[] { "a", "/work/a", "App" }, new[] { project.Name, project.AbsoluteRootDirectory, project.ExeName });

            File.WriteAllText(file, "not json");
            Assert.ThrowsAny<Exception>(() => ProjectHelp.Read());
            File.WriteAllText(file, "null");
            Assert.Empty(ProjectHelp.Read());
            File.Delete(file);
            Assert.Empty(ProjectHelp.Read());
        }
    }
}
