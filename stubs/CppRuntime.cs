// Stand-in for the C++ runtime, MFC and CRT pieces that Module1 calls (not to be had here): wide
// strings, the standard stream buffer, the engine's point and vector helpers, MFC's exceptions,
// the CRT's static teardown and Win32's last error.
using System;
using System.Runtime.InteropServices;

public struct HWND__
{
    public int unused;
}

internal partial class Module1
{
    internal static class std
    {
        /// <summary>
        /// The put area of a stream buffer: its start, the put position and its end.
        /// </summary>
        internal unsafe struct streambuf
        {
            public sbyte* pbase;
            public sbyte* pptr;
            public sbyte* epptr;
        }
    }

    internal static unsafe char* CStr(GardevikLib.WString* str)
    {
        return str->chars;
    }

    internal static unsafe sbyte* Pptr(std.streambuf* streambuf)
    {
        return streambuf->pptr;
    }

    internal static unsafe void Pbump(std.streambuf* streambuf, int count)
    {
        streambuf->pptr += count;
    }

    internal static unsafe void InitPoint3d(GardevikLib.Point3d* point)
    {
        InitPoint3d(point, 0.0, 0.0, 0.0);
    }

    internal static unsafe void InitPoint3d(GardevikLib.Point3d* point, double x, double y, double z)
    {
        point->x = x;
        point->y = y;
        point->z = z;
    }

    internal static unsafe uint VectorSize(GardevikLib.VMGroupArray* vector)
    {
        return vector->size;
    }

    internal static unsafe void VectorResize(GardevikLib.VMGroupVector* vector, uint size)
    {
        vector->items.data = (GardevikLib.VMGroup*)Resize(vector->items.data, &vector->items.size, size, sizeof(GardevikLib.VMGroup));
    }

    internal static unsafe GardevikLib.VMGroup* VectorAt(GardevikLib.VMGroupVector* vector, uint index)
    {
        return &vector->items.data[index];
    }

    internal static unsafe uint VectorSize(GardevikLib.ImportObjectArray* vector)
    {
        return vector->size;
    }

    internal static unsafe void VectorResize(GardevikLib.ImportObjectVector* vector, uint size)
    {
        vector->items.data = (GardevikLib.ImportObject*)Resize(vector->items.data, &vector->items.size, size, sizeof(GardevikLib.ImportObject));
    }

    internal static unsafe GardevikLib.ImportObject* VectorAt(GardevikLib.ImportObjectVector* vector, uint index)
    {
        return &vector->items.data[index];
    }

    /// <summary>
    /// Resizes a vector's storage; elements that it gains start zeroed.
    /// </summary>
    private static unsafe void* Resize(void* data, uint* size, uint newSize, int elementSize)
    {
        byte* bytes = (byte*)GardevikLib.Grow(data, (int)Math.Max(newSize, 1u) * elementSize);
        for (long i = *size * elementSize; i < newSize * elementSize; i++)
        {
            bytes[i] = 0;
        }

        *size = newSize;
        return bytes;
    }

    internal static void AfxThrowMemoryException()
    {
        throw new OutOfMemoryException();
    }

    internal static void AfxThrowOleException(int hr)
    {
        throw new COMException(null, hr);
    }

    internal static void CrtDestroyStatics()
    {
        GardevikLib.DestroyStatics();
    }

    internal static uint GetLastError()
    {
        return (uint)Marshal.GetLastWin32Error();
    }
}
