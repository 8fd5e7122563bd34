// Stand-in for the native viewer engine (a renderer, not rebuilt here). It holds just enough
// state for each call of the library to have an effect that a caller can see: one view on one
// model, its navigation states, the store of model objects, clip planes, clash and volume
// visualizations, and the hooks through which the engine calls back. It draws nothing.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VMFileLib;

public static unsafe class GardevikLib
{
    public struct WString
    {
        public char* chars;
    }

    public struct Point3d
    {
        public double x;
        public double y;
        public double z;
    }

    public struct PolyLine
    {
        public Point3d* points;
        public int count;
    }

    public struct VMObject
    {
        public ushort id;
    }

    public struct VMGroup
    {
        public VMObject obj;
        public bool visible;
        public bool highlighted;
    }

    public struct CModelInfo
    {
        public WString filename;
        public VMGroup** groups;
        public int groupCount;
    }

    /// <summary>
    /// Where the camera stands, what it looks at, and its up direction.
    /// </summary>
    public struct ViewState
    {
        public Point3d viewP;
        public Point3d lookAt;
        public Point3d tilt;
    }

    public struct ViewStateStack
    {
        public ViewState* items;
        public int count;
    }

    public struct View
    {
        public ViewStateStack m_backStack;
        public ViewStateStack m_forwardStack;
        public ViewState m_viewState;
        public ViewState m_lastViewState;
        public ViewState home;
        public CModelInfo* model;
        public HWND__* window;
        public bool windowReady;
        public sbyte fullscreenMode;
        public float transparency;
        /// <summary>
        /// Update flags and invalidation waiting for the next pass of the loop, and the frames drawn.
        /// </summary>
        public int pendingUpdate;
        public bool invalidated;
        public int framesDrawn;
    }

    public struct SearchObjectInfo
    {
        public bool selected;
    }

    public struct VolumeCalculationVisualization
    {
        public int id;
    }

    // The storage (data and size) of a vector of VMGroup and of one of import objects; each vector
    // begins with its storage.
    public struct VMGroupArray
    {
        public VMGroup* data;
        public uint size;
    }

    public struct VMGroupVector
    {
        public VMGroupArray items;
    }

    public struct ImportObject
    {
        public int id;
    }

    public struct ImportObjectArray
    {
        public ImportObject* data;
        public uint size;
    }

    public struct ImportObjectVector
    {
        public ImportObjectArray items;
    }

    public delegate void Callback();
    public delegate void IdCallback(int id);

    public static Callback exportCompletedCallback;
    public static IdCallback pickObjectCallback;
    public static Callback versionCheckCallback;
    public static IdCallback invokeViewPointMarkerCallback;
    public static Callback stepCompletedCallback;
    public static Callback intersectionDetectionCompletedCallback;
    public static Callback applicationConfigChangedCallback;

    public static bool loaded;
    public static View* view;
    public static SearchObjectInfo* searchObjectInfo;
    public static Dictionary<int, object> objects = new Dictionary<int, object>();
    public static int nextObjectId = 1;
    public static List<bool> clipPlanes = new List<bool>();
    public static bool VM3D_intersectionsVisible;
    public static bool clashCancelled;
    public static float clashProgress;
    public static bool clashLinesDrawn;
    public static List<IntPtr> visualizations = new List<IntPtr>();
    public static List<IntPtr> outOfDateVisualizations = new List<IntPtr>();
    public static ulong remoteRequestW;
    public static long remoteRequestL;

    internal static void* Grow(void* data, int bytes)
    {
        return data == null ? (void*)Marshal.AllocHGlobal(bytes) : (void*)Marshal.ReAllocHGlobal((IntPtr)data, (IntPtr)bytes);
    }

    private static T* New<T>() where T : unmanaged
    {
        T* p = (T*)Marshal.AllocHGlobal(sizeof(T));
        *p = default(T);
        return p;
    }

    /// <summary>
    /// Loads the engine once: as the native module's start-up does, it registers Module1's exit
    /// handlers, which destroy the engine's statics.
    /// </summary>
    public static void EnsureLoaded()
    {
        if (!loaded)
        {
            loaded = true;
            Module1.RegisterApplicationExitHandler();
            Module1.RegisterProcessExitHandler();
        }
    }

    /// <summary>
    /// Opens a view on a model file. Its window reports ready through Module1.NotifyWindowReady
    /// on the first pass of the view's loop, as the native viewer's does.
    /// </summary>
    public static View* View_Open(string modelFile, sbyte fullscreenMode)
    {
        view = New<View>();
        view->model = New<CModelInfo>();
        view->model->filename.chars = (char*)Marshal.StringToHGlobalUni(modelFile);
        view->window = New<HWND__>();
        view->fullscreenMode = fullscreenMode;
        view->transparency = 1f;
        return view;
    }

    /// <summary>
    /// Drops all state, as the runtime does when it destroys its statics at exit.
    /// </summary>
    public static void DestroyStatics()
    {
        view = null;
        searchObjectInfo = null;
        objects.Clear();
        nextObjectId = 1;
        clipPlanes.Clear();
        VM3D_intersectionsVisible = false;
        clashCancelled = false;
        clashProgress = 0f;
        clashLinesDrawn = false;
        visualizations.Clear();
        outOfDateVisualizations.Clear();
    }

    public static SearchObjectInfo* GetSearchObjectInfoInstance()
    {
        if (searchObjectInfo == null)
        {
            searchObjectInfo = New<SearchObjectInfo>();
        }

        return searchObjectInfo;
    }

    public static void SearchObjectInfo_Select(SearchObjectInfo* info, bool select, bool zoomTo)
    {
        info->selected = select;
    }

    public static int VMObject_getId(VMObject* obj) { return obj->id; }
    public static void VMObject_setId(VMObject* obj, ushort id) { obj->id = id; }
    public static bool VMGroup_IsVisible(VMGroup* group) { return group->visible; }
    public static void VMGroup_SetVisible(VMGroup* group, bool visible, int recursive) { group->visible = visible; }
    public static bool VMGroup_IsHighlighted(VMGroup* group) { return group->highlighted; }
    public static void VMGroup_SetHighlighted(VMGroup* group, bool highlighted, int recursive) { group->highlighted = highlighted; }

    public static void Browser_AddViewState(ViewStateStack* stack, ViewState* state)
    {
        stack->items = (ViewState*)Grow(stack->items, (stack->count + 1) * sizeof(ViewState));
        stack->items[stack->count++] = *state;
    }

    public static void Browser_SetHome(View* v)
    {
        v->home = v->m_viewState;
    }

    public static void Browser_OnNavigateHome(View* v)
    {
        v->m_lastViewState = v->m_viewState;
        v->m_viewState = v->home;
    }

    public static void CWindowBrowser_OnNavigateBack(View* v)
    {
        Navigate(v, &v->m_backStack, &v->m_forwardStack);
    }

    public static void CWindowBrowser_OnNavigateForward(View* v)
    {
        Navigate(v, &v->m_forwardStack, &v->m_backStack);
    }

    /// <summary>
    /// Takes the view to the top state of one stack and keeps the state it leaves on the other.
    /// </summary>
    private static void Navigate(View* v, ViewStateStack* from, ViewStateStack* to)
    {
        if (from->count == 0)
        {
            return;
        }

        Browser_AddViewState(to, &v->m_viewState);
        v->m_lastViewState = v->m_viewState;
        v->m_viewState = from->items[--from->count];
    }

    public static void View_UpdateView(View* v, int flags, bool immediate)
    {
        v->pendingUpdate |= flags;
        if (immediate)
        {
            Draw(v);
        }
    }

    public static void VMAppLib_Invalidate(View* v)
    {
        v->invalidated = true;
    }

    public static float VMAppLib_GetSetGlobalTransparency(View* v, float f)
    {
        float previous = v->transparency;
        v->transparency = f;
        return previous;
    }

    public static HWND__* View_FindViewerWindow(View* v)
    {
        return v->window;
    }

    /// <summary>
    /// One pass of the view's loop: the window reports ready on the first pass, then what updates
    /// and invalidations left pending is drawn.
    /// </summary>
    public static void glutMainLoopEvent(View* v)
    {
        if (!v->windowReady)
        {
            v->windowReady = true;
            Module1.NotifyWindowReady();
        }

        if (v->pendingUpdate != 0 || v->invalidated)
        {
            Draw(v);
        }
    }

    private static void Draw(View* v)
    {
        v->pendingUpdate = 0;
        v->invalidated = false;
        v->framesDrawn++;
    }

    public static void glutCloseProgram()
    {
        DestroyStatics();
    }

    public static void VM3D_EnableClipPlane(int i, bool enable, bool reset)
    {
        while (clipPlanes.Count <= i)
        {
            clipPlanes.Add(false);
        }

        clipPlanes[i] = enable;
    }

    public static bool VM3D_IsClipPlaneEnabled(int i)
    {
        return i < clipPlanes.Count && clipPlanes[i];
    }

    public static void VM3D_RemoveLastClipPlane()
    {
        if (clipPlanes.Count > 0)
        {
            clipPlanes.RemoveAt(clipPlanes.Count - 1);
        }
    }

    public static void VM3D_RemoveAllClipPlanes()
    {
        clipPlanes.Clear();
    }

    public static void InterferenceResolver_Cancel() { clashCancelled = true; }
    public static float InterferenceResolver_GetProgress() { return clashProgress; }
    public static void InterferenceResolver_DrawLines() { clashLinesDrawn = true; }
    public static void InterferenceResolver_ClearVisual() { clashLinesDrawn = false; }

    public static void QuantityVolumeCalc_ClearVisualizations() { visualizations.Clear(); }
    public static void QuantityVolumeCalc_ClearOutOfDateVisualizations() { outOfDateVisualizations.Clear(); }

    public static void QuantityVolumeCalc_VisualizationRemove(VolumeCalculationVisualization* viz)
    {
        visualizations.Remove((IntPtr)viz);
        outOfDateVisualizations.Remove((IntPtr)viz);
    }

    public static void QuantityVolumeCalc_DeleteVisualization(VolumeCalculationVisualization* viz)
    {
        Marshal.FreeHGlobal((IntPtr)viz);
    }

    public static void GardevikViewerRemoteAPI_ExcuteAPIFunction(ulong w, long l)
    {
        remoteRequestW = w;
        remoteRequestL = l;
    }

    /// <summary>
    /// Inserts an object under a new id when the id is negative, or updates the stored object
    /// with that id. Returns the id, or -1 when no object has it.
    /// </summary>
    private static int Store(object obj, int updatedObjectId)
    {
        if (updatedObjectId < 0)
        {
            updatedObjectId = nextObjectId++;
        }
        else if (!objects.ContainsKey(updatedObjectId))
        {
            return -1;
        }

        objects[updatedObjectId] = obj;
        return updatedObjectId;
    }

    public static int InsertVMTexBoard_Modified(VMFileLib_TexBoard obj, int id, bool redraw) { return Store(obj, id); }
    public static int InsertVMBuilding_Modified(VMFileLib_Building obj, int id, bool redraw) { return Store(obj, id); }
    public static int InsertVMFence_Modified(VMFileLib_Fence obj, int id, bool redraw) { return Store(obj, id); }
    public static int InsertVMPipe_Modified(VMFileLib_Pipe obj, int id, bool redraw) { return Store(obj, id); }
    public static int InsertVMTriangleMesh_Modified(VMFileLib_TriangleMesh obj, int id, bool redraw) { return Store(obj, id); }
    public static int InsertVMTriangleMesh_AsSurface_Modified(VMFileLib_TriangleMesh obj, int id, bool redraw) { return Store(obj, id); }
    public static int InsertVMText_Modified(VMFileLib_Text obj, int id, bool redraw) { return Store(obj, id); }
    public static int InsertVMInfo_Modified(VMFileLib_Info obj, int id, int apiVersion, bool redraw) { return Store(obj, id); }
    public static int InsertVMAttribute_Modified(VMFileLib_Attribute obj, int id, bool redraw) { return Store(obj, id); }
    public static int InsertVMAttributeType_Modified(VMFileLib_AttributeType obj, int id, bool redraw) { return Store(obj, id); }
    public static int InsertVMInfo_ToObject_Modified(VMFileLib_Info obj, int id, bool redraw) { return Store(obj, id); }
    public static int InsertVMMaterial_Modified(VMFileLib_Material obj, int id, int apiVersion, bool redraw, int flags) { return Store(obj, id); }

    /// <summary>
    /// A new group is added to the open model, so that its CModelInfo lists it. Fails without one.
    /// </summary>
    public static int InsertVMGroup_Modified(VMFileLib_Group obj, int id, bool redraw)
    {
        if (view == null)
        {
            return -1;
        }

        int result = Store(obj, id);
        if (id < 0)
        {
            CModelInfo* model = view->model;
            model->groups = (VMGroup**)Grow(model->groups, (model->groupCount + 1) * sizeof(VMGroup*));
            VMGroup* group = New<VMGroup>();
            group->obj.id = (ushort)result;
            group->visible = true;
            model->groups[model->groupCount++] = group;
        }

        return result;
    }

    /// <summary>
    /// Makes a surface of the area that the polyline closes and returns its id, or -1 when the
    /// points close no area or no model is open.
    /// </summary>
    public static int MakeAreaIntoSurface(VMFileLib_Point* points, int count, int surfaceId, int mode, double elevation)
    {
        if (view == null || count < 3)
        {
            return -1;
        }

        VMFileLib_Point[] area = new VMFileLib_Point[count];
        for (int i = 0; i < count; i++)
        {
            area[i] = points[i];
        }

        return Store(area, -1);
    }
}
