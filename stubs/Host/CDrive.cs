// Stand-in for the machine's C: drive (see README). The add-in names Windows paths such as
// C:\ZALRIDOR\RevitM\xchangeM.txt; on Linux each is one file name in the working folder, and a folder
// named like C:\JALREZO_Supplier\REVITM\trafo\ holds what Directory.GetFiles and Path.Combine reach.
using System.IO;
using System.Linq;

namespace Host
{
    public static class CDrive
    {
        /// <summary>Lays the data tree (folders spelled as the code spells its paths, e.g. C:/ZALRIDOR/REVIT)
        /// into the working folder: each file under its whole Windows path, and again inside a folder
        /// named by its Windows folder path.</summary>
        public static void Lay(string dataTree, string workFolder)
        {
            foreach (var file in Directory.GetFiles(dataTree, "*", SearchOption.AllDirectories))
            {
                var parts = file.Substring(dataTree.TrimEnd('/').Length + 1).Split('/');
                string folder = Path.Combine(workFolder, string.Join("\\", parts.Take(parts.Length - 1)) + "\\");
                Directory.CreateDirectory(folder);
                File.Copy(file, Path.Combine(folder, parts.Last()), true);
                File.Copy(file, Path.Combine(workFolder, string.Join("\\", parts)), true);
            }
        }
    }
}
