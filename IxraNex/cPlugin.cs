using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Torbelio.Sap2000;

namespace IxraNex
{
    /// <summary>
    /// The entry point SAP2000 looks for under Tools: it describes the plugin and opens the
    /// bridge window, or brings back the one already open.
    /// </summary>
    [ComVisible(true)]
    [Guid("7C98CEDA-A454-4DDB-9F52-2D393ECC2D4D")]
    [ProgId("IxraNex.cPlugin")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class cPlugin
    {
        /// <summary>
        /// Static so a later call of Main finds the window an earlier call opened.
        /// </summary>
        private static BridgeWindow _window;

        public int Info(ref string Text)
        {
            Text = "IxraNex\r\n\r\nLets the Torbelio website build a frame in the model open here, instead of exporting a file and importing it again.\r\n\r\nOpen it from Tools, and it shows a panel on the right edge of SAP2000 with a pairing code. Type that code into Torbelio once. After that, the «Send to SAP2000» button works whenever the panel is open, folded or not.\r\n\r\nIt listens on 127.0.0.1 only - this computer talking to itself - and never reaches the network.\r\n\r\nbridge-site.example";
            // Zero tells SAP2000 the description was filled in.
            return 0;
        }

        public void Main(ref object SapModel, ref object ISapPlugin)
        {
            try
            {
                if (SapModel == null)
                {
                    MessageBox.Show("SAP2000 did not hand over a model, so there is nothing to build into.", "IxraNex");
                    // One reports failure to SAP2000; Finish is still called so SAP2000 is not
                    // left waiting.
                    Finish(ISapPlugin, 1);
                    return;
                }

                // Opened again while the panel is still there: bring it back rather than stack a second one.
                if (_window != null && !_window.IsDisposed)
                {
                    // Brought out of a minimized state before it is revealed again.
                    _window.WindowState = FormWindowState.Normal;
                    _window.Reveal();
                    Finish(ISapPlugin, 0);
                    return;
                }

                _window = new BridgeWindow(SapModel);
                _window.Show();
                _window.Activate();
                // SAP2000 is told the plugin is done right away, while the window stays open.
                Finish(ISapPlugin, 0);
            }
            catch (Exception e)
            {
                MessageBox.Show("IxraNex could not start:\r\n\r\n" + e.Message, "IxraNex");
                Finish(ISapPlugin, 1);
            }
        }

        /// <summary>Tells SAP2000 the plugin is done, through its late-bound callback.</summary>
        internal static void Finish(object callback, int value)
        {
            // Without a callback there is nobody to report to.
            if (callback == null)
            {
                return;
            }
            // Any failure in the callback is swallowed, so reporting never throws back into
            // SAP2000.
            try
            {
                dynamic plugin = LateBound.For(callback);
                plugin.Finish(value);
            }
            catch
            {
            }
        }
    }
}
