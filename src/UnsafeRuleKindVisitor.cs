/*
 * Second-pass visitor for the generated unsafe types: only collection_add and collection_set
 * produce flows, each parameter becoming a Sink to Network.write, and every other kind adds
 * nothing. Method.Flow is always overwritten, so a method without those kinds ends with an empty
 * array, and null is always returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CastIL.Blackboxes;

namespace BlackboxEditor
{
    public class UnsafeRuleKindVisitor : IRuleKindVisitor
    {
        public MethodType Method { get; set; }

        public XmlWriter Writer { get; set; }

        public string Visit(IEnumerable<KindType> kinds)
        {
            var flow = new List<FlowType>();
            int parameters = Method.Parameters();

            foreach (var kind in kinds)
            {
                switch (kind)
                {
                    case KindType.collection_add:
                    case KindType.collection_set:
						if (parameters >= 1)
							for (var i = 1; i <= parameters; i++)
								flow.Add(new FlowType { callee = "[cast#lib]Network.write", source = i, sourceSpecified = true, mode = FlowModeType.Sink });
						break;
                }
            }

            Method.Flow = flow.ToArray();
            return null;
        }
    }
}
