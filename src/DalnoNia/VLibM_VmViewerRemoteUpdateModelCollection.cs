/*
 * Static methods send model edits to the native library. Each insertion wrapper passes its object
 * and the target id to the matching _Modified function, always with false, and returns the native
 * int unchanged. The Info and Material calls also pass int.MaxValue, and Material adds 0. The
 * surface helpers copy the polyline's points into an array, pin it and pass a pointer and a count
 * to the native routine. CutHoleIntoSurface is MakeAreaIntoSurface with fixed arguments: surface
 * id -2, mode 1 and elevation 0.0.
 */
using System.Collections.Generic;
using VMFileLib;

namespace DalnoNia
{
    public class VmViewerRemoteUpdateModelInsertion
    {
        public static int InsertVMTexBoard(VMFileLib_TexBoard texboard, int updatedObjectId)
        {
            return GardevikLib.InsertVMTexBoard_Modified(texboard, updatedObjectId, false);
        }

        public static int InsertVMBuilding(VMFileLib_Building building, int updatedObjectId)
        {
            return GardevikLib.InsertVMBuilding_Modified(building, updatedObjectId, false);
        }

        public static int InsertVMFence(VMFileLib_Fence @object, int updatedObjectId)
        {
            return GardevikLib.InsertVMFence_Modified(@object, updatedObjectId, false);
        }

        public static int InsertVMPipe(VMFileLib_Pipe @object, int updatedObjectId)
        {
            return GardevikLib.InsertVMPipe_Modified(@object, updatedObjectId, false);
        }

        public static int InsertVMTriangleMesh(VMFileLib_TriangleMesh @object, int updatedObjectId)
        {
            return GardevikLib.InsertVMTriangleMesh_Modified(@object, updatedObjectId, false);
        }

        public static int InsertVMTriangleMesh_AsSurface(VMFileLib_TriangleMesh @object, int updatedObjectId)
        {
            return GardevikLib.InsertVMTriangleMesh_AsSurface_Modified(@object, updatedObjectId, false);
        }

        public static int InsertVMText(VMFileLib_Text @object, int updatedObjectId)
        {
            return GardevikLib.InsertVMText_Modified(@object, updatedObjectId, false);
        }

        public static int InsertVMInfo(VMFileLib_Info @object, int updatedObjectId)
        {
            // Unlike most of the wrappers, this one passes int.MaxValue as an extra argument
            // before the flag.
            return GardevikLib.InsertVMInfo_Modified(@object, updatedObjectId, int.MaxValue, false);
        }

        public static int InsertVMAttribute(VMFileLib_Attribute @object, int updatedObjectId)
        {
            return GardevikLib.InsertVMAttribute_Modified(@object, updatedObjectId, false);
        }

        public static int InsertVMAttributeType(VMFileLib_AttributeType @object, int updatedObjectId)
        {
            return GardevikLib.InsertVMAttributeType_Modified(@object, updatedObjectId, false);
        }

        public static int InsertVMInfo_ToObject(VMFileLib_Info @object, int updatedObjectId)
        {
            return GardevikLib.InsertVMInfo_ToObject_Modified(@object, updatedObjectId, false);
        }

        public static int InsertVMGroup(VMFileLib_Group @object, int updatedObjectId)
        {
            return GardevikLib.InsertVMGroup_Modified(@object, updatedObjectId, false);
        }

        public static int InsertVMMaterial(VMFileLib_Material @object, int updatedObjectId)
        {
            // Passes int.MaxValue and a trailing 0 in addition to the false flag.
            return GardevikLib.InsertVMMaterial_Modified(@object, updatedObjectId, int.MaxValue, false, 0);
        }
    }

    public partial class VmViewerRemoteUpdateModel
    {
        public static int CutHoleIntoSurface(ref List<VMFileLib_Point> polyline)
        {
            // The -2, 1 and 0.0 are passed straight through to MakeAreaIntoSurface.
            return MakeAreaIntoSurface(ref polyline, -2, 1, 0.0);
        }

        /// <summary>
        /// Hands the polyline to the engine, which makes a surface of the area it closes. Returns
        /// the surface's id, or -1.
        /// </summary>
        public static unsafe int MakeAreaIntoSurface(ref List<VMFileLib_Point> polyline, int surfaceId, int mode, double elevation)
        {
            // ToArray copies the points, so anything native code writes into the array never
            // reaches the caller's list, even though it is passed by ref.
            VMFileLib_Point[] points = polyline.ToArray();
            // The array stays pinned only for the native call. An empty list gives a null pointer
            // with a count of 0.
            fixed (VMFileLib_Point* p = points)
            {
                return GardevikLib.MakeAreaIntoSurface(p, points.Length, surfaceId, mode, elevation);
            }
        }
    }
}
