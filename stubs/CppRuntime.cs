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
        internal unsafe struct bd
        {
            public sbyte* pbase;
            public sbyte* pptr;
            public sbyte* epptr;
        }
    }

    internal static unsafe char* bek(GardevikLib.di* str)
    {
        return str->chars;
    }

    internal static unsafe sbyte* bfh(std.bd* streambuf)
    {
        return streambuf->pptr;
    }

    internal static unsafe void bfi(std.bd* streambuf, int count)
    {
        streambuf->pptr += count;
    }

    internal static unsafe void bfs(GardevikLib.Point3d* point)
    {
        bfs(point, 0.0, 0.0, 0.0);
    }

    internal static unsafe void bfs(GardevikLib.Point3d* point, double x, double y, double z)
    {
        point->x = x;
        point->y = y;
        point->z = z;
    }

    internal static unsafe uint bik(GardevikLib.gm* vector)
    {
        return vector->size;
    }

    internal static unsafe void bhu(GardevikLib.gj* vector, uint size)
    {
        vector->items.data = (GardevikLib.VMGroup*)Resize(vector->items.data, &vector->items.size, size, sizeof(GardevikLib.VMGroup));
    }

    internal static unsafe GardevikLib.VMGroup* bhv(GardevikLib.gj* vector, uint index)
    {
        return &vector->items.data[index];
    }

    internal static unsafe uint bim(GardevikLib.gn* vector)
    {
        return vector->size;
    }

    internal static unsafe void bib(GardevikLib.gk* vector, uint size)
    {
        vector->items.data = (GardevikLib.ImportObject*)Resize(vector->items.data, &vector->items.size, size, sizeof(GardevikLib.ImportObject));
    }

    internal static unsafe GardevikLib.ImportObject* bic(GardevikLib.gk* vector, uint index)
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
