/*
 * Plain holder of the request parameters Okato, Oktmo, Region, RequestType and ArhivePath, with no
 * behavior of its own.
 */
using System;

namespace Support
{
	public class RequestParams
	{
		public String Okato { get; set; }
		public String Oktmo { get; set; }
		public String Region { get; set; }
		public String RequestType { get; set; }
		public String ArhivePath { get; set; }
	}
}
