/*
 * Turns rule kinds into flows on the Method assigned beforehand, returning an optional type
 * string.
 */
using System.Collections.Generic;
using System.Xml;
using CastIL.Blackboxes;
using CastIL.generated;

namespace BlackboxEditor
{
	public interface IRuleKindVisitor
	{
		MethodType Method { get; set; }

		XmlWriter Writer { get; set; }

		string Visit(IEnumerable<KindType> kinds);
	}
}
