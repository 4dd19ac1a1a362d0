/*
 * Checks how Parameters parses command-line arrays: switches begin with a backslash, some take the
 * next element as their value, list values are split on ';' with empty items dropped, and
 * malformed lines throw ArgumentException.
 */
using System;
using System.IO;
using Xunit;

namespace Valtara.Tests
{
	public class ParametersTests
	{
		[Fact]
		public void PackLineIsParsed()
		{
			string infoDir = TestEnvironment.NewFolder("info");
			File.WriteAllText(Path.Combine(infoDir, "a.xml"), "a");
			// \SF names are resolved against the \SD folder, and a name with no file there, such
			// as missing.xml, is dropped.
			Parameters parameters = new Parameters(new[] { "\\PACK", "dir_1", "\\SD", infoDir, "\\SF", "a.xml;missing.xml", "\\ISE", "log;;tmp",
				"\\ISF", "skip.txt", "\\SE", "sig", "\\SIGN_FILES", "\\ONLY_SAVE_TO_PARENT_FOLDER", "\\NCID", "n1", "\\RCID", "r1", "\\USER_CERT_THUMB", "u1" });

			Assert.Equal("dir_1", parameters.Path);
			Assert.False(parameters.DontEncrypt);
			Assert.Equal(new[] { Path.Combine(infoDir, "a.xml") }, parameters.AdditionalFiles);
			Assert.Equal(new[] { "log", "tmp" }, parameters.IgnoreSignExt);
			Assert.Equal(new[] { "skip.txt" }, parameters.IgnoreSignFiles);
			Assert.Equal(new[] { "sig" }, parameters.SignExt);
			// The two valueless switches are expected to set all three flags.
			Assert.True(parameters.SignFiles && parameters.OnlySave && parameters.SaveToParentFolder);
			Assert.Equal("n1", parameters.NCID);
			Assert.Equal("r1", parameters.RCID);
			Assert.Equal("u1", parameters.UserCertificateThumbprint);
			Assert.False(parameters.IsUserCertificateChanger);
		}

		[Fact]
		public void CertificateSwitchesAreParsed()
		{
			Parameters info = new Parameters(new[] { "\\GET_INFO", "info.xml", "\\OID", "1.2;;3.4" });
			Assert.True(info.OnlyGetInfo);
			Assert.Equal("info.xml", info.InfoFilePath);
			Assert.Equal(new[] { "1.2", "3.4" }, info.Oids);

			Assert.True(new Parameters(new[] { "\\U" }).IsUserCertificateChanger);
			Assert.True(new Parameters(new[] { "\\IS_CERT_EXIST", "\\NCID", "n1" }).CheckForExist);
			// \PACKNE packs like \PACK but sets DontEncrypt, and SignExt falls back to "sign" when
			// \SE is absent.
			Parameters packne = new Parameters(new[] { "\\PACKNE", "dir_1" });
			Assert.True(packne.DontEncrypt);
			Assert.Equal(new[] { "sign" }, packne.SignExt);
		}

		[Fact]
		public void BadCommandLinesAreRejected()
		{
			// Rejected cases: an empty array, a blank command, \PACK without its path, and an
			// unknown switch, whose text the message must name.
			Assert.Throws<ArgumentException>(() => new Parameters(new string[0]));
			Assert.Throws<ArgumentException>(() => new Parameters(new[] { " " }));
			Assert.Throws<ArgumentException>(() => new Parameters(new[] { "\\PACK" }));
			ArgumentException unknown = Assert.Throws<ArgumentException>(() => new Parameters(new[] { "\\PACK", "dir_1", "\\BOGUS" }));
			Assert.Contains("\\BOGUS", unknown.Message);
		}
	}
}
