using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace Valtara.Properties
{
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.12.0.0")]
	internal sealed class Config : ApplicationSettingsBase
	{
		public static Config Default
		{
			get
			{
				return Config.defaultInstance;
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Valtara")]
		public string LogerName
		{
			get
			{
				return (string)this["LogerName"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Log.txt")]
		public string LogFileName
		{
			get
			{
				return (string)this["LogFileName"];
			}
		}

		private static Config defaultInstance = (Config)SettingsBase.Synchronized(new Config());
	}
}
