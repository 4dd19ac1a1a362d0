/*
 * Code-and-name pairs for reference lists, with separate types for regions and request types.
 */
using System;

namespace Support
{
	public class CodeNode
	{
		public String Code { get; set; }
		public String Name { get; set; }
	}

	public class RegionNode : CodeNode { }

	public class RequestTypeNode : CodeNode { }
}
