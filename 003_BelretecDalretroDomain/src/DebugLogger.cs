/*
 * Writes timestamped trace lines to a text file in the folder named by the application config.
 * Turning IsEnabled on creates a new file named from the current tick count and writes a start
 * line; turning it off writes an end line. LogMethod and LogInfo write nothing while logging is
 * disabled. Each write opens, appends to and closes the file, so no handle stays open between
 * calls.
 */
using System;
using System.IO;
using System.Reflection;

namespace Belretec.Dalretro.Domain;

public class DebugLogger
{
    private readonly string _logFilePath;

    public DebugLogger(IApplicationConfig appConfig)
    {
        _logFilePath = appConfig.DebugLogFilePath;
    }

    private string _logFilePathName;

    private bool _isEnabled;

    public string LogFilePathName => _logFilePathName;

    public bool IsEnabled
    {
        get => _isEnabled;

        set
        {
            // Only real transitions act, so setting the same value twice neither starts a second
            // file nor writes a duplicate marker.
            if (value && !_isEnabled)
            {
                _isEnabled = true;
                CreateNewLogFile();
                AppendToLog("Logging started", true);
            }
            else if (!value && _isEnabled)
            {
                AppendToLog("Logging ended", true);
                _isEnabled = false;
            }
        }
    }

    private void CreateNewLogFile()
    {
        // The tick count makes the name differ between enables, so re-enabling starts a new file
        // instead of appending to the previous one.
        var timestamp = DateTime.Now.Ticks;

        var fileName = $"DebugLog_{timestamp}.txt";

        _logFilePathName = Path.Combine(_logFilePath, fileName);

        if (!File.Exists(_logFilePathName))
        {
            using (File.Create(_logFilePathName)) { }
        }
    }

    private void AppendToLog(string logText, bool isMethod)
    {
        using (StreamWriter writer = new StreamWriter(_logFilePathName, true))
        {
            // Each line starts with a sortable timestamp and two tabs; info lines get a third tab
            // so they sit indented under the method markers.
            string formattedText = $"{DateTime.Now.ToString("s")}{"\t\t"}";
            if (!isMethod)
            {
                formattedText += "\t";
            }
            formattedText += logText;

            writer.WriteLine(formattedText);
        }
    }

    public void LogMethod(MethodBase method, bool isStartOfMethod)
    {
        if (!_isEnabled)
        {
            return;
        }

        var methodName = method.Name;

        var className = method.ReflectedType.Name;

        var marker = isStartOfMethod ? "Start" : "End";

        AppendToLog($"{marker}: {className}.{methodName}", true);
    }

    /// <summary>
    /// Writes a numbered checkpoint such as "2: Class.Method" to mark a point inside a method
    /// rather than its start or end.
    /// </summary>
    public void LogMethod(MethodBase method, int location)
    {
        if (!_isEnabled)
        {
            return;
        }

        var methodName = method.Name;

        var className = method.ReflectedType.Name;

        AppendToLog($"{location}: {className}.{methodName}", true);
    }

    public void LogInfo(string message)
    {
        if (!_isEnabled)
        {
            return;
        }

        AppendToLog(message, false);
    }
}
