/*
 * Records usage events through Civil 3D's AdpWaypoint. Each method creates a named waypoint,
 * attaches at most one attribute, then calls reached to emit it. The attributes describe the
 * action rather than the data: a file size in bytes, the filter names joined by commas, or which
 * selection or station mode was used.
 */
using Autodesk.Civil.Internal;
using System.Collections.Generic;
using System.IO;

namespace Belretec.Dalretro.Domain;

public static class WaypointHelper
{
    public static void LogImportAGS(FileInfo importFile)
    {
        var waypoint = new AdpWaypoint("CIV3D.DALRETRO.ImportAGS");
        // The size is formatted with digit grouping in the current culture, so a 1234567-byte file
        // is sent as "1,234,567" under English settings.
        waypoint.addAttribute("CIV3D.DALRETRO.ImportAGS.SizeInBytes", importFile.Length.ToString("N0"), true);
        waypoint.reached();
    }

    public static void LogImportCSV(FileInfo importFile)
    {
        var waypoint = new AdpWaypoint("CIV3D.DALRETRO.ImportCSV");
        waypoint.addAttribute("CIV3D.DALRETRO.ImportCSV.SizeInBytes", importFile.Length.ToString("N0"), true);
        waypoint.reached();
    }

    public static void LogFilterBoreholes(List<string> filters)
    {
        var waypoint = new AdpWaypoint("CIV3D.DALRETRO.FilterBoreholes");
        waypoint.addAttribute("CIV3D.DALRETRO.FilterBoreholes.Filters",
            string.Join(",", filters), true);
        waypoint.reached();
    }

    public static void LogSelectProfileViewBoreholes(bool byOffsetDistance)
    {
        var waypoint = new AdpWaypoint("CIV3D.DALRETRO.SelectProfileViewBoreholes");
        // The flag is reduced to one of two fixed labels, so the event records only which mode was
        // chosen.
        var mode = byOffsetDistance ? "OffsetDistance" : "Manual";
        waypoint.addAttribute("CIV3D.DALRETRO.SelectProfileViewBoreholes.SelectionMode", mode, true);
        waypoint.reached();
    }

    public static void LogCreateProfileView(bool isCustomStartOrEndStationsUsed)
    {
        var waypoint = new AdpWaypoint("CIV3D.DALRETRO.CreateProfileView");
        var mode = isCustomStartOrEndStationsUsed ? "UserSpecified" : "Alignment";
        waypoint.addAttribute("CIV3D.DALRETRO.CreateProfileView.StationsUsed", mode, true);
        waypoint.reached();
    }

    public static void LogCopyProfileTo3D()
    {
        var waypoint = new AdpWaypoint("CIV3D.DALRETRO.CopyProfileTo3D");
        waypoint.reached();
    }
}
