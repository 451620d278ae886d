/*
 * Loads the saved projects, optionally adds or replaces one from the arguments and saves them,
 * then prints the patch files of the chosen project or of every project.
 */
using System;
using System.Collections.Generic;

namespace Pelvedex.PatchPack
{
    class Program
    {
        // PatchPack.exe [NAME [ROOT [EXENAME]]]: NAME with ROOT saves the project first;
        // then lists the patch files of NAME, or of every saved project.
        static void Main(string[] args)
        {
            var dicProject = ProjectHelp.Read();

            if (args.Length >= 2)
            {
                // The indexer replaces a project saved under the same name rather than throwing;
                // without a third argument ExeName is null.
                dicProject[args[0]] = new Project { Name = args[0], AbsoluteRootDirectory = args[1], ExeName = args.Length > 2 ? args[2] : null };
                // A failed save is only reported; the listing still uses the in-memory project.
                if (!ProjectHelp.Save(dicProject))
                    Console.WriteLine("Could not save project.json");
            }

            var lstProject = new List<Project>(dicProject.Values);
            if (args.Length > 0)
            {
                Project project;
                if (!dicProject.TryGetValue(args[0], out project))
                {
                    Console.WriteLine("No such project: " + args[0]);
                    return;
                }
                lstProject = new List<Project> { project };
            }

            foreach (var project in lstProject)
            {
                foreach (var patchFile in project.GetAllPatchFiles())
                    Console.WriteLine(patchFile.DirectoryPath + "\t" + patchFile.FullName);
            }
        }
    }
}
