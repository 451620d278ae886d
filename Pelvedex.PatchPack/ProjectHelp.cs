using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Pelvedex.PatchPack
{
    public class ProjectHelp
    {
        private static string fileName = "project.json";

        private static string FilePath
        {
            get
            {
                // Kept beside the executable, so each installed copy has its own project list.
                return Path.Combine(Application.StartupPath, fileName);
            }           
        }

        public static Dictionary<string, Project> Read()
        {
            Dictionary<string, Project> dicProject = new Dictionary<string, Project>();
            if (!File.Exists(FilePath))
                return dicProject;

            // A read or parse failure is thrown on, so no later Save overwrites a list that
            // could not be read; JSON null yields the empty dictionary.
            dicProject = JsonConvert.DeserializeObject<Dictionary<string, Project>>(File.ReadAllText(FilePath, Encoding.Default)) ?? dicProject;

            return dicProject;
        }

        public static bool Save(Dictionary<string, Project> dicProject)
        {
            try
            {
                // Overwrites the whole file, using the system ANSI code page to match Read; any
                // failure is reported only as false.
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(dicProject), Encoding.Default);
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }
    }
}
