/*
 * Checks that notifications raised through Module1's static entry points reach the handlers a
 * started viewer offers. Those handlers are instance events, handler fields, static hooks on
 * GardevikVMModel and GardevikLib, and the search and sun-angle dialog handlers. Host.Start resets
 * the engine statics first, so hooks from earlier tests don't carry over. Each test collects what
 * its handlers saw and compares the exact sequence, so both the order and the number of calls are
 * checked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace DalnoNia.Tests
{
    public unsafe class NotificationTests
    {
        [Fact]
        public void KeyDownAndLocationUpdatedReachTheirEvents()
        {
            GardevikVMModel model = Host.Start();
            string seen = "";
            // Key and flags are concatenated: 'k' and 2 give "k2", and the location event appends
            // "L". So "k2L" shows that each event fired once, in call order.
            model.KeyDown += (key, flags) => seen += key + flags.ToString();
            model.LocationUpdated += () => seen += "L";
            Module1.NotifyKeyDown('k', 2);
            Module1.NotifyLocationUpdated();
            Assert.Equal("k2L", seen);
        }

        [Fact]
        public void ASelectionIsReportedWhileItRunsAndItsHandlerIsDroppedAtItsEnd()
        {
            GardevikVMModel model = Host.Start();
            List<string> seen = new List<string>();
            // A null area is written as "-". Otherwise the point count and the y of the second
            // point are written.
            model.m_funcSelectionEnded = (ended, cancelled, area) => seen.Add(ended + " " + cancelled + " " + (area == null ? "-" : area.points.Count + " " + area.points[1].y));
            // Only points[1].y is set, to 4, which gives the expected "2 4". The stack memory
            // lives only as long as this method, which is enough because every notify call here is
            // synchronous.
            GardevikLib.Point3d* points = stackalloc GardevikLib.Point3d[2];
            points[1].y = 4;
            GardevikLib.PolyLine pline = new GardevikLib.PolyLine { points = points, count = 2 };

            // While selection runs, this must report "False False 2 4". The mode event ends
            // selection and reports "True True -". The second selection event must then add
            // nothing, showing the handler was dropped.
            Module1.NotifySelectionEvent(&pline);
            Module1.NotifySelectionModeEvent(null, true);
            Module1.NotifySelectionEvent(&pline);
            Assert.Equal(new[] { "False False 2 4", "True True -" }, seen);
        }

        [Fact]
        public void ASelectionPropertyChangeIsPostedToTheUiThread()
        {
            GardevikVMModel model = Host.Start();
            // Reading Handle forces the form's window to be created, so there is a window to post
            // the call to.
            IntPtr handle = model.m_Parent.Handle;
            int calls = 0;
            model.m_funcSelectionPropertyChanged = () => calls++;
            Module1.PostSelectionPropertyChanged();
            // No call right after posting shows the handler is queued, not run inline.
            // Application.DoEvents pumps the message queue and runs it exactly once.
            Assert.Equal(0, calls);
            Application.DoEvents();
            Assert.Equal(1, calls);
        }

        [Fact]
        public void HooksInstalledByTheConstructorHandOnUntilResetOrDisposed()
        {
            GardevikVMModel model = Host.Start();
            List<string> seen = new List<string>();
            model.OnConfigChanged = () => seen.Add("config");
            // These two hooks are static fields on the type, not on the model instance.
            GardevikVMModel.g_funcInvokeViewPointMarkerCb = id => seen.Add("marker " + id);
            GardevikVMModel.g_funcPickObjectEnded = id => seen.Add("pick " + id);
            GardevikLib.applicationConfigChangedCallback();
            GardevikLib.invokeViewPointMarkerCallback(7);
            GardevikLib.pickObjectCallback(3);
            // No handler is set for export, so this call must neither throw nor add to the list.
            // That is why the list expects three entries.
            GardevikLib.exportCompletedCallback();
            Assert.Equal(new[] { "config", "marker 7", "pick 3" }, seen);

            // ResetEvents must clear the pick and config hooks. Disposing even a fresh model must
            // clear the marker and step hooks.
            model.ResetEvents();
            Assert.Null(GardevikLib.pickObjectCallback);
            Assert.Null(GardevikLib.applicationConfigChangedCallback);
            new GardevikVMModel().Dispose();
            Assert.Null(GardevikLib.invokeViewPointMarkerCallback);
            Assert.Null(GardevikLib.stepCompletedCallback);
        }

        [Fact]
        public void SearchResultsAndSunAngleDialogNotificationsReachTheirHandlers()
        {
            List<string> seen = new List<string>();
            // With no instance, and then with an instance that has no handler, the notification
            // must do nothing and must not throw.
            SearchObjectInfo.instance = null;
            Module1.NotifySearchResultsChanged();
            SearchObjectInfo.instance = new SearchObjectInfo();
            Module1.NotifySearchResultsChanged();
            SearchObjectInfo.instance.OnSearchResultsChanged = () => seen.Add("search");
            SunAngleDLG.OnSunAngleDlgVisibilityChanged = visible => seen.Add("sun " + visible);
            Module1.NotifySearchResultsChanged();
            Module1.NotifySunAngleDlgVisibilityChanged(true);
            Assert.Equal(new[] { "search", "sun True" }, seen);
        }
    }
}
