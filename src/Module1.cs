/*
 * Bridges native code and managed objects through static helpers. It turns native wide strings and
 * points into managed values, turns HRESULT and Win32 error codes into thrown exceptions, and
 * passes native callbacks on to handlers held by GardevikVMModel.m_Instance,
 * SearchObjectInfo.instance and SunAngleDLG. It also writes VMFileLib records through the
 * GardevikLib insert calls. The list converters work in either direction, chosen by b2to1, and
 * call the element converters with level reduced by one. Each Write method passes true to its
 * insert call and returns the raw result. Each TryWrite method passes false, stores the result
 * back through the id pointer and reports whether that result differs from -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VdcCommon;
using VdcCommon.Geometry;
using VdcObjects;
using VMFileLib;
using DalnoNia;

#pragma warning disable 1591

internal partial class Module1
{
    /// <summary>
    /// Raises a native exception for an HRESULT. The one code compared here goes to
    /// AfxThrowMemoryException, and every other code goes to AfxThrowOleException.
    /// </summary>
    internal static void ThrowHResult(int hr)
    {
        if (hr == unchecked((int)0x8007000E))
        {
            AfxThrowMemoryException();
        }

        AfxThrowOleException(hr);
    }

    /// <summary>
    /// Both WString overloads copy the characters returned by CStr into a new managed string, so
    /// later changes to the native buffer do not reach the result.
    /// </summary>
    internal static unsafe string GetManagedStringW(GardevikLib.WString* str)
    {
        return new string(CStr(str));
    }

    internal static unsafe string GetManagedStringW(char* str)
    {
        return new string(str);
    }

    internal static unsafe string GetManagedNamespaceString(GardevikLib.WString* ns)
    {
        return new string(CStr(ns));
    }

    /// <summary>
    /// Calls a public static method named as "Assembly.Namespace.Type.Method". The first segment is
    /// the assembly's simple name, the last is the method, and everything between is rejoined as
    /// the full type name.
    /// </summary>
    internal static object InvokeStaticMethod(string function, params object[] args)
    {
        // For "VdcUi.VdcUi.WaitFormManager.SetVisible" the parts are [VdcUi, VdcUi,
        // WaitFormManager, SetVisible], so the assembly is "VdcUi", the type is
        // "VdcUi.WaitFormManager" and the method is "SetVisible".
        List<string> parts = function.Split('.').ToList();
        string assemblyName = parts[0];
        string methodName = parts.Last();
        parts.RemoveAt(0);
        parts.RemoveAt(parts.Count - 1);
        string typeName = string.Join(".", parts);

        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
        // Only assemblies already loaded in the current AppDomain are searched; nothing is loaded
        // here. If an assembly with the matching name lacks the type or method, the loop moves on
        // to the next assembly.
        foreach (Assembly assembly in assemblies)
        {
            if (assembly.GetName().Name == assemblyName)
            {
                Type type = assembly.GetType(typeName);
                MethodInfo method = null;
                if (type != null)
                {
                    method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
                }

                if (method != null)
                {
                    return method.Invoke(null, args);
                }
            }
        }

        // Null comes back both when no method was found and when the invoked method itself
        // returned null, so callers cannot tell these two cases apart.
        return null;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NetShowWaitForm([MarshalAs(UnmanagedType.U1)] bool bShow, HWND__* hwnd, char* title, char* message)
    {
        // Only bShow is passed to the wait form manager. The return value is false whatever the
        // invoke does.
        InvokeStaticMethod("VdcUi.VdcUi.WaitFormManager.SetVisible", new object[] { bShow });
        return false;
    }

    /// <summary>
    /// Serves as the overflow handler of the buffered stream. Any c other than -1 is written at the
    /// current put pointer, which then moves forward by one. The buffer is flushed in either case,
    /// and c is returned unchanged, including -1.
    /// </summary>
    internal static unsafe int BufferedStreambufOverflow(buffered_streambuf* streambuf, int c)
    {
        if (c != -1)
        {
            *Pptr((std.streambuf*)streambuf) = (sbyte)c;
            Pbump((std.streambuf*)streambuf, 1);
        }

        BufferedStreambufFlush(streambuf, false);
        return c;
    }

    internal static unsafe int BufferedStreambufSync(buffered_streambuf* streambuf)
    {
        BufferedStreambufFlush(streambuf, false);
        // Returning 0 reports a successful sync, following the streambuf convention, after the
        // pending data has been flushed.
        return 0;
    }

    /// <summary>
    /// The same handler is attached by RegisterApplicationExitHandler and by
    /// RegisterProcessExitHandler, so CrtDestroyStatics runs on whichever exit event is raised.
    /// </summary>
    internal static void OnApplicationExit(object sender, EventArgs e)
    {
        CrtDestroyStatics();
    }

    internal static void RegisterApplicationExitHandler()
    {
        Application.ApplicationExit += OnApplicationExit;
    }

    /// <summary>
    /// Fills the caller-supplied native point and returns the same pointer, so the call can be used
    /// inline.
    /// </summary>
    internal static unsafe GardevikLib.Point3d* ToNativePoint3d(GardevikLib.Point3d* result, VdcPoint3D point)
    {
        // Casting to object forces a reference null check, which skips any == operator that
        // VdcPoint3D may overload. A null point gives a default-initialized native point.
        if ((object)point == null)
        {
            InitPoint3d(result);
            return result;
        }

        InitPoint3d(result, point.x, point.y, point.z);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ProjectRemoveImportedFile(char* path)
    {
        return VdcProject.Instance.RemoveImportedFile(new string(path));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ProjectImportFile(char* path, char* importParams)
    {
        return VdcProject.Instance.ImportFile(new string(path), new string(importParams));
    }

    /// <summary>
    /// When b2to1 is true, this replaces list with a new list built from the native vector; for
    /// example, three native entries produce three new VdcVmGroup objects. When b2to1 is false, it
    /// resizes the native vector to the managed count and writes each managed group into its slot.
    /// </summary>
    internal static unsafe void ConvertVmGroupList(ref List<VdcVmGroup> list, GardevikLib.VMGroupVector* nlist, [MarshalAs(UnmanagedType.U1)] bool b2to1, int level)
    {
        uint count;
        if (b2to1)
        {
            count = VectorSize((GardevikLib.VMGroupArray*)nlist);
            list = new List<VdcVmGroup>((int)count);
        }
        else
        {
            // A null managed list in the managed-to-native direction returns early and leaves the
            // native vector untouched, neither resized nor cleared.
            if (list == null)
            {
                return;
            }

            count = (uint)list.Count;
            VectorResize(nlist, count);
        }

        for (uint index = 0u; index < count; index++)
        {
            if (b2to1)
            {
                VdcVmGroup group = null;
                // Each element starts as null so that ConvertVmGroup creates it. Each level of
                // nesting goes one level deeper with level - 1.
                ConvertVmGroup(ref group, VectorAt(nlist, index), true, level - 1);
                list.Add(group);
            }
            else
            {
                // The group is passed by ref only to fit the signature; the list entry is not
                // replaced with any new reference that ConvertVmGroup may set.
                VdcVmGroup group = list[(int)index];
                ConvertVmGroup(ref group, VectorAt(nlist, index), false, level - 1);
            }
        }
    }

    /// <summary>
    /// Follows the same direction rules as ConvertVmGroupList, applied to import objects through
    /// ConvertImportObject.
    /// </summary>
    internal static unsafe void ConvertImportObjectList(ref List<VdcImportBaseObject> list, GardevikLib.ImportObjectVector* nlist, [MarshalAs(UnmanagedType.U1)] bool b2to1, int level)
    {
        uint count;
        if (b2to1)
        {
            count = VectorSize((GardevikLib.ImportObjectArray*)nlist);
            list = new List<VdcImportBaseObject>((int)count);
        }
        else
        {
            if (list == null)
            {
                return;
            }

            count = (uint)list.Count;
            VectorResize(nlist, count);
        }

        for (uint index = 0u; index < count; index++)
        {
            if (b2to1)
            {
                VdcImportBaseObject importObject = null;
                ConvertImportObject(ref importObject, VectorAt(nlist, index), true, level - 1);
                list.Add(importObject);
            }
            else
            {
                VdcImportBaseObject importObject = list[(int)index];
                ConvertImportObject(ref importObject, VectorAt(nlist, index), false, level - 1);
            }
        }
    }

    internal static EDistanceUnit GetCurrentProjectDistanceUnit()
    {
        // Both accessors read and write the shared Configuration3dView.configuration field
        // directly, and no change notification is raised.
        return Configuration3dView.configuration._distanceUnit;
    }

    internal static void SetCurrentProjectDistanceUnit(EDistanceUnit du)
    {
        Configuration3dView.configuration._distanceUnit = du;
    }

    /// <summary>
    /// Each of these notifiers checks that its receiver and delegate are not null before calling,
    /// so an event raised before the model or dialog exists is dropped.
    /// </summary>
    internal static void NotifySearchResultsChanged()
    {
        if (SearchObjectInfo.instance != null && (SearchObjectInfo.instance.OnSearchResultsChanged != null))
        {
            SearchObjectInfo.instance.OnSearchResultsChanged();
        }
    }

    internal static void NotifySunAngleDlgVisibilityChanged([MarshalAs(UnmanagedType.U1)] bool visible)
    {
        if (SunAngleDLG.OnSunAngleDlgVisibilityChanged != null)
        {
            SunAngleDLG.OnSunAngleDlgVisibilityChanged(visible);
        }
    }

    internal static void RegisterProcessExitHandler()
    {
        AppDomain.CurrentDomain.ProcessExit += OnApplicationExit;
    }

    internal static void NotifyWindowReady()
    {
        GardevikVMModel.m_Instance.OnWindowReadyCbk();
    }

    internal static void NotifyKeyDown([MarshalAs(UnmanagedType.U2)] char key, int flags)
    {
        if (GardevikVMModel.m_Instance != null)
        {
            GardevikVMModel.m_Instance.raise_KeyDown(key, flags);
        }
    }

    internal static void NotifyConfigChanged()
    {
        if (GardevikVMModel.m_Instance != null && GardevikVMModel.m_Instance.OnConfigChanged != null)
        {
            GardevikVMModel.m_Instance.OnConfigChanged();
        }
    }

    /// <summary>
    /// Defers NotifySelectionPropertyChanged through m_Parent.BeginInvoke. The deferred call
    /// repeats its own null checks when it runs.
    /// </summary>
    internal static void PostSelectionPropertyChanged()
    {
        GardevikVMModel.m_Instance.m_Parent.BeginInvoke(new DelegateSimple(NotifySelectionPropertyChanged));
    }

    /// <summary>
    /// The two selection notifiers differ only in their first two arguments: this one passes true
    /// and the native canceled flag, while NotifySelectionEvent passes false and false. Both
    /// convert the native polyline with PolyLine.FromNative.
    /// </summary>
    internal static unsafe void NotifySelectionModeEvent(GardevikLib.PolyLine* pline, [MarshalAs(UnmanagedType.U1)] bool canceled)
    {
        if (GardevikVMModel.m_Instance != null)
        {
            GardevikVMModel.m_Instance.EventSelection(true, canceled, PolyLine.FromNative(pline));
        }
    }

    internal static void InvokeViewPointMarkerCallback(int markerId)
    {
        if (GardevikVMModel.g_funcInvokeViewPointMarkerCb != null)
        {
            GardevikVMModel.g_funcInvokeViewPointMarkerCb(markerId);
        }
    }

    internal static unsafe void NotifySelectionEvent(GardevikLib.PolyLine* pline)
    {
        if (GardevikVMModel.m_Instance != null)
        {
            GardevikVMModel.m_Instance.EventSelection(false, false, PolyLine.FromNative(pline));
        }
    }

    internal static void NotifySelectionPropertyChanged()
    {
        if (GardevikVMModel.m_Instance != null && GardevikVMModel.m_Instance.m_funcSelectionPropertyChanged != null)
        {
            GardevikVMModel.m_Instance.m_funcSelectionPropertyChanged();
        }
    }

    internal static void NotifyLocationUpdated()
    {
        if (GardevikVMModel.m_Instance != null)
        {
            GardevikVMModel.m_Instance.raise_LocationUpdated();
        }
    }

    /// <summary>
    /// Turns the calling thread's last Win32 error into an HRESULT and throws it through
    /// ThrowHResult.
    /// </summary>
    internal static void ThrowLastWin32Error()
    {
        uint errno = GetLastError();
        // A value that is zero or has its top bit set when read as int passes through unchanged.
        // Any other value keeps its low 16 bits under 0x80070000; for example, 5 becomes
        // 0x80070005 and 14 becomes 0x8007000E, which reaches the memory branch of ThrowHResult.
        uint hr = ((int)errno <= 0) ? errno : ((errno & 0xFFFFu) | 0x80070000u);
        ThrowHResult((int)hr);
    }

    /// <summary>
    /// Each Write method copies the native record by value into its insert call with the flag set
    /// to true and returns the call's result unchanged.
    /// </summary>
    internal static unsafe int WriteTexBoard(VMFileLib_TexBoard* @object, int updatedObjectId)
    {
        return GardevikLib.InsertVMTexBoard_Modified(*@object, updatedObjectId, true);
    }

    internal static unsafe int WriteBuilding(VMFileLib_Building* @object, int updatedObjectId)
    {
        return GardevikLib.InsertVMBuilding_Modified(*@object, updatedObjectId, true);
    }

    internal static unsafe int WriteFence(VMFileLib_Fence* @object, int updatedObjectId)
    {
        return GardevikLib.InsertVMFence_Modified(*@object, updatedObjectId, true);
    }

    internal static unsafe int WritePipe(VMFileLib_Pipe* @object, int updatedObjectId)
    {
        return GardevikLib.InsertVMPipe_Modified(*@object, updatedObjectId, true);
    }

    internal static unsafe int WriteTriangleMesh(VMFileLib_TriangleMesh* @object, int updatedObjectId)
    {
        return GardevikLib.InsertVMTriangleMesh_Modified(*@object, updatedObjectId, true);
    }

    /// <summary>
    /// Differs from WriteTriangleMesh only in calling the AsSurface insert variant.
    /// </summary>
    internal static unsafe int WriteTriangleMeshAlt(VMFileLib_TriangleMesh* @object, int updatedObjectId)
    {
        return GardevikLib.InsertVMTriangleMesh_AsSurface_Modified(*@object, updatedObjectId, true);
    }

    internal static unsafe int WriteText(VMFileLib_Text* @object, int updatedObjectId)
    {
        return GardevikLib.InsertVMText_Modified(*@object, updatedObjectId, true);
    }

    internal static unsafe int WriteAttribute(VMFileLib_Attribute* @object, int updatedObjectId)
    {
        return GardevikLib.InsertVMAttribute_Modified(*@object, updatedObjectId, true);
    }

    internal static unsafe int WriteAttributeType(VMFileLib_AttributeType* @object, int updatedObjectId)
    {
        return GardevikLib.InsertVMAttributeType_Modified(*@object, updatedObjectId, true);
    }

    /// <summary>
    /// This overload without APIversion uses the ToObject insert call, while the overload below
    /// with APIversion uses InsertVMInfo_Modified.
    /// </summary>
    internal static unsafe int WriteInfo(VMFileLib_Info* @object, int updatedObjectId)
    {
        return GardevikLib.InsertVMInfo_ToObject_Modified(*@object, updatedObjectId, true);
    }

    internal static unsafe int WriteGroup(VMFileLib_Group* @object, int updatedObjectId)
    {
        return GardevikLib.InsertVMGroup_Modified(*@object, updatedObjectId, true);
    }

    internal static unsafe int WriteInfo(VMFileLib_Info* @object, int updatedObjectId, int APIversion)
    {
        return GardevikLib.InsertVMInfo_Modified(*@object, updatedObjectId, APIversion, true);
    }

    /// <summary>
    /// Passes a trailing 0 after the flag, as TryWriteMaterial does.
    /// </summary>
    internal static unsafe int WriteMaterial(VMFileLib_Material* @object, int updatedObjectId, int APIversion)
    {
        return GardevikLib.InsertVMMaterial_Modified(*@object, updatedObjectId, APIversion, true, 0);
    }

    /// <summary>
    /// Each TryWrite method reads the id it starts from through the pointer, calls the insert with
    /// the flag set to false and writes the result back. On failure the caller's id is therefore
    /// overwritten with -1; for example, an id of 12 becomes -1 and the method returns false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TryWriteTexBoard(VMFileLib_TexBoard* @object, int* updatedObjectId)
    {
        int num = GardevikLib.InsertVMTexBoard_Modified(*@object, *updatedObjectId, false);
        *updatedObjectId = num;
        return num != -1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TryWriteBuilding(VMFileLib_Building* @object, int* updatedObjectId)
    {
        int num = GardevikLib.InsertVMBuilding_Modified(*@object, *updatedObjectId, false);
        *updatedObjectId = num;
        return num != -1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TryWriteFence(VMFileLib_Fence* @object, int* updatedObjectId)
    {
        int num = GardevikLib.InsertVMFence_Modified(*@object, *updatedObjectId, false);
        *updatedObjectId = num;
        return num != -1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TryWritePipe(VMFileLib_Pipe* @object, int* updatedObjectId)
    {
        int num = GardevikLib.InsertVMPipe_Modified(*@object, *updatedObjectId, false);
        *updatedObjectId = num;
        return num != -1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TryWriteTriangleMesh(VMFileLib_TriangleMesh* @object, int* updatedObjectId)
    {
        int num = GardevikLib.InsertVMTriangleMesh_Modified(*@object, *updatedObjectId, false);
        *updatedObjectId = num;
        return num != -1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TryWriteText(VMFileLib_Text* @object, int* updatedObjectId)
    {
        int num = GardevikLib.InsertVMText_Modified(*@object, *updatedObjectId, false);
        *updatedObjectId = num;
        return num != -1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TryWriteInfo(VMFileLib_Info* @object, int* updatedObjectId)
    {
        int num = GardevikLib.InsertVMInfo_ToObject_Modified(*@object, *updatedObjectId, false);
        *updatedObjectId = num;
        return num != -1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TryWriteAttribute(VMFileLib_Attribute* @object, int* updatedObjectId)
    {
        int num = GardevikLib.InsertVMAttribute_Modified(*@object, *updatedObjectId, false);
        *updatedObjectId = num;
        return num != -1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TryWriteAttributeType(VMFileLib_AttributeType* @object, int* updatedObjectId)
    {
        int num = GardevikLib.InsertVMAttributeType_Modified(*@object, *updatedObjectId, false);
        *updatedObjectId = num;
        return num != -1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TryWriteGroup(VMFileLib_Group* @object, int* updatedObjectId)
    {
        int num = GardevikLib.InsertVMGroup_Modified(*@object, *updatedObjectId, false);
        *updatedObjectId = num;
        return num != -1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TryWriteMaterial(VMFileLib_Material* @object, int* updatedObjectId, int APIversion)
    {
        // Same pattern as the other TryWrite methods, with APIversion and a trailing 0 passed on
        // as in WriteMaterial.
        int num = GardevikLib.InsertVMMaterial_Modified(*@object, *updatedObjectId, APIversion, false, 0);
        *updatedObjectId = num;
        return num != -1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TryWriteInfo(VMFileLib_Info* @object, int* updatedObjectId, int APIversion)
    {
        int num = GardevikLib.InsertVMInfo_Modified(*@object, *updatedObjectId, APIversion, false);
        *updatedObjectId = num;
        return num != -1;
    }
}

#pragma warning restore 1591
