/*
 * A view onto one row of DBUtils picked by id that caches nothing: every get reads the row anew,
 * and every set writes it and rewrites the whole file.
 */
using System;

namespace Support
{
	/// <summary>
	/// Значения набора параметров; каждое изменение сразу сохраняется в его набор.
	/// </summary>
	public class AdditionalOptionsBody
	{
		readonly DBUtils _db;
		readonly Int32 _id;

		/// <summary>
		/// If no row has this id, the getters return null and the setters do nothing.
		/// </summary>
		internal AdditionalOptionsBody (DBUtils db, Int32 id)
		{
			_db = db;
			_id = id;
		}

		public String RegionCode {
			get { return _db.GetValue (_id, "RegionCode"); }
			set { _db.SetValue (_id, "RegionCode", value); }
		}

		public String TypeCode {
			get { return _db.GetValue (_id, "TypeCode"); }
			set { _db.SetValue (_id, "TypeCode", value); }
		}

		public String Okato {
			get { return _db.GetValue (_id, "Okato"); }
			set { _db.SetValue (_id, "Okato", value); }
		}

		public String Oktmo {
			get { return _db.GetValue (_id, "Oktmo"); }
			set { _db.SetValue (_id, "Oktmo", value); }
		}
	}
}
