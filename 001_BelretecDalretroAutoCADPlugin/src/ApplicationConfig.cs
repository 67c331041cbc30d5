/*
 * Loads the plugin's settings from a fixed config file under the ProgramData folder and exposes
 * them as string properties. The constructor opens the file with ConfigurationManager and reads
 * six appSettings keys through GetSetting. It expands environment variables in each value and
 * collects the names of any keys that are absent. Construction throws if the file is missing or
 * any key is absent, so an instance that is built has all six properties set.
 */
using Belretec.Dalretro.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;

namespace Belretec.Dalretro.AutoCADPlugin
{
	public class ApplicationConfig : IApplicationConfig
	{
		/// <summary>
		/// GetSetting reads this collection, so it must be assigned before GetSetting is first
		/// called.
		/// </summary>
		System.Configuration.KeyValueConfigurationCollection _settings;

		public string StyleTemplateDrawingPathImperial { get; set; }
		public string StyleTemplateDrawingPathMetric { get; set; }

		public string GeologyHatchStyleConfigurationPath { get; set; }

		public string LithologicPatternFilesPath { get; set; }

		public string AGMConnectionString { get; set; }

		public string DebugLogFilePath { get; set; }

		public ApplicationConfig()
		{
			string configFilePath = System.Environment.ExpandEnvironmentVariables(@"%PROGRAMDATA%\Autodesk\C3D-GeoTechModeler-2026\Application.config");

			var configMap = new System.Configuration.ExeConfigurationFileMap
			{
				ExeConfigFilename = configFilePath
			};

			// The check runs before opening so that the error message shows the fully expanded
			// path.
			if (!System.IO.File.Exists(configFilePath))
			{
				throw new Exception("Could not load the config file at the following location.\r\nPlease ensure that this file exists and try again.\r\n\r\n" + configFilePath + "\r\n");
			}
			var c = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configMap, System.Configuration.ConfigurationUserLevel.None);
			_settings = c.AppSettings.Settings;
			List<string> missingSettings = new List<string>();

			if (GetSetting("StyleTemplateDrawingPathImperial", out var temp))
			{
				StyleTemplateDrawingPathImperial = Environment.ExpandEnvironmentVariables(temp);
			}
			else
			{
				missingSettings.Add("StyleTemplateDrawingPathImperial");
			}

			if (GetSetting("StyleTemplateDrawingPathMetric", out temp))
			{
				StyleTemplateDrawingPathMetric = Environment.ExpandEnvironmentVariables(temp);
			}
			else
			{
				missingSettings.Add("StyleTemplateDrawingPathMetric");
			}

			if (GetSetting("GeologyHatchStyleConfigurationPath", out temp))
			{
				GeologyHatchStyleConfigurationPath = Environment.ExpandEnvironmentVariables(temp);
			}
			else
			{
				missingSettings.Add("GeologyHatchStyleConfigurationPath");
			}

			if (GetSetting("LithologicPatternFilesPath", out temp))
			{
				LithologicPatternFilesPath = Environment.ExpandEnvironmentVariables(temp);
			}
      else
      {
        missingSettings.Add("LithologicPatternFilesPath");
			}

			if (GetSetting("AGMConnectionString", out temp))
			{
				AGMConnectionString = Environment.ExpandEnvironmentVariables(temp);
			}
			else
			{
				missingSettings.Add("AGMConnectionString");
			}

      if (GetSetting("DebugLogFilePath", out temp))
			{
				DebugLogFilePath = Environment.ExpandEnvironmentVariables(temp);
			}
			else
			{
				missingSettings.Add("DebugLogFilePath");
			}

			// Every key is checked before this throw, so one error lists all missing names. For
			// example, if the Metric and DebugLogFilePath keys are missing, both appear on
			// separate tab-indented lines.
			if (missingSettings.Count > 0)
			{
				string missingList = string.Join("\r\n\t", missingSettings);
				throw new Exception("The following setting are missing from the app.config file found at \r\n " + configFilePath + "\r\n\r\n\t" + missingList);
			}
		}

		/// <summary>
		/// Key matching uses default string equality, so a key's casing must match exactly. When a
		/// key is missing, the method returns false and puts a message in result, but the
		/// constructor uses only the return value.
		/// </summary>
		private bool GetSetting(string settingName, out string result)
		{
			if (_settings.AllKeys.Contains<string>(settingName) == false)
			{
				result = $"Key named '{settingName}' does not exist in app.config file.";
				return false;
			}
			// The value is trimmed and en dashes become hyphens, so " C:\a–b " becomes "C:\a-b".
			result = _settings[settingName].Value.Trim().Replace('–', '-');
			return true;
		}


	}
}
