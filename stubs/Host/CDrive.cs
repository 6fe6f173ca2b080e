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
        /// folder path. Relative names without a slash keep their backslashes in File.Move, Directory.Move and
        /// File.Delete, with or without MONO_IOMAP; so the files are made under plain names and moved.</summary>
        public static void Lay(string dataTree, string workFolder)
        {
            dataTree = Path.GetFullPath(dataTree).TrimEnd('/');
            Environment.CurrentDirectory = workFolder;
            foreach (var files in Directory.GetFiles(dataTree, "*", SearchOption.AllDirectories).GroupBy(Path.GetDirectoryName))
            {
                string tree = files.Key.Substring(dataTree.Length + 1);
                string folder = tree.Replace('/', '\\') + "\\";
                Directory.CreateDirectory(tree);
                Directory.CreateDirectory("lay.tmp");
                foreach (var file in files)
                {
                    string name = Path.GetFileName(file);
                    File.Copy(file, tree + "/" + name, true);
                    File.Copy(file, "lay.tmp/" + name, true);
                    File.Copy(file, "lay.file", true);
                    File.Delete(folder + name);
                    File.Move("lay.file", folder + name);
                }
                if (Directory.Exists(folder)) Directory.Delete("lay.tmp", true);
                else Directory.Move("lay.tmp", folder);
            }
        }
    }
}
