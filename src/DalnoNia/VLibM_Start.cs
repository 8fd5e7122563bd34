using VMFileLib;

namespace DalnoNia
{
    public partial class GardevikVMModel
    {
        /// <summary>
        /// Starts the viewer on m_ModelFile. The host sets m_ModelFile, m_Parent, m_ViewerPanel and
        /// m_ViewerVisible first, then calls GlutTasks repeatedly; the first pass reports the window
        /// ready, which fits it to the panel and calls OnModelLoaded.
        /// </summary>
        public unsafe void StartViewer()
        {
            m_Instance = this;
            VMViewerLinker.app = GardevikLib.View_Open(m_ModelFile, VMViewerLinker.fullscreenMode);
        }

        public void OnWindowReadyCbk()
        {
            m_hWnd = FindViewerWindow();
            UpdateWindow(m_ViewerVisible);
            if (OnModelLoaded != null)
            {
                OnModelLoaded();
            }
        }

        public unsafe CameraPosition getCameraPosition(bool bRelativeToSurface)
        {
            GardevikLib.ViewState* state = &GetView()->m_viewState;
            CameraPosition position = new CameraPosition();
            position.viewP = ToFilePoint(state->viewP);
            position.lookAt = ToFilePoint(state->lookAt);
            position.tilt = ToFilePoint(state->tilt);
            position.bRelativeToSurface = bRelativeToSurface;
            return position;
        }

        private static VMFileLib_Point ToFilePoint(GardevikLib.Point3d point)
        {
            return new VMFileLib_Point { x = point.x, y = point.y, z = point.z };
        }
    }
}
