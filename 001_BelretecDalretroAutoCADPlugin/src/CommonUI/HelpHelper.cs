namespace Belretec.Dalretro.AutoCADPlugin.CommonUI;

/// <summary>
/// Opens the plug-in's help through the CAD host's help system.
/// </summary>
public static class HelpHelper
{
    public static void OpenHelpContent(string helpId, string topic)
    {
        Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(helpId, topic);
    }
}
