/*
 * Keeps named option sets as rows of one DataSet table keyed by an integer ID and mirrors them to
 * an XML file without a schema. The constructor defines the columns before reading, so the loaded
 * rows fit them. Every add, remove or change rewrites the whole file at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Support
{
	/// <summary>
	/// Сохранённые наборы дополнительных параметров запроса: DataSet в XML-файле, который
	/// перезаписывается при каждом изменении.
	/// </summary>
	public class DBUtils
	{
		readonly String _path;
		readonly DataSet _data = new DataSet ("AdditionalOptions");
		readonly DataTable _options;

		public DBUtils (String path)
		{
			_path = path;
			_options = _data.Tables.Add ("Option");
			_options.PrimaryKey = new[] { _options.Columns.Add ("ID", typeof (Int32)) };
			foreach (var column in new[] { "Name", "RegionCode", "TypeCode", "Okato", "Oktmo" }) {
				_options.Columns.Add (column, typeof (String));
			}
			if (File.Exists (path)) {
				// IgnoreSchema loads the data into the table built above instead of taking a
				// schema from the file.
				_data.ReadXml (path, XmlReadMode.IgnoreSchema);
			} else {
				Save ();
			}
		}

		public IList<AdditionalOptionHeader> GetAdditionalOptions ()
		{
			return _options.Rows.Cast<DataRow> ().Select (row => new AdditionalOptionHeader (this, (Int32)row["ID"])).ToList ();
		}

		public AdditionalOptionsBody GetAdditionalOption (Int32 id)
		{
			return new AdditionalOptionsBody (this, id);
		}

		public AdditionalOptionHeader AddAdditionalOption (String name)
		{
			var maxId = _options.Compute ("MAX(ID)", null);
			// The new ID is one past the largest, or 1 for an empty table. With IDs 1 and 3 the
			// next is 4, so a removed ID is reused only if it was the largest.
			var id = maxId is DBNull ? 1 : (Int32)maxId + 1;
			_options.Rows.Add (id, name);
			Save ();
			return new AdditionalOptionHeader (this, id);
		}

		public void RemoveAddOptions (Int32 id)
		{
			var row = _options.Rows.Find (id);
			if (row != null) {
				_options.Rows.Remove (row);
				Save ();
			}
		}

		internal String GetValue (Int32 id, String column)
		{
			var row = _options.Rows.Find (id);
			// An unknown id and a cleared value both come back as null, because DBNull is not a
			// String.
			return row == null ? null : row[column] as String;
		}

		internal void SetValue (Int32 id, String column, String value)
		{
			var row = _options.Rows.Find (id);
			if (row != null) {
				row[column] = (Object)value ?? DBNull.Value;
				Save ();
			}
		}

		void Save ()
		{
			Directory.CreateDirectory (Path.GetDirectoryName (Path.GetFullPath (_path)));
			_data.WriteXml (_path, XmlWriteMode.IgnoreSchema);
		}
	}
}
