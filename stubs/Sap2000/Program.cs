// Stand-in for SAP2000's part as the plugin's host: it makes a model (the SapModel stand-in), creates
// IxraNex.cPlugin as SAP2000's Tools menu does, shows what Info returns, calls Main with the model and
// a callback, and runs the message loop until the IxraNex window is closed.
using System;
using System.Windows.Forms;

namespace Sap2000
{
    public static class Program
    {
        /// <summary>Starts a blank model, or opens the model file given as the argument.</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            var model = new SapModel();
            if (args.Length > 0 ? model.File.OpenFile(args[0]) != 0 : model.InitializeNewModel(6) != 0 || model.File.NewBlank() != 0)
            {
                Console.Error.WriteLine("could not open " + args[0]);
                return 1;
            }

            var plugin = new IxraNex.cPlugin();
            var text = "";
            plugin.Info(ref text);
            Console.WriteLine(text);

            object sapModel = model;
            object callback = new PluginCallback();
            plugin.Main(ref sapModel, ref callback);
            if (Application.OpenForms.Count > 0) Application.Run(Application.OpenForms[0]);
            return 0;
        }
    }

    /// <summary>The ISapPlugin callback SAP2000 hands Main: the plugin calls Finish when it is done.</summary>
    public sealed class PluginCallback
    {
        /// <summary>
        /// This stub only prints; SAP2000 itself takes Finish as the plugin handing back control.
        /// </summary>
        public void Finish(int iVal) => Console.WriteLine("Finish(" + iVal + ")");
    }
}
