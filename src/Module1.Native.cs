using System;
using System.Text;
using VdcObjects;

internal partial class Module1
{
    /// <summary>
    /// The native stream buffer whose overflow and sync Module1 implements. Its put area needs one
    /// byte beyond its end, for the character that overflow stores.
    /// </summary>
    internal struct buffered_streambuf
    {
        public std.streambuf baseStreambuf;
    }

    /// <summary>
    /// Writes what was put since the last flush to standard output and resets the put position.
    /// </summary>
    internal static unsafe void BufferedStreambufFlush(buffered_streambuf* streambuf, bool final)
    {
        std.streambuf* buf = &streambuf->baseStreambuf;
        int count = (int)(buf->pptr - buf->pbase);
        if (count > 0)
        {
            Console.Out.Write(new string(buf->pbase, 0, count, Encoding.UTF8));
            Console.Out.Flush();
        }

        buf->pptr = buf->pbase;
    }

    /// <summary>
    /// b2to1 copies the native group into the managed one, creating it where it is null;
    /// otherwise the managed group is copied into the native one.
    /// </summary>
    internal static unsafe void ConvertVmGroup(ref VdcVmGroup group, GardevikLib.VMGroup* native, bool b2to1, int level)
    {
        if (b2to1)
        {
            if (group == null)
            {
                group = new VdcVmGroup();
            }

            group.id = GardevikLib.VMObject_getId(&native->obj);
            group.visible = GardevikLib.VMGroup_IsVisible(native);
        }
        else
        {
            GardevikLib.VMObject_setId(&native->obj, (ushort)group.id);
            GardevikLib.VMGroup_SetVisible(native, group.visible, 0);
        }
    }

    internal static unsafe void ConvertImportObject(ref VdcImportBaseObject importObject, GardevikLib.ImportObject* native, bool b2to1, int level)
    {
        if (b2to1)
        {
            if (importObject == null)
            {
                importObject = new VdcImportBaseObject();
            }

            importObject.id = native->id;
        }
        else
        {
            native->id = importObject.id;
        }
    }
}
