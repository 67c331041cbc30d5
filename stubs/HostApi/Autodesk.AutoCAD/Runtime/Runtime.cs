// Stand-in for the CAD host's Autodesk.AutoCAD.Runtime plug-in entry points and progress meter (the host cannot run here).
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }

    // Reports its message and, on Stop, how many of the limit's steps were metered, on the host's output.
    public class ProgressMeter : DisposableWrapper
    {
        private int _limit;
        private int _count;

        public void Start(string message)
        {
            _count = 0;
            Application.Output.Write("\n" + message);
        }

        public void SetLimit(int limit)
        {
            _limit = limit;
        }

        public void MeterProgress()
        {
            _count++;
        }

        public void Stop()
        {
            Application.Output.Write($" {_count}/{_limit}");
        }
    }
}
