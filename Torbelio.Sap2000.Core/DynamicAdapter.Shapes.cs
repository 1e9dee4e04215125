/*
 * Defines frame section shapes by passing each method's arguments unchanged, in the same order, to
 * the matching PropFrame setter and returning that call's result after Code handles it.
 */
namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        public int PropFrameSetRectangle(string name, string material, double t3, double t2)
            => Code(_m.PropFrame.SetRectangle(name, material, t3, t2));

        /// <summary>
        /// Circle and pipe take no t2, so only t3, and for the pipe tw, are forwarded.
        /// </summary>
        public int PropFrameSetCircle(string name, string material, double t3)
            => Code(_m.PropFrame.SetCircle(name, material, t3));

        public int PropFrameSetTube(string name, string material, double t3, double t2, double tf, double tw)
            => Code(_m.PropFrame.SetTube(name, material, t3, t2, tf, tw));

        public int PropFrameSetPipe(string name, string material, double t3, double tw)
            => Code(_m.PropFrame.SetPipe(name, material, t3, tw));

        public int PropFrameSetChannel(string name, string material, double t3, double t2, double tf, double tw)
            => Code(_m.PropFrame.SetChannel(name, material, t3, t2, tf, tw));
    }
}
