/*
 * Parses a command-line argument array into public settings for packing, signing and certificate
 * queries. The constructor requires a non-blank first element, then walks the array from the
 * front, matching each backslash-prefixed switch. Switches that carry a value consume the element
 * after them, and any unmatched element throws ArgumentException. Only after the loop are the
 * collected strings split on semicolons into the four lists, so all of them are non-null once
 * construction ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Valtara.Properties;

namespace Valtara
{
    public class Parameters
    {
		/// <summary>
		/// Set by at most one mode switch: \U and \R apply only from Unknown, while \PACK and
		/// \PACKNE apply unconditionally. The two certificate-changer properties read it.
		/// </summary>
		private readonly ParamState _state;

		public Parameters(string[] parameters)
		{
			OnlySave = false;
			OnlyGetInfo = false;
			SaveToParentFolder = false;
			// Empty defaults for the ids and Oids, so readers see empty values rather than null
			// when those switches are absent.
			RCID = NCID = "";

			Oids = new string[0];
			
			// The first element is checked only for being present and non-blank. It is then parsed
			// like any other token, so it must itself be a known switch.
			if (parameters.Length < 1 || string.IsNullOrWhiteSpace(parameters[0]))
				throw new ArgumentException(Resources.CommnadIsRequired, "parameters");

			var arguments = new List<string>();
			arguments.AddRange(parameters);


			var addFilesDir = "";
			var AdditionalFilePaths = "";
			var IgnoreSignExts = "";
			var SignExts = "sign";
			var IgnoreSignFileNames = "";

			// Each pass takes the front token, and value switches also take the next one, so
			// values are never matched as switches. Matching is exact and case-sensitive, and a
			// repeated value switch keeps its last value.
			while (arguments.Count > 0)
			{
				var current = arguments[0];
				arguments.RemoveAt(0);
				switch (current)
				{
					case "\\U":
						// continue restarts the while loop, acting like break. Example: \U \R
						// leaves UserCert, and \PACK p \U leaves Pack, since \U applies only from
						// Unknown while \PACK overwrites any state.
						if (_state != ParamState.Unknown) continue;
						_state = ParamState.UserCert;
						continue;

					case "\\R":
						if (_state != ParamState.Unknown) continue;
						_state = ParamState.RecipientCert;
						continue;

					case "\\PACKNE":
					case "\\PACK":
						// The two switches share one path; \PACKNE differs only in setting
						// DontEncrypt.
						if (current == "\\PACKNE")
							DontEncrypt = true;
						_state = ParamState.Pack;
						if (arguments.Count < 1 || string.IsNullOrWhiteSpace(arguments[0]))
							throw new ArgumentException(Resources.PackRequiresPathMessage, "parameters");

						Path = arguments[0];
						arguments.RemoveAt(0);
						break;

					case "\\SD":
						if (arguments.Count < 1 || string.IsNullOrWhiteSpace(arguments[0]))
							throw new ArgumentException("Не указана директория для файлов с дополнительной информацией", "parameters");

						addFilesDir = arguments[0];
						arguments.RemoveAt(0);
						break;

					case "\\ISE":
						if (arguments.Count < 1 || string.IsNullOrWhiteSpace(arguments[0]))
							throw new ArgumentException("Не указана строка с расширениями файлов", "parameters");

						IgnoreSignExts = arguments[0];
						arguments.RemoveAt(0);
						break;

					case "\\ISF":
						if (arguments.Count < 1 || string.IsNullOrWhiteSpace(arguments[0]))
							throw new ArgumentException("Не указана строка с расширениями файлов", "parameters");

						IgnoreSignFileNames = arguments[0];
						arguments.RemoveAt(0);
						break;

					case "\\SE":
						if (arguments.Count < 1 || string.IsNullOrWhiteSpace(arguments[0]))
							throw new ArgumentException("Не указана строка с расширениями файлов", "parameters");

						SignExts = arguments[0];
						arguments.RemoveAt(0);
						break;

					case "\\SF":
						if (arguments.Count < 1 || string.IsNullOrWhiteSpace(arguments[0]))
							throw new ArgumentException("Не указаны именя файлов с дополнительной информацией", "parameters");

						AdditionalFilePaths = arguments[0];
						arguments.RemoveAt(0);
						break;

					case "\\ONLY_SAVE":
						OnlySave = true;
						break;
						
					case "\\ONLY_SAVE_TO_PARENT_FOLDER":
						OnlySave = true;
						SaveToParentFolder = true;
						break;

					case "\\SIGN_FILES":
						SignFiles = true;
						break;

					case "\\ONLY_SIGN_FILES":
						OnlySignFiles = true;
						break;

					case "\\GET_INFO":
						OnlyGetInfo = true;
						InfoFilePath = arguments[0];
						arguments.RemoveAt(0);
						break;
					case "\\OID":
						OnlyGetInfo = true;
						// \OID also turns on OnlyGetInfo; "a;;b" yields two OIDs because empty
						// entries are dropped.
						Oids = arguments[0].Split(new string[] {";"}, StringSplitOptions.RemoveEmptyEntries);
						arguments.RemoveAt(0);
						break;
					case "\\RCID":
						RCID = arguments[0];
						arguments.RemoveAt(0);
						break;
					case "\\FORCE_SELECT_CERT":
						ForceSelectUserCert = true;
						break;
					case "\\USER_CERT_THUMB":
						UserCertificateThumbprint = arguments[0];
						arguments.RemoveAt(0);
						break;
					case "\\NCID":
						NCID = arguments[0];
						arguments.RemoveAt(0);
						break;
					case "\\IS_CERT_EXIST":
						CheckForExist = true;
						break;
					default:
						throw new ArgumentException("Неизвестный тип операции: " + current);

				}
			}

			// Filled only when the \SD directory exists; without \SD the path stays empty and
			// Directory.Exists rejects it. Each \SF name is joined to that directory and kept only
			// if the file exists. For example, \SD dir \SF a.xml;b.xml yields just dir\a.xml when
			// only that file exists. Empty names resolve to the directory itself and File.Exists
			// drops them.
			AdditionalFiles = new List<string>();
			if (Directory.Exists(addFilesDir))
			{
				AdditionalFiles.AddRange(AdditionalFilePaths.Split(new char[] { ';' }).Select(file => System.IO.Path.Combine(addFilesDir, file)).Where(path => File.Exists(path)));
			}

			IgnoreSignExt = new List<string>();
			if (!string.IsNullOrEmpty(IgnoreSignExts))
			{
				IgnoreSignExt.AddRange(IgnoreSignExts.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
			}

			IgnoreSignFiles = new List<string>();
			if (!string.IsNullOrEmpty(IgnoreSignFileNames))
			{
				IgnoreSignFiles.AddRange(IgnoreSignFileNames.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
			}

			// SignExts starts as "sign", so without \SE the list is just "sign"; \SE replaces that
			// default rather than adding to it.
			SignExt = new List<string>();
			if (!string.IsNullOrEmpty(SignExts))
			{
				SignExt.AddRange(SignExts.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
			}


		}

        private enum ParamState
        {
            Unknown,
            UserCert,
            RecipientCert,
            Pack
        }

		/// <summary>
		/// True only when \U or \R, respectively, set the state and no later \PACK overwrote it.
		/// </summary>
		public bool IsUserCertificateChanger { get { return _state == ParamState.UserCert; } }
		public bool IsRecipientCertificateChanger { get { return _state == ParamState.RecipientCert; } }

		public string Path
		{
			get;
			private set;
		}

		public bool OnlySave { get; set; }

		public bool SignFiles { get; set; }

		public bool OnlySignFiles { get; set; }

		/// <summary>
		/// Не шифровать архив
		/// </summary>
		public bool DontEncrypt { get; set; }

		/// <summary>
		/// Список файлов с дополнительной информацией
		/// </summary>
		public List<string> AdditionalFiles { get; private set; }

		/// <summary>
		/// Список расширений файлов, которые не подписываются
		/// </summary>
		public List<string> IgnoreSignExt { get; private set; }

		/// <summary>
		/// Список файлов, которые не подписываются
		/// </summary>
		public List<string> IgnoreSignFiles { get; private set; }

		/// <summary>
		/// Список расширений файлов, которые подписываются
		/// </summary>
		public List<string> SignExt { get; private set; }

		/// <summary>
		/// 	Получить информацию о сертификате
		/// </summary>
		public bool OnlyGetInfo { get; set; }
		public string InfoFilePath { get; set; }
		public string[] Oids { get; set; }

		public string RCID { get; set; }
		public string NCID { get; set; }

		public bool ForceSelectUserCert { get; set; }
		public string UserCertificateThumbprint { get; set; }

		public bool CheckForExist { get; set; }

		public bool SaveToParentFolder { get; set; }

    }
}
