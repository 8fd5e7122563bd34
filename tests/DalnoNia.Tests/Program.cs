using System;
using System.Windows.Forms;
using DalnoNia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalnoNia.Tests
{
    /// <summary>
    /// Starts viewers as a host does. Run as a program, it starts one and closes it with CloseGlut,
    /// which must end this process with exit code 1.
    /// </summary>
    public static class Host
    {
        public static int Main()
        {
            try
            {
                Start();
                GardevikVMModel.CloseGlut();
                return 0;
            }
            catch (Exception)
            {
                return 2;
            }
        }

        public static GardevikVMModel Create()
        {
            Reset();
            Form form = new Form();
            Panel panel = new Panel { Width = 640, Height = 480 };
            form.Controls.Add(panel);
            return new GardevikVMModel { m_ModelFile = "site.vmf", m_Parent = form, m_ViewerPanel = panel, m_ViewerVisible = true };
        }

        public static GardevikVMModel Start()
        {
            GardevikVMModel model = Create();
            model.StartViewer();
            model.GlutTasks();
            return model;
        }

        public static unsafe void Reset()
        {
            GardevikLib.DestroyStatics();
            VMViewerLinker.app = null;
            VMViewerLinker.fullscreenMode = 0;
            GardevikVMModel.m_Instance = null;
        }
    }
}
