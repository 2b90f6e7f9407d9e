// Stand-in for the magnetic latitude search helper that SeaLib's GeoMag.magMatch starts as
// Resources\geomag_search\geomag_search.exe. Arguments: latMin latMax lon altitude(km) magStr
// month day year, written as GeoMag writes them (the current culture's decimal separator). The
// World Magnetic Model search is the Node script geomag_search.js beside this program (npm
// geomagnetism): this hands the arguments on to it through node and passes its output back.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

class GeomagSearch
{
    static int Main(string[] args)
    {
        string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "geomag_search.js");
        string arguments = string.Join(" ", args.Select(a => double.Parse(a).ToString(CultureInfo.InvariantCulture)));
        ProcessStartInfo startInfo = new ProcessStartInfo("node", "\"" + script + "\" " + arguments);
        startInfo.UseShellExecute = false;
        startInfo.RedirectStandardOutput = true;
        using (Process node = Process.Start(startInfo))
        {
            Console.Write(node.StandardOutput.ReadToEnd());
            node.WaitForExit();
            return node.ExitCode;
        }
    }
}
