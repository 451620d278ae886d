/*
 * Holds one patch file's short name, full path and the relative folder it is listed under, all set
 * through the constructor.
 */
namespace Pelvedex.PatchPack
{
    public class PatchFileInfo
    {
        public PatchFileInfo(string name, string fullName, string directoryPath)
        {
            Name = name;
            FullName = fullName;
            DirectoryPath = directoryPath;
        }

        public string Name { get; set; }

        public string FullName { get; set; }

        public string DirectoryPath { get; set; }
    }
}
