/*
 * Builds a zip archive entirely in memory: entries go through a zip output stream into a memory
 * stream, and Finish writes the closing records and hands back that memory stream rewound to the
 * start. Entries can only be added before Finish, and the returned stream belongs to the caller,
 * since disposing this object leaves it open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Valtara.Bl.Properties;

namespace Valtara.Bl
{
	public sealed class CreatingArchive : IDisposable 
	{
		readonly ZipOutputStream zipOutputStream;
		readonly MemoryStream zippedStream = new MemoryStream ();
		
		public CreatingArchive() {
			zipOutputStream = new ZipOutputStream (zippedStream);
			// Without this, disposing the zip stream would also close the memory stream already
			// handed out by Finish.
			zipOutputStream.IsStreamOwner = false;
			zipOutputStream.SetLevel (Config.Default.ArchiveCompressionLevel);
			zipOutputStream.SetComment (Resources.ArchiveComments);
			zipOutputStream.UseZip64 = UseZip64.Off;
		}
		
		public void AddFile(String filePath, Byte[] data)
		{
			if (zipOutputStream.IsFinished) {
				throw new InvalidOperationException ("Упаковка завершена.");
			}
			if (String.IsNullOrWhiteSpace (filePath)) {
				throw new ArgumentNullException ("filePath");
			}
			if (data == null) {
				throw new ArgumentNullException ("data");
			}
			if (Path.IsPathRooted (filePath)) {
				throw new ArgumentException ("Путь должен быть относительным.");
			}
			using (var contentStream = new MemoryStream (data)) {
				AddFile (filePath, contentStream);
			}
		}
		
		public void AddFile(String filePath, Stream data)
		{
			if (zipOutputStream.IsFinished) {
				throw new InvalidOperationException ("Упаковка завершена.");
			}
			if (String.IsNullOrWhiteSpace (filePath)) {
				throw new ArgumentNullException ("filePath");
			}
			if (data == null) {
				throw new ArgumentNullException("data");
			}
			if (Path.IsPathRooted (filePath)) {
				throw new ArgumentException ("Путь должен быть относительным.");
			}
			zipOutputStream.PutNextEntry (new ZipEntry (filePath));
			data.CopyTo (zipOutputStream);
			zipOutputStream.CloseEntry ();
		}
		
		public Stream Finish()
		{
			// A second call skips Finish and the rewind and returns the same stream at whatever
			// position the caller left it.
			if (!zipOutputStream.IsFinished) {
				zipOutputStream.Finish ();
				zippedStream.Seek (0, SeekOrigin.Begin);
			}
			return zippedStream;
		}

		public void Dispose ()
		{
			zipOutputStream.Dispose ();
			GC.SuppressFinalize (this);
		}
	}
}
