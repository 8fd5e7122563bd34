// Stand-in for the maker's VdcCommon, VdcCommon.Geometry and VdcObjects libraries (not to be
// had here): the host application's project, its settings and geometry, with the members that
// the library calls.
using System.Collections.Generic;

namespace VdcCommon
{
    public enum EDistanceUnit
    {
        Meter,
        Foot
    }

    public class Configuration3dView
    {
        public static Configuration3dView configuration = new Configuration3dView();

        public EDistanceUnit _distanceUnit;
    }
}

namespace VdcCommon.Geometry
{
    public class VdcPoint3D
    {
        public double x;
        public double y;
        public double z;
    }

    public class VdcLine3D
    {
    }
}

namespace VdcObjects
{
    /// <summary>
    /// The open project: the files imported into it, each with its import parameters.
    /// </summary>
    public class VdcProject
    {
        public static readonly VdcProject Instance = new VdcProject();

        private readonly Dictionary<string, string> importedFiles = new Dictionary<string, string>();

        /// <summary>
        /// False when the file is already imported.
        /// </summary>
        public bool ImportFile(string path, string importParams)
        {
            if (importedFiles.ContainsKey(path))
            {
                return false;
            }

            importedFiles.Add(path, importParams);
            return true;
        }

        public bool RemoveImportedFile(string path)
        {
            return importedFiles.Remove(path);
        }
    }

    public class VdcVmGroup
    {
        public int id;
        public bool visible;
    }

    public class VdcImportBaseObject
    {
        public int id;
    }
}
