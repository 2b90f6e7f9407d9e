/*
 * Prefixes each command with "ATDU", its length and a carriage return, so "AB" becomes
 * "ATDU2\rAB".
 */
namespace SOLLATRA.SeaTag.SeaLib.Docks
{
    public class ZDockControl:DockControl
    {

        public override void CmdOut(string cmd)
        {
            cmd = "ATDU" + cmd.Length + '\r' + cmd;
            base.CmdOut(cmd);
        }
      




    }
}
