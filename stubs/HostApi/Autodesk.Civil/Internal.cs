// Stand-in for the civil add-on's internal usage-telemetry API (Autodesk.Civil.Internal), which cannot run here:
// a waypoint collects its attributes and, when reached, is written to the trace log instead of being sent anywhere.
using System.Collections.Generic;
using System.Diagnostics;

namespace Autodesk.Civil.Internal
{
    public class AdpWaypoint
    {
        private readonly string _name;
        private readonly List<string> _attributes = new List<string>();

        public AdpWaypoint(string name)
        {
            _name = name;
        }

        public void addAttribute(string name, string value, bool overwrite)
        {
            _attributes.Add($"{name}={value}");
        }

        public void reached()
        {
            Trace.WriteLine($"waypoint {_name}: {string.Join("; ", _attributes)}");
        }
    }
}
