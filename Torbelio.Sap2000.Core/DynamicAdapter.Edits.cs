/*
 * Applies edits to the model behind _m, passing each call's result through Code; moving a point
 * reads its current coordinates and then writes shifted ones.
 */
namespace Torbelio.Sap2000
{
    public sealed partial class DynamicAdapter : ISapAdapter
    {
        // Point operations
        public int EditPointMove(string name, double dx, double dy, double dz)
        {
            double x = 0, y = 0, z = 0;
            int ret = Code(_m.PointObj.GetCoordCartesian(name, ref x, ref y, ref z));
            // A nonzero code from the coordinate read is returned before any change, so a failed
            // lookup leaves the point unmoved.
            if (ret != 0) return ret;
            
            // Offsets are added to the read position, so (1,2,3) moved by dx=0.5 becomes
            // (1.5,2,3).
            return Code(_m.EditPoint.ChangeCoordinates(name, x + dx, y + dy, z + dz));
        }

        public int PointObjDeleteSpecialPoint(string name) => 
            Code(_m.PointObj.DeleteSpecialPoint(name, 0));
        
        // Frame/Member operations
        public int FrameObjDelete(string name) => 
            Code(_m.FrameObj.Delete(name, 0));

        public int FrameObjSetSection(string name, string section) => 
            Code(_m.FrameObj.SetSection(name, section, 0));

        public int FrameObjDeleteLoadDistributed(string frame, string pattern) => 
            Code(_m.FrameObj.DeleteLoadDistributed(frame, pattern, 0));
    }
}
