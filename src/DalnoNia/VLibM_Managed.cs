/*
 * Managed wrappers around the native viewer library GardevikLib. Plain data classes hold clash
 * results, search hits and camera positions. VMGroup and CModelInfo wrap native pointers and read
 * through them on each access; they never free them. CancelationToken and ProgressToken pin an int
 * whose address native code can read and write. GardevikVMModel installs default callbacks into
 * the library's static slots when it is constructed and clears them on Dispose or finalization. It
 * forwards view commands to the single running view, VMViewerLinker.app, and many of its methods
 * throw InvalidOperationException when no view exists.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Drawing;
using VMFileLib;
using VdcCommon;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>
    /// One clash row. The attributes decide which properties a grid shows, their captions and
    /// whether they can be edited. The setters do not raise PropertyChanged; callers must call
    /// OnPropertyChanged themselves after a change.
    /// </summary>
    public class ObjectIntersection : INotifyPropertyChanged
    {
        private ClashStatus _status;
        private ClashResolutions _resolution;
        private int _priority;
        private string _clashtype;
        private string _groupb;
        private string _groupa;
        private uint _id;
        private string _comment;
        private double _size;
        private double _probability;
        private double _risk;

        /// <summary>
        /// New rows start with id 1 and status New; the other fields keep their defaults until
        /// filled in.
        /// </summary>
        public ObjectIntersection() { _id = 1; _status = ClashStatus.New; }

        [Browsable(true), DefaultColumnWidthAttribute(300), DisplayName("Comment")]
        public string Comment { get => _comment; set => _comment = value; }

        [Browsable(true), DisplayName("Resolution")]
        public ClashResolutions Resolution { get => _resolution; set => _resolution = value; }

        [ReadOnly(true), Browsable(true), DisplayName("Status")]
        public ClashStatus status { get => _status; set => _status = value; }

        /// <summary>
        /// Risk, Probability, priority and Size are stored exactly as given; no setter derives or
        /// checks them, and the tooltips only describe them.
        /// </summary>
        [DisplayName("Risk value"), ReadOnly(true), Tooltip("Value x Tolerance % \nValue of the clash modified by the tolerance %")]
        public double Risk { get => _risk; set => _risk = value; }

        [ReadOnly(true), Tooltip("Overlapping distance of tolerances per sum of tolerances \nFor actual clash always 100%. \n(Probability of the clash to occur)"), DisplayName("Tolerance %")]
        public double Probability { get => _probability; set => _probability = value; }

        [ReadOnly(true), Tooltip("Value of the clash based on the sum of group values"), DisplayName("Value")]
        public int priority { get => _priority; set => _priority = value; }

        [ReadOnly(true), Tooltip("Distance of the overlap of objects including the tolerance distances"), DisplayName("Size")]
        public double Size { get => _size; set => _size = value; }

        [ReadOnly(true), DisplayName("Clash Type")]
        public string clashtype { get => _clashtype; set => _clashtype = value; }

        [ReadOnly(true), DisplayName("Group B")]
        public string groupB { get => _groupb; set => _groupb = value; }

        [ReadOnly(true), DisplayName("Group A")]
        public string groupA { get => _groupa; set => _groupa = value; }

        [ReadOnly(true), DisplayName("Id")]
        public uint id { get => _id; set => _id = value; }

        /// <summary>
        /// Typed as ValueType, so whatever struct is assigned is held boxed.
        /// </summary>
        public System.ValueType viewP;
        public System.ValueType lookAt;
        public string hash;
        public bool washandled;
        public bool isactualclash;
        public double diagonalsize;
        public int intersectionindex;
        public double minDist;

        public List<VdcCommon.Geometry.VdcLine3D> lines;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(propertyName)
            );
        }
    }

    public class SearchObjectResult
    {
        public string data;
        public string type;

        public SearchObjectResult(string data, string type)
        {
            this.data = data;
            this.type = type;
        }
    }

    public class SearchObjectInfo
    {
        /// <summary>
        /// Fetches the native instance again on every read; nothing is cached here.
        /// </summary>
        unsafe protected GardevikLib.SearchObjectInfo* searchobj
        {
            get
            {
                return GardevikLib.GetSearchObjectInfoInstance();
            }
        }

        public static SearchObjectInfo instance = null;

        /// <summary>
        /// Write-only: ensures the library is loaded, then passes the value to the native select
        /// call with false as the third argument.
        /// </summary>
        public unsafe bool highlight { set { GardevikLib.EnsureLoaded(); GardevikLib.SearchObjectInfo_Select(GardevikLib.GetSearchObjectInfoInstance(), value, false); } }
        SearchResultsChanged _OnSearchResultsChanged;
        public SearchResultsChanged OnSearchResultsChanged
        {
            get
            {
                return _OnSearchResultsChanged;
            }
            set
            {
                _OnSearchResultsChanged = value;
            }
        }
    }

    /// <summary>
    /// Camera view point, look-at point and tilt, each held as a boxed VMFileLib_Point.
    /// </summary>
    public class CameraPosition
    {
        public ValueType viewP;
        public ValueType lookAt;
        public ValueType tilt;
        public bool bRelativeToSurface;

        /// <summary>
        /// Fills all three points with default values, so none of them is null after construction.
        /// </summary>
        public CameraPosition()
        {
            VMFileLib_Point pt1 = new VMFileLib_Point();
            VMFileLib_Point pt2 = new VMFileLib_Point();
            VMFileLib_Point pt3 = new VMFileLib_Point();

            viewP = pt1;
            lookAt = pt2;
            tilt = pt3;
        }

    }

    /// <summary>
    /// Wraps a native group pointer without owning it; each property reads or writes native memory
    /// directly.
    /// </summary>
    public class VMGroup
    {
        unsafe private GardevikLib.VMGroup* p
        {
            get
            {
                return _native;
            }
            set
            {
                _native = value;
            }
        }

        unsafe public VMGroup(GardevikLib.VMGroup* native)
        {
            _native = native;
        }

        unsafe private GardevikLib.VMGroup* _native;

        /// <summary>
        /// Id goes through the VMObject entry points. On set the int is cut to UInt16, so 70000 is
        /// stored as 4464.
        /// </summary>
        unsafe public int Id { get { return GardevikLib.VMObject_getId((GardevikLib.VMObject*)_native); } set { GardevikLib.VMObject_setId((GardevikLib.VMObject*)_native, (UInt16)value); } }

        /// <summary>
        /// Both setters pass 0 as the third native argument.
        /// </summary>
        unsafe public bool Visible { [return: MarshalAs(UnmanagedType.U1)] get { return GardevikLib.VMGroup_IsVisible(_native); } [param: MarshalAs(UnmanagedType.U1)] set { GardevikLib.VMGroup_SetVisible(_native, value, 0); } }

        unsafe public bool Highlighted { [return: MarshalAs(UnmanagedType.U1)] get { return GardevikLib.VMGroup_IsHighlighted(_native); } [param: MarshalAs(UnmanagedType.U1)] set { GardevikLib.VMGroup_SetHighlighted(_native, value,0); } }
    }
    /// <summary>
    /// Wraps a native model pointer without owning it.
    /// </summary>
    public class CModelInfo
    {
        unsafe private GardevikLib.CModelInfo* _native;

        unsafe public GardevikLib.CModelInfo* p { get { return _native; } set { _native = value; } }

        unsafe public CModelInfo(GardevikLib.CModelInfo* native)
        {
            _native = native;
        }

        /// <summary>
        /// Converts the native wide-string field to a managed string on every read.
        /// </summary>
        unsafe public string Filename { get { return Module1.GetManagedStringW(&_native->filename); } }

        /// <summary>
        /// Lists the model's native groups, read on every call. The private setter always throws,
        /// so the list cannot be assigned.
        /// </summary>
        unsafe public List<VMGroup> refGroups { get { List<VMGroup> groups = new List<VMGroup>(); for (int i = 0; i < _native->groupCount; i++) groups.Add(new VMGroup(_native->groups[i])); return groups; } private set { throw new NotSupportedException(); } }
    }

    /// <summary>
    /// Pins a boxed int so native code can poll its address for a cancel flag. Only Dispose() frees
    /// the pin, and the pointer must not be used after that.
    /// </summary>
    public class CancelationToken : IDisposable
    {
        GCHandle handle;
        IntPtr canceledPtr;

        public CancelationToken()
        {

            // Allocating with 0 boxes a zero int, so a new token reads as not canceled. The pin
            // keeps its address fixed for native code.
            handle = GCHandle.Alloc(0, GCHandleType.Pinned);
            canceledPtr = handle.AddrOfPinnedObject();
        }

        unsafe public bool Canceled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return *(int*)canceledPtr.ToPointer() != 0; }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                *(int*)canceledPtr.ToPointer() = value ? 1 : 0;
            }
        }

        public IntPtr GetCanceledPtr()
        {
            return canceledPtr;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                handle.Free();
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Same pinned-int pattern as CancelationToken; here native code can write a progress value
    /// that the Progress property reads.
    /// </summary>
    public class ProgressToken : IDisposable
    {
        GCHandle handle;
        IntPtr progressPtr;

        public ProgressToken()
        {

            handle = GCHandle.Alloc(0, GCHandleType.Pinned);
            progressPtr = handle.AddrOfPinnedObject();
        }

        unsafe public int Progress { get { return *(int*)progressPtr.ToPointer(); } set { *(int*)progressPtr.ToPointer() = value; } }

        public IntPtr GetProgressPtr()
        {
            return progressPtr;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                handle.Free();
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }

    public class JffExportException : Exception
    {
        public JffExportException() : base() { }
        public JffExportException(string message) : base(message) { }
    }

    /// <summary>
    /// Win32 imports used to hard-exit the process and to move, resize, show or hide the viewer
    /// window.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool TerminateProcess(IntPtr hProcess, uint uExitCode);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
    }

    public partial class GardevikVMModel : IDisposable
    {
        /// <summary>
        /// Throws when no view exists; otherwise returns the one shared view pointer.
        /// </summary>
        unsafe public GardevikLib.View* GetView()
        {
            if(VMViewerLinker.app == null)
            {
                throw new System.InvalidOperationException();
            }
            return VMViewerLinker.app;
        }

        /// <summary>
        /// Builds a new CameraPosition on every read.
        /// </summary>
        public CameraPosition camerapos { get { return getCameraPosition(false); } }

        public bool m_ViewerVisible;

        [NonSerialized]
        public System.IntPtr m_hWnd;
        [NonSerialized]
        public System.Windows.Forms.Control m_Parent;
        [NonSerialized]
        public System.Windows.Forms.Control m_ViewerPanel;
        [NonSerialized]
        public static GardevikVMModel m_Instance;

        public string m_ModelFile;

        private DelegateOnModelLoaded _OnModelLoaded;
        public DelegateOnModelLoaded OnModelLoaded
        {
            get
            {
                return _OnModelLoaded;
            }
            set
            {
                _OnModelLoaded = value;
            }
        }

        private DelegateSimple _OnConfigChanged;
        public DelegateSimple OnConfigChanged
        {
            get
            {
                return _OnConfigChanged;
            }
            set
            {
                _OnConfigChanged = value;
            }
        }

        public DelegateObjectSelection m_ObjectInfoDelegate;
        public DelegateMeasurement m_MeasurementDelegate;

        public FuncSelectionEnded m_funcSelectionEnded;
        public FuncPropertyChanged m_funcSelectionPropertyChanged;
        public static FuncPickObjectEnded g_funcPickObjectEnded;

        public static FuncInvokeViewPointMarkerCb g_funcInvokeViewPointMarkerCb;


        /// <summary>
        /// Numbers each model in construction order, so the third model gets 3. It then overwrites
        /// the library-wide callback slots with the defaults, replacing whatever an earlier model
        /// installed.
        /// </summary>
        public unsafe GardevikVMModel()
        {
            m_modelNumber = ++g_modelsConstructed;
            GardevikLib.exportCompletedCallback = DefaultDelegates.DefaultOnExportCompletedCallback;
            GardevikLib.pickObjectCallback = DefaultDelegates.DefaultPickObjectCallback;
            GardevikLib.versionCheckCallback = DefaultDelegates.DefaultVersionCheckCallback;
            GardevikLib.invokeViewPointMarkerCallback = DefaultDelegates.DefaultInvokeViewPointMarkerCallback;
            GardevikLib.stepCompletedCallback = DefaultDelegates.DefaultStepCompletedCallback;
            GardevikLib.intersectionDetectionCompletedCallback = DefaultDelegates.DefaultDetectionCompletedCallback;
            GardevikLib.applicationConfigChangedCallback = DefaultDelegates.DefaultApplicationConfigChangedCallback;
        }

        /// <summary>
        /// Clears the same seven slots the constructor fills.
        /// </summary>
        public unsafe void ResetEvents()
        {
            GardevikLib.exportCompletedCallback = null;
            GardevikLib.pickObjectCallback = null;
            GardevikLib.versionCheckCallback = null;
            GardevikLib.invokeViewPointMarkerCallback = null;
            GardevikLib.stepCompletedCallback = null;
            GardevikLib.intersectionDetectionCompletedCallback = null;
            GardevikLib.applicationConfigChangedCallback = null;
        }

        /// <summary>
        /// Only ever incremented, so the most recently constructed model always holds the highest
        /// number.
        /// </summary>
        private static int g_modelsConstructed;
        private readonly int m_modelNumber;

        /// <summary>
        /// Also clears the shared hooks when the finalizer runs, so a collected model leaves no
        /// callbacks behind, unless a newer model has installed them since.
        /// </summary>
        ~GardevikVMModel()
        {
            // For example, if models 1 and 2 exist and model 1 is collected, 1 differs from 2, so
            // model 2's hooks stay in place.
            if (m_modelNumber == g_modelsConstructed)
            unsafe
            {
                /* reset the on-events delegates, so we can check if their set or not outside of within the librarys context */
                GardevikLib.exportCompletedCallback = null;
                GardevikLib.pickObjectCallback = null;
                GardevikLib.versionCheckCallback = null;
                GardevikLib.invokeViewPointMarkerCallback = null;
                GardevikLib.stepCompletedCallback = null;
                GardevikLib.intersectionDetectionCompletedCallback = null;
                GardevikLib.applicationConfigChangedCallback = null;
            }
        }

        /// <summary>
        /// Lists the running viewer's open model. The private setter always throws, so the list
        /// cannot be assigned.
        /// </summary>
        unsafe public List<CModelInfo> Imports { get { return new List<CModelInfo> { new CModelInfo(GetView()->model) }; } private set { throw new NotSupportedException(); } }

        public void CancelIntersectionCalculation()
        {
            GardevikLib.InterferenceResolver_Cancel();
        }

        public float GetClashDetectionProgress()
        {
            return GardevikLib.InterferenceResolver_GetProgress();
        }

        public void DrawClashLines()
        {
            GardevikLib.InterferenceResolver_DrawLines();
        }

    /// <summary>
    /// The plane index and both flags go straight to the native call without any range check.
    /// </summary>
    public void EnableClipPlane(int i, [MarshalAs(UnmanagedType.U1)] bool enable, [MarshalAs(UnmanagedType.U1)] bool reset)
        {
            GardevikLib.VM3D_EnableClipPlane(i, enable, reset);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsClipPlaneEnabled(int i)
        {
            return GardevikLib.VM3D_IsClipPlaneEnabled(i);
        }

        public void RemoveLastClipPlane()
        {
            GardevikLib.VM3D_RemoveLastClipPlane();
        }

        public void RemoveAllClipPlanes()
        {
            GardevikLib.VM3D_RemoveAllClipPlanes();
        }

        unsafe public void SetGlobalTransparency(float f)
        {
            // Does nothing when no view exists, unlike most methods here, which throw.
            if(VMViewerLinker.app != null)
                GardevikLib.VMAppLib_GetSetGlobalTransparency(VMViewerLinker.app,f);
        }

        unsafe public void SaveCurrentNavigationStep()
        {
            if(VMViewerLinker.app != null)
            {
                // Pushes the current view state onto the back stack and the last view state onto
                // the forward stack.
                GardevikLib.View* view = VMViewerLinker.app;
                GardevikLib.Browser_AddViewState(&view->m_backStack, &view->m_viewState);
                view = VMViewerLinker.app;
                GardevikLib.Browser_AddViewState(&view->m_forwardStack, &view->m_lastViewState);
            }
        }

        unsafe public void ClearIntersectionResults()
        {
            // Clears the clash visuals, then redraws so the removal shows.
            GardevikLib.InterferenceResolver_ClearVisual();
            GardevikLib.View_UpdateView(VMViewerLinker.app, 0, false);
        }

        unsafe public void ShowIntersectionResults([MarshalAs(UnmanagedType.U1)] bool interLinesVisible)
        {
            // Sets a library global, then redraws so the change shows.
            GardevikLib.VM3D_intersectionsVisible = interLinesVisible;
            GardevikLib.View_UpdateView(VMViewerLinker.app, 0, false);
        }

        unsafe public void GlutTasks()
        {
            GardevikLib.EnsureLoaded();
            if (VMViewerLinker.app == null)
            {
                throw new System.InvalidOperationException();
            }
            else
            {
                // Runs a single pass of the GLUT event loop, so the host must keep calling it for
                // the view to respond.
                GardevikLib.glutMainLoopEvent(VMViewerLinker.app);
            }
        }

        public static unsafe void RestoreVMOpenglContext()
        {
            GardevikLib.EnsureLoaded();
            if (VMViewerLinker.app == null)
            {
                throw new System.InvalidOperationException();
            }
        }
        /// <summary>
        /// The delegate is stored only if the library is loaded and a view exists; otherwise this
        /// throws first.
        /// </summary>
        public unsafe void TrackObjectInfo(DelegateObjectSelection func)
        {
            GardevikLib.EnsureLoaded();
            if (VMViewerLinker.app == null)
            {
                throw new System.InvalidOperationException();
            }
            m_ObjectInfoDelegate = func;
        }

        public void TrackMeasurement(DelegateMeasurement func)
        {
            m_MeasurementDelegate = func;
        }

        /// <summary>
        /// With no view this does nothing. The overload below casts the enum flags to the same int.
        /// </summary>
        public unsafe void UpdateView(int flags, [Optional, MarshalAs(UnmanagedType.U1)] bool bImmidiateUpdate)
        {
            if (VMViewerLinker.app != null)
            {
                GardevikLib.View_UpdateView(VMViewerLinker.app, flags, bImmidiateUpdate);
            }
        }

        public unsafe void UpdateView(UpdateViewFlags flags, [Optional, MarshalAs(UnmanagedType.U1)] bool bImmidiateUpdate)
        {
            if (VMViewerLinker.app != null)
            {
                GardevikLib.View_UpdateView(VMViewerLinker.app, (int)flags, bImmidiateUpdate);
            }
        }

        /// <summary>
        /// Closes GLUT, then ends the process with exit code 1. Nothing after this runs, including
        /// Dispose calls and finalizers.
        /// </summary>
        public static unsafe void CloseGlut()
        {
            GardevikLib.EnsureLoaded();
            if (VMViewerLinker.app == null)
            {
                throw new System.InvalidOperationException();
            }
            GardevikLib.glutCloseProgram();
            // hard exit!
            NativeMethods.TerminateProcess(NativeMethods.GetCurrentProcess(), 1);
        }

        /// <summary>
        /// The callback stays for intermediate events and is dropped after the final one (bEnded).
        /// A new selection therefore needs the delegate set again. A cancel without bEnded keeps
        /// it.
        /// </summary>
        public void EventSelection([MarshalAs(UnmanagedType.U1)] bool bEnded, [MarshalAs(UnmanagedType.U1)] bool bCancelled, PolyLine selArea)
        {
            if (m_funcSelectionEnded != null)
            {
                m_funcSelectionEnded(bEnded, bCancelled, selArea);
                if (bEnded)
                {
                    m_funcSelectionEnded = null;
                }
            }
        }

        private NativeKeyEventHandler _KeyDown;

        /// <summary>
        /// Explicit accessors over a private field, so only raise_KeyDown can fire the event.
        /// </summary>
        public event NativeKeyEventHandler KeyDown
        {
            add
            {
                _KeyDown += value;
            }
            remove
            {
                _KeyDown -= value;
            }
        }


        /// <summary>
        /// The key is marshalled as one UTF-16 code unit.
        /// </summary>
        public void raise_KeyDown([MarshalAs(UnmanagedType.U2)] char key, int flags)
        {
            if (_KeyDown != null)
                _KeyDown(key, flags);
        }

        private FuncPropertyChanged _LocationUpdated;

        public event FuncPropertyChanged LocationUpdated
        {
            add
            {
                _LocationUpdated += value;
            }
            remove
            {
                _LocationUpdated -= value;
            }
        }


        public void raise_LocationUpdated()
        {
            if (_LocationUpdated != null)
                _LocationUpdated();
        }

        public unsafe void SetHome()
        {
            if (VMViewerLinker.app == null)
            {
                throw new System.InvalidOperationException();
            }
            GardevikLib.Browser_SetHome(VMViewerLinker.app);
        }

        public unsafe void OnNavigateHome()
        {
            if (VMViewerLinker.app == null)
            {
                throw new System.InvalidOperationException();
            }
            GardevikLib.Browser_OnNavigateHome(VMViewerLinker.app);
        }

        public unsafe void OnNavigateBack()
        {
            if (VMViewerLinker.app == null)
            {
                throw new System.InvalidOperationException();
            }
            GardevikLib.CWindowBrowser_OnNavigateBack(VMViewerLinker.app);
        }

        public unsafe void OnNavigateForward()
        {
            if (VMViewerLinker.app == null)
            {
                throw new System.InvalidOperationException();
            }
            GardevikLib.CWindowBrowser_OnNavigateForward(VMViewerLinker.app);
        }

        public unsafe System.IntPtr FindViewerWindow()
        {
            // No check for a missing view; the pointer is passed on as it is, even when null.
            return new System.IntPtr(GardevikLib.View_FindViewerWindow(VMViewerLinker.app));
        }

        public unsafe void UpdateWindow([MarshalAs(UnmanagedType.U1)] bool visible)
        {
            GardevikLib.EnsureLoaded();
            if (VMViewerLinker.app == null)
            {
                throw new System.InvalidOperationException();
            }

            // With no window handle, nothing happens after the view checks. m_ViewerPanel must be
            // set, because its size is read.
            if (m_hWnd != IntPtr.Zero)
            {
                // These are SWP_HIDEWINDOW and SWP_SHOWWINDOW. Together with 4 (SWP_NOZORDER) and
                // 32 (SWP_FRAMECHANGED), showing gives the flags 64|4|32 = 100.
                int actionshowhide = visible == false ? /* hide */ 128 : /* show */ 64;

                NativeMethods.SetWindowPos(m_hWnd, IntPtr.Zero, 0, 0, m_ViewerPanel.Width, m_ViewerPanel.Height, (uint)(actionshowhide) | 4 | 32);

                if (VMViewerLinker.app == null)
                {
                    throw new System.InvalidOperationException();
                }

                GardevikLib.View_UpdateView(VMViewerLinker.app, 4096, false);
            }
        }

        public unsafe void InvalidateWindow()
        {
            if (VMViewerLinker.app == null)
            {
                throw new System.InvalidOperationException();
            }
            GardevikLib.VMAppLib_Invalidate(VMViewerLinker.app);
        }

        public unsafe void DispatchRemoteAPIRequest(System.IntPtr w, System.IntPtr l)
        {
            GardevikLib.EnsureLoaded();
            if (VMViewerLinker.app == null)
            {
                throw new System.InvalidOperationException();
            }
            // w is read through ToInt32, which on a 64-bit process throws OverflowException for
            // values outside the int range.
            GardevikLib.GardevikViewerRemoteAPI_ExcuteAPIFunction((ulong)w.ToInt32(), l.ToInt64());
        }

        public static unsafe void EnableOculus([MarshalAs(UnmanagedType.U1)] bool state)
        {
            // The flag is inverted: true stores 0 and false stores 1.
            VMViewerLinker.fullscreenMode = (sbyte)(state == false ? 1 : 0);
        }

        /// <summary>
        /// Both branches clear all seven callback slots. Unlike the finalizer, this does not check
        /// whether this model is the most recent one.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // reset the on-events delegates, so we can check if their set or not outside of within the librarys context
                GardevikLib.exportCompletedCallback = null;
                GardevikLib.pickObjectCallback = null;
                GardevikLib.versionCheckCallback = null;
                GardevikLib.invokeViewPointMarkerCallback = null;
                GardevikLib.stepCompletedCallback = null;
                GardevikLib.intersectionDetectionCompletedCallback = null;
                GardevikLib.applicationConfigChangedCallback = null;
            }
            else
            {
                // reset the on-events delegates, so we can check if their set or not outside of within the librarys context
                GardevikLib.exportCompletedCallback = null;
                GardevikLib.pickObjectCallback = null;
                GardevikLib.versionCheckCallback = null;
                GardevikLib.invokeViewPointMarkerCallback = null;
                GardevikLib.stepCompletedCallback = null;
                GardevikLib.intersectionDetectionCompletedCallback = null;
                GardevikLib.applicationConfigChangedCallback = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);

            // Suppresses the finalizer, so a disposed model never runs the counter check in
            // ~GardevikVMModel.
            GC.SuppressFinalize(this);
        }
    }
}
