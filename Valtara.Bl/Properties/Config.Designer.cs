using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace Valtara.Bl.Properties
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
		[DefaultSettingValue("6")]
		public int ArchiveCompressionLevel
		{
			get
			{
				return (int)this["ArchiveCompressionLevel"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("0.6")]
		public double ProcessSigningPart
		{
			get
			{
				return (double)this["ProcessSigningPart"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("0.2")]
		public double ProcessArchiveSavingPart
		{
			get
			{
				return (double)this["ProcessArchiveSavingPart"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("0.1")]
		public double ProcessSavingArchivePart
		{
			get
			{
				return (double)this["ProcessSavingArchivePart"];
			}
		}

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string SourceFilePrefixes
		{
			get
			{
				return (string)this["SourceFilePrefixes"];
			}
		}

		private static Config defaultInstance = (Config)SettingsBase.Synchronized(new Config());
	}
}
