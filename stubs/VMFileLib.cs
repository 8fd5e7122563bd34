// Stand-in for the maker's VMFileLib library (not to be had here): the file-format records that
// the viewer's model objects are written from. Only the members that the library reads are here.
namespace VMFileLib
{
    public struct VMFileLib_Point
    {
        public double x;
        public double y;
        public double z;
    }

    public struct VMFileLib_TexBoard { }
    public struct VMFileLib_Building { }
    public struct VMFileLib_Fence { }
    public struct VMFileLib_Pipe { }
    public struct VMFileLib_TriangleMesh { }
    public struct VMFileLib_Text { }
    public struct VMFileLib_Info { }
    public struct VMFileLib_Attribute { }
    public struct VMFileLib_AttributeType { }
    public struct VMFileLib_Group { }
    public struct VMFileLib_Material { }
}
