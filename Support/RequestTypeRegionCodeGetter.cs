/*
 * Reads the region and request-type lists from an XML file in the program's base folder and
 * reloads the file on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Support
{
	/// <summary>
	/// Справочники регионов и типов запросов из файла RequestTypeRegionCodes.xml рядом с программой.
	/// </summary>
	public static class RequestTypeRegionCodeGetter
	{
		public static IList<RegionNode> GetRegions (ref String error)
		{
			return Read<RegionNode> ("Region", ref error);
		}

		public static IList<RequestTypeNode> GetRequestTypes (ref String error)
		{
			return Read<RequestTypeNode> ("RequestType", ref error);
		}

		static IList<T> Read<T> (String elementName, ref String error) where T : CodeNode, new()
		{
			var path = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "RequestTypeRegionCodes.xml");
			try {
				// Only direct children of the root with the given name count, and a missing Code
				// or Name attribute becomes null.
				return XDocument.Load (path).Root.Elements (elementName)
					.Select (element => new T { Code = (String)element.Attribute ("Code"), Name = (String)element.Attribute ("Name") })
					.ToList ();
			} catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException) {
				error = String.Format ("Не удалось прочитать справочник «{0}»: {1}", path, ex.Message);
				return new List<T> ();
			}
		}
	}
}
