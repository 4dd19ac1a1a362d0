using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Valtara.Bl.Properties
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
					resourceMan = new ResourceManager("Valtara.Bl.Properties.Resources", typeof(Resources).Assembly);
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

		internal static string ArchiveComments
		{
			get
			{
				return ResourceManager.GetString("ArchiveComments", resourceCulture);
			}
		}

		internal static string ArchiveCreating
		{
			get
			{
				return ResourceManager.GetString("ArchiveCreating", resourceCulture);
			}
		}

		internal static string ArchiveSaving
		{
			get
			{
				return ResourceManager.GetString("ArchiveSaving", resourceCulture);
			}
		}

		internal static string CantEvaluteDestDirectory
		{
			get
			{
				return ResourceManager.GetString("CantEvaluteDestDirectory", resourceCulture);
			}
		}

		internal static string Encryptiong
		{
			get
			{
				return ResourceManager.GetString("Encryptiong", resourceCulture);
			}
		}

		internal static string Ending
		{
			get
			{
				return ResourceManager.GetString("Ending", resourceCulture);
			}
		}

		internal static string NoDataToVerify
		{
			get
			{
				return ResourceManager.GetString("NoDataToVerify", resourceCulture);
			}
		}

		internal static string NullLenghtFileCantBeSigned
		{
			get
			{
				return ResourceManager.GetString("NullLenghtFileCantBeSigned", resourceCulture);
			}
		}

		internal static string PathContainsInvalidSymbols
		{
			get
			{
				return ResourceManager.GetString("PathContainsInvalidSymbols", resourceCulture);
			}
		}

		internal static string Saving
		{
			get
			{
				return ResourceManager.GetString("Saving", resourceCulture);
			}
		}

		internal static string SignatureIsNotDefined
		{
			get
			{
				return ResourceManager.GetString("SignatureIsNotDefined", resourceCulture);
			}
		}

		internal static string SigningFile
		{
			get
			{
				return ResourceManager.GetString("SigningFile", resourceCulture);
			}
		}

		internal static string UserCertificateIsNotDefined
		{
			get
			{
				return ResourceManager.GetString("UserCertificateIsNotDefined", resourceCulture);
			}
		}
	}
}
