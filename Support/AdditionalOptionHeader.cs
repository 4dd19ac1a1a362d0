using System;

namespace Support
{
	/// <summary>
	/// Заголовок набора параметров, как он показан в таблице диалога; новое имя сразу сохраняется.
	/// </summary>
	public class AdditionalOptionHeader
	{
		readonly DBUtils _db;

		internal AdditionalOptionHeader (DBUtils db, Int32 id)
		{
			_db = db;
			ID = id;
		}

		public Int32 ID { get; private set; }

		public String Name {
			get { return _db.GetValue (ID, "Name"); }
			set { _db.SetValue (ID, "Name", value); }
		}
	}
}
