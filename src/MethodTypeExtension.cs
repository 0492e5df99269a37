/*
 * Counts a method's parameters from its signature text as the commas between the parentheses plus
 * one, so "f()" gives 0 and "f(int,long)" gives 2.
 */
using System.Linq;
using CastIL.Blackboxes;

namespace BlackboxEditor
{
	public static class MethodTypeExtension
	{
		public static int Parameters(this MethodType method)
		{
			int start = method.signature.IndexOf('(') + 1;
			string paramsSection = method.signature.Substring(start, method.signature.IndexOf(')') - start);
			return paramsSection.Any() ? paramsSection.Count(c => c == ',') + 1 : 0;
		}	
	}
}
