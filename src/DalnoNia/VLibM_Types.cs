using System;
using System.Collections.Generic;

namespace DalnoNia
{
    public delegate void SearchResultsChanged();
    public delegate void SunAngleDlgVisibilityChanged(bool visible);
    public delegate void DelegateSimple();
    public delegate void FuncPropertyChanged();
    public delegate void FuncSelectionEnded(bool bEnded, bool bCancelled, PolyLine selArea);
    public delegate void FuncInvokeViewPointMarkerCb(int markerId);
    public delegate void NativeKeyEventHandler(char key, int flags);
    public delegate void DelegateOnModelLoaded();
    public delegate void DelegateObjectSelection();
    public delegate void DelegateMeasurement();
    public delegate void FuncPickObjectEnded(int objectId);

    public enum ClashStatus
    {
        New
    }

    public enum ClashResolutions
    {
    }

    public enum UpdateViewFlags
    {
    }

    /// <summary>
    /// The tooltip that the host's grid shows for a property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text) { Text = text; }

        public string Text { get; }
    }

    /// <summary>
    /// The width in pixels of a property's column in the host's grid.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultColumnWidthAttribute : Attribute
    {
        public DefaultColumnWidthAttribute(int width) { Width = width; }

        public int Width { get; }
    }

    /// <summary>
    /// A managed copy of a native polyline's points. A null native polyline gives null.
    /// </summary>
    public class PolyLine
    {
        public List<GardevikLib.Point3d> points = new List<GardevikLib.Point3d>();

        public static unsafe PolyLine FromNative(GardevikLib.PolyLine* native)
        {
            if (native == null)
            {
                return null;
            }

            PolyLine pline = new PolyLine();
            for (int i = 0; i < native->count; i++)
            {
                pline.points.Add(native->points[i]);
            }

            return pline;
        }
    }

    public class QuantityVolumeResult
    {
    }

    /// <summary>
    /// The running viewer: its view, null while none is started, and its full-screen mode.
    /// </summary>
    public static unsafe class VMViewerLinker
    {
        public static GardevikLib.View* app;
        public static sbyte fullscreenMode;
    }

    /// <summary>
    /// The callbacks that GardevikVMModel installs on the engine's hooks. Each hands on to the
    /// receiver that the library holds for it; those with no receiver do nothing.
    /// </summary>
    public static class DefaultDelegates
    {
        public static void DefaultOnExportCompletedCallback() { }

        public static void DefaultPickObjectCallback(int objectId)
        {
            if (GardevikVMModel.g_funcPickObjectEnded != null)
            {
                GardevikVMModel.g_funcPickObjectEnded(objectId);
            }
        }

        public static void DefaultVersionCheckCallback() { }

        public static void DefaultInvokeViewPointMarkerCallback(int markerId)
        {
            Module1.InvokeViewPointMarkerCallback(markerId);
        }

        public static void DefaultStepCompletedCallback() { }

        public static void DefaultDetectionCompletedCallback() { }

        public static void DefaultApplicationConfigChangedCallback()
        {
            Module1.NotifyConfigChanged();
        }
    }
}
