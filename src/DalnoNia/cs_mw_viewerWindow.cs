/*
 * Holds a process-wide callback for the sun-angle dialog's visibility, an empty export dialog
 * type, and a plain axis-aligned bounding box of six float limits.
 */
using System.Windows.Forms;
using VdcCommon.Geometry;
using VMFileLib;
using VdcCommon;

namespace DalnoNia
{
    public class SunAngleDLG
    {
        /// <summary>
        /// Static, so one callback is shared by the whole process.
        /// </summary>
        private static SunAngleDlgVisibilityChanged _OnSunAngleDlgVisibilityChanged;
        public static SunAngleDlgVisibilityChanged OnSunAngleDlgVisibilityChanged
        {
            get
            {
                return _OnSunAngleDlgVisibilityChanged;
            }
            set
            {
                _OnSunAngleDlgVisibilityChanged = value;
            }
        }
    }

    public class VdcLiveExportDlg
    {
    }
}

namespace VdcObjects
{
    /// <summary>
    /// Nothing enforces min ≤ max; a new box has all six limits at 0.
    /// </summary>
    public class BoundingBox
    {
        public float minX;
        public float maxX;
        public float minY;
        public float maxY;
        public float minZ;
        public float maxZ;

        public BoundingBox() { }
    }
}
