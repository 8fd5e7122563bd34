/*
 * Exercises GardevikVMModel against the engine's static state in GardevikLib and
 * VMViewerLinker.app. It covers start-up, calls made without a viewer, view updates, navigation,
 * clip planes, clash results, inserting groups and objects, search highlighting and volume
 * visualizations. Most tests use Host.Start, which resets the statics, starts the viewer and runs
 * one GlutTasks pass. Tests that need no viewer call Host.Reset directly. Effects are checked by
 * reading engine fields through the View pointer, and the assembly turns off test parallelization
 * because all tests share these statics.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VMFileLib;
using Xunit;

namespace DalnoNia.Tests
{
    public unsafe class ViewerTests
    {
        [Fact]
        public void StartTakesTheWindowFitsItAndListsTheModelFile()
        {
            GardevikVMModel model = Host.Create();
            bool loaded = false;
            model.OnModelLoaded = () => loaded = true;

            // StartViewer registers the instance at once, but OnModelLoaded must wait for the
            // first GlutTasks pass.
            model.StartViewer();
            Assert.Same(model, GardevikVMModel.m_Instance);
            Assert.False(loaded);

            // After the first pass, the window handle is found and exactly one frame has been
            // drawn.
            model.GlutTasks();
            Assert.True(loaded);
            Assert.NotEqual(IntPtr.Zero, model.m_hWnd);
            Assert.Equal(model.FindViewerWindow(), model.m_hWnd);
            Assert.Equal(1, VMViewerLinker.app->framesDrawn);
            // Imports holds a single entry, named after the m_ModelFile that Host.Create set.
            Assert.Equal("site.vmf", model.Imports.Single().Filename);
        }

        [Fact]
        public void WithoutAViewerCallsThatNeedOneThrowAndTheOthersDoNothing()
        {
            // Reset clears both m_Instance and VMViewerLinker.app, so no viewer exists.
            Host.Reset();
            GardevikVMModel model = new GardevikVMModel();
            Action[] calls =
            {
                () => model.GetView(), () => model.GlutTasks(), () => GardevikVMModel.RestoreVMOpenglContext(),
                () => model.TrackObjectInfo(null), () => model.SetHome(), () => model.OnNavigateHome(),
                () => model.OnNavigateBack(), () => model.OnNavigateForward(), () => model.UpdateWindow(true),
                () => model.InvalidateWindow(), () => model.DispatchRemoteAPIRequest(IntPtr.Zero, IntPtr.Zero),
                () => GardevikVMModel.CloseGlut(), () => model.getCameraPosition(false), () => model.Imports.Count(),
            };
            // Every call that needs the viewer must throw InvalidOperationException, and this
            // includes enumerating Imports.
            foreach (Action call in calls)
            {
                Assert.Throws<InvalidOperationException>(call);
            }

            // These calls must return silently without a viewer, while InsertVMGroup reports
            // failure as -1.
            model.SetGlobalTransparency(0.5f);
            model.SaveCurrentNavigationStep();
            model.UpdateView(1);
            model.UpdateView((UpdateViewFlags)1, true);
            Module1.NotifyKeyDown('k', 0);
            Module1.NotifyConfigChanged();
            Module1.NotifySelectionEvent(null);
            Assert.Equal(-1, VmViewerRemoteUpdateModelInsertion.InsertVMGroup(new VMFileLib_Group(), -1));
        }

        [Fact]
        public void DrivingTheViewReachesTheEngine()
        {
            GardevikVMModel model = Host.Start();
            GardevikLib.View* view = VMViewerLinker.app;

            // UpdateView(2) only stores the flag as pending. With flag 8 and true, the pending
            // update is consumed and a second frame is drawn.
            model.UpdateView(2);
            Assert.Equal(2, view->pendingUpdate);
            model.UpdateView((UpdateViewFlags)8, true);
            Assert.Equal(0, view->pendingUpdate);
            Assert.Equal(2, view->framesDrawn);

            // Invalidating sets a flag, and the next GlutTasks pass clears it and draws the third
            // frame.
            model.InvalidateWindow();
            Assert.True(view->invalidated);
            model.GlutTasks();
            Assert.False(view->invalidated);
            Assert.Equal(3, view->framesDrawn);

            model.SetGlobalTransparency(0.25f);
            Assert.Equal(0.25f, view->transparency);

            // Each UpdateWindow call leaves 4096 pending while a window handle exists. Once m_hWnd
            // is zero, UpdateWindow(true) must leave 0 pending.
            model.UpdateWindow(false);
            Assert.Equal(4096, view->pendingUpdate);
            model.GlutTasks();
            model.UpdateWindow(true);
            Assert.Equal(4096, view->pendingUpdate);
            model.GlutTasks();
            model.m_hWnd = IntPtr.Zero;
            model.UpdateWindow(true);
            Assert.Equal(0, view->pendingUpdate);

            // The first argument arrives as an unsigned value and the second as a signed one.
            model.DispatchRemoteAPIRequest((IntPtr)7, (IntPtr)9);
            Assert.Equal(7ul, GardevikLib.remoteRequestW);
            Assert.Equal(9L, GardevikLib.remoteRequestL);
        }

        [Fact]
        public void NavigationMovesTheViewAndCameraPosReportsIt()
        {
            GardevikVMModel model = Host.Start();
            GardevikLib.View* view = VMViewerLinker.app;
            // Home is saved with viewP.x 1 and lookAt.y 5. The engine's last state then holds that
            // pose while the current x moves to 2.
            view->m_viewState.viewP.x = 1;
            view->m_viewState.lookAt.y = 5;
            model.SetHome();
            // The user turns the camera: the engine keeps the state it leaves.
            view->m_lastViewState = view->m_viewState;
            view->m_viewState.viewP.x = 2;

            // After saving, forward must report x 1 and back must report x 2. Home returns to x 1,
            // y 5.
            model.SaveCurrentNavigationStep();
            model.OnNavigateForward();
            Assert.Equal(1, ((VMFileLib_Point)model.camerapos.viewP).x);
            model.OnNavigateBack();
            Assert.Equal(2, ((VMFileLib_Point)model.camerapos.viewP).x);
            model.OnNavigateHome();
            CameraPosition position = model.camerapos;
            Assert.Equal(1, ((VMFileLib_Point)position.viewP).x);
            Assert.Equal(5, ((VMFileLib_Point)position.lookAt).y);
            // camerapos is not relative to the surface, while getCameraPosition(true) asks for a
            // position that is.
            Assert.False(position.bRelativeToSurface);
            Assert.True(model.getCameraPosition(true).bRelativeToSurface);
        }

        [Fact]
        public void ClipPlanesAreEnabledAskedAndRemoved()
        {
            GardevikVMModel model = Host.Start();
            // Planes 0 and 2 are enabled with different third arguments, and plane 1 is never
            // touched, so it reads false.
            model.EnableClipPlane(0, true, false);
            model.EnableClipPlane(2, true, true);
            Assert.True(model.IsClipPlaneEnabled(0));
            Assert.False(model.IsClipPlaneEnabled(1));
            Assert.True(model.IsClipPlaneEnabled(2));

            // Removing the last plane drops plane 2, the one enabled most recently, and keeps
            // plane 0.
            model.RemoveLastClipPlane();
            Assert.False(model.IsClipPlaneEnabled(2));
            Assert.True(model.IsClipPlaneEnabled(0));
            model.RemoveAllClipPlanes();
            Assert.False(model.IsClipPlaneEnabled(0));
        }

        [Fact]
        public void ClashResultsAreCancelledDrawnShownAndCleared()
        {
            GardevikVMModel model = Host.Start();
            // The progress reported is read straight from GardevikLib.clashProgress.
            GardevikLib.clashProgress = 0.4f;
            Assert.Equal(0.4f, model.GetClashDetectionProgress());
            model.CancelIntersectionCalculation();
            Assert.True(GardevikLib.clashCancelled);

            model.DrawClashLines();
            model.ShowIntersectionResults(true);
            Assert.True(GardevikLib.clashLinesDrawn);
            Assert.True(GardevikLib.VM3D_intersectionsVisible);
            model.ClearIntersectionResults();
            Assert.False(GardevikLib.clashLinesDrawn);
        }

        [Fact]
        public void AClashRecordInAGridEditsOnlyCommentAndResolution()
        {
            ObjectIntersection clash = new ObjectIntersection();
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(clash);
            // These are the properties a property grid would let a user edit: browsable and not
            // read-only. They are sorted so the comparison does not depend on declaration order.
            string[] editable = properties.Cast<PropertyDescriptor>().Where(p => p.IsBrowsable && !p.IsReadOnly).Select(p => p.Name).ToArray();
            Assert.Equal(new[] { "Comment", "Resolution" }, editable.OrderBy(n => n));
            Assert.Equal(300, properties["Comment"].Attributes.OfType<DefaultColumnWidthAttribute>().Single().Width);
            Assert.StartsWith("Value x Tolerance", properties["Risk"].Attributes.OfType<TooltipAttribute>().Single().Text);
            // A fresh record starts with the status New.
            Assert.Equal(ClashStatus.New, clash.status);

            string changed = null;
            clash.PropertyChanged += (sender, e) => changed = e.PropertyName;
            // OnPropertyChanged raises PropertyChanged with the given name.
            clash.OnPropertyChanged("Comment");
            Assert.Equal("Comment", changed);
        }

        [Fact]
        public void ModelGroupsKeepTheirIdIn16BitsVisibilityAndHighlight()
        {
            GardevikVMModel model = Host.Start();
            // Passing -1 asks for a new id, and the returned id must match the first group's Id.
            int id = VmViewerRemoteUpdateModelInsertion.InsertVMGroup(new VMFileLib_Group(), -1);
            VmViewerRemoteUpdateModelInsertion.InsertVMGroup(new VMFileLib_Group(), -1);
            List<VMGroup> groups = model.Imports[0].refGroups;
            Assert.Equal(2, groups.Count);

            VMGroup group = groups[0];
            Assert.Equal(id, group.Id);
            // Only the low 16 bits are kept: 70000 & 0xFFFF is 4464.
            group.Id = 70000;
            Assert.Equal(70000 & 0xFFFF, group.Id);
            Assert.True(group.Visible);
            group.Visible = false;
            group.Highlighted = true;
            // A fresh lookup through Imports shows the changes, so the group and the engine state
            // must stay in step.
            Assert.False(model.Imports[0].refGroups[0].Visible);
            Assert.True(model.Imports[0].refGroups[0].Highlighted);
        }

        [Fact]
        public void RemoteUpdatesInsertAndUpdateObjectsById()
        {
            GardevikVMModel model = Host.Start();
            // Passing -1 creates the object under a new id. Passing an existing id replaces that
            // object, here with a material. An unknown id such as 999 gives -1.
            int id = VmViewerRemoteUpdateModelInsertion.InsertVMText(new VMFileLib_Text(), -1);
            Assert.NotEqual(-1, id);
            Assert.Equal(id, VmViewerRemoteUpdateModelInsertion.InsertVMMaterial(new VMFileLib_Material(), id));
            Assert.IsType<VMFileLib_Material>(GardevikLib.objects[id]);
            Assert.Equal(-1, VmViewerRemoteUpdateModelInsertion.InsertVMInfo(new VMFileLib_Info(), 999));

            VMFileLib_Group group = new VMFileLib_Group();
            int groupId = Module1.WriteGroup(&group, -1);
            Assert.Equal(groupId, model.Imports[0].refGroups.Single().Id);

            VMFileLib_Pipe pipe = new VMFileLib_Pipe();
            int written = -1;
            // TryWritePipe reads the id through the pointer and writes back the id it used. For an
            // unknown id it returns false and sets the id to -1.
            Assert.True(Module1.TryWritePipe(&pipe, &written));
            Assert.IsType<VMFileLib_Pipe>(GardevikLib.objects[written]);
            int unknown = 999;
            Assert.False(Module1.TryWritePipe(&pipe, &unknown));
            Assert.Equal(-1, unknown);

            List<VMFileLib_Point> area = new List<VMFileLib_Point> { new VMFileLib_Point(), new VMFileLib_Point { x = 1 }, new VMFileLib_Point { y = 1 } };
            // Three points make a surface stored as a three-point array. With only two points
            // left, the call returns -1.
            int surface = VmViewerRemoteUpdateModel.CutHoleIntoSurface(ref area);
            Assert.Equal(3, ((VMFileLib_Point[])GardevikLib.objects[surface]).Length);
            area.RemoveAt(0);
            Assert.Equal(-1, VmViewerRemoteUpdateModel.CutHoleIntoSurface(ref area));
        }

        [Fact]
        public void SearchHighlightSelectsInTheEngine()
        {
            Host.Reset();
            SearchObjectInfo search = new SearchObjectInfo();
            // Setting highlight writes the engine's selected flag, which is read back through
            // GetSearchObjectInfoInstance.
            search.highlight = true;
            Assert.True(GardevikLib.GetSearchObjectInfoInstance()->selected);
            search.highlight = false;
            Assert.False(GardevikLib.GetSearchObjectInfoInstance()->selected);
        }

        [Fact]
        public void VolumeVisualizationsAreClearedAndDeleted()
        {
            Host.Reset();
            // An unmanaged block sized for the visualization struct is allocated.
            // ClearVisualizations must empty both the current list and the out-of-date list.
            IntPtr first = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(GardevikLib.VolumeCalculationVisualization));
            GardevikLib.visualizations.Add(first);
            GardevikLib.outOfDateVisualizations.Add((IntPtr)1);
            QuantityVolumeCalc.ClearVisualizations();
            Assert.Empty(GardevikLib.visualizations);
            Assert.Empty(GardevikLib.outOfDateVisualizations);

            GardevikLib.visualizations.Add(first);
            // Deleting IntPtr.Zero must leave the list alone, while deleting the stored pointer
            // removes it.
            QuantityVolumeCalc.DeleteVisualization(IntPtr.Zero);
            Assert.Single(GardevikLib.visualizations);
            QuantityVolumeCalc.DeleteVisualization(first);
            Assert.Empty(GardevikLib.visualizations);
        }
    }
}
