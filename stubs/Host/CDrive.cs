// Stand-in for the machine's C: drive (see README). The add-in names Windows paths such as
// C:\ZALRIDOR\RevitM\xchangeM.txt. Under Mono with MONO_IOMAP=all, opening a file turns its backslashes into
// folders (C:/ZALRIDOR/RevitM/xchangeM.txt), while File.Exists, Directory.GetFiles and Path.Combine take the
// name as it is: one file name in the working folder, or a folder named like C:\JALREZO_Supplier\REVITM\trafo\.
using System;
using System.IO;
using System.Linq;

namespace Host
{
    public static class CDrive
    {
        /// <summary>Lays the data tree (folders spelled as the code spells its paths, e.g. C:/ZALRIDOR/REVIT)
        /// into the working folder, and works there, in each form the code reaches a file by: the folder tree
        /// itself, each file under its whole Windows path, and again inside a folder named by its Windows
        /// folder path. Relative names keep their backslashes in File.Move and Directory.CreateDirectory,
        /// with or without MONO_IOMAP.</summary>
        public static void Lay(string dataTree, string workFolder)
        {
            dataTree = Path.GetFullPath(dataTree).TrimEnd('/');
            Environment.CurrentDirectory = workFolder;
            foreach (var file in Directory.GetFiles(dataTree, "*", SearchOption.AllDirectories))
            {
                var parts = file.Substring(dataTree.Length + 1).Split('/');
                string tree = string.Join("/", parts);
                Directory.CreateDirectory(Path.GetDirectoryName(tree));
                File.Copy(file, tree, true);
                string folder = string.Join("\\", parts.Take(parts.Length - 1)) + "\\";
                Directory.CreateDirectory(folder);
                foreach (var name in new[] { Path.Combine(folder, parts.Last()), string.Join("\\", parts) })
                {
                    File.Copy(file, tree + ".copy", true);
                    File.Delete(name);
                    File.Move(tree + ".copy", name);
                }
            }
        }
    }
}
