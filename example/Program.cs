using System;
using System.Windows.Forms;
using DalnoNia;
using VMFileLib;

// A host of the viewer: a form with a panel, the viewer started in it on the model file named on
// the command line, and a few calls whose results are printed.
internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        Form form = new Form();
        Panel panel = new Panel { Dock = DockStyle.Fill };
        form.Controls.Add(panel);

        GardevikVMModel model = new GardevikVMModel
        {
            m_ModelFile = args[0],
            m_Parent = form,
            m_ViewerPanel = panel,
            m_ViewerVisible = true,
        };
        model.OnModelLoaded = () => Console.WriteLine("model loaded, viewer window 0x{0:x}", model.m_hWnd.ToInt64());
        model.StartViewer();
        model.GlutTasks();

        CModelInfo info = model.Imports[0];
        Console.WriteLine("imported file: " + info.Filename);

        int id = VmViewerRemoteUpdateModelInsertion.InsertVMGroup(new VMFileLib_Group(), -1);
        VMGroup group = info.refGroups[0];
        group.Visible = false;
        Console.WriteLine("group {0} inserted as id {1}, visible: {2}", group.Id, id, group.Visible);

        model.EnableClipPlane(0, true, false);
        Console.WriteLine("clip plane 0 enabled: " + model.IsClipPlaneEnabled(0));

        VMFileLib_Point viewP = (VMFileLib_Point)model.camerapos.viewP;
        Console.WriteLine("camera at ({0}, {1}, {2})", viewP.x, viewP.y, viewP.z);
        model.Dispose();
    }
}
