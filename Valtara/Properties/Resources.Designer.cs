using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Valtara.Properties
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[DebuggerNonUserCode]
	[CompilerGenerated]
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("Valtara.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		internal static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static string AddReqParamsCancelMesssage
		{
			get
			{
				return ResourceManager.GetString("AddReqParamsCancelMesssage", resourceCulture);
			}
		}

		internal static string CommandLineArgumentsError
		{
			get
			{
				return ResourceManager.GetString("CommandLineArgumentsError", resourceCulture);
			}
		}

		internal static string CommnadIsRequired
		{
			get
			{
				return ResourceManager.GetString("CommnadIsRequired", resourceCulture);
			}
		}

		internal static string PackRequiresPathMessage
		{
			get
			{
				return ResourceManager.GetString("PackRequiresPathMessage", resourceCulture);
			}
		}

		internal static string SendLogMessage
		{
			get
			{
				return ResourceManager.GetString("SendLogMessage", resourceCulture);
			}
		}

		internal static string SupportMail
		{
			get
			{
				return ResourceManager.GetString("SupportMail", resourceCulture);
			}
		}
	}
}
