/*
 * Translates rule kinds into FlowType entries for one method and stores them as its flows,
 * replacing any it had. Parameter positions 1 to n come from Parameters on the signature, while 0
 * and -1 are used as fixed extra positions. Sinks name a cast#lib callee picked by VisitCallee.
 */
using System;
using System.Collections.Generic;
using CastIL.Blackboxes;
using System.Linq;
using System.Xml;

namespace BlackboxEditor
{
	public class RuleKindVisitor : IRuleKindVisitor
	{
		/// <summary>
		/// Rule-set name used to build the unsafe token for web methods without parameters.
		/// </summary>
		public string Name { get; set; }

		public MethodType Method { get; set; }

		public XmlWriter Writer { get; set; }

		/// <summary>
		/// Flows from all kinds go into one list, so a method with several kinds gets each kind's
		/// flows in turn. Only the web case sets the returned type; otherwise null is returned.
		/// </summary>
		public string Visit(IEnumerable<KindType> kinds)
		{
			var flow = new List<FlowType>();
			int parameters = Method.Parameters();
			string returnType = null;

			foreach (var kind in kinds)
			{
				switch (kind)
				{
					// For a two-parameter add, VisitParam adds Collection flows 1→0 and 2→0, and
					// then 0→-1 is added. collection_get gets only the 0→-1 flow.
					case KindType.collection_add:
					case KindType.collection_set:
					case KindType.collection_get:
                        VisitParam(flow, kind);
						flow.Add(new FlowType { source = 0, sourceSpecified = true, sink = -1, sinkSpecified = true, mode = FlowModeType.Flow });
						break;
					case KindType.map_set:
						// The loop starts at 2, so the first parameter gets no flow: "put(K,V)"
						// yields only 2→0, and a one-parameter map_set yields nothing.
						for (int i = 2; i <= parameters; i++)
                            flow.Add(new FlowType { source = i, sourceSpecified = true, sink = 0, sinkSpecified = true, mode = FlowModeType.Flow });
						break;
					case KindType.setter:
						for (int i = 1; i <= parameters; i++)
                            flow.Add(new FlowType { source = i, sourceSpecified = true, sink = 0, sinkSpecified = true, mode = FlowModeType.Flow });
						break;
					case KindType.input:
						flow.Add(new FlowType { caller = "[cast#lib]Network.read", sink = -1, sinkSpecified = true, mode = FlowModeType.Return });
						break;
					case KindType.web:
						// A parameterless web method becomes a Source on -1 whose token is the
						// unsafe type derived from its return type, and that type is also
						// returned. Otherwise every parameter is a Sink to Network.write.
						if (parameters < 1)
						{
							returnType = Method.returnType;
							flow.Add(new FlowType { token = string.Format("[cast#unsafe#{0}]{1}", Name, Generator.ToUnsafeType(Name, returnType)), sink = -1, sinkSpecified = true, mode = FlowModeType.Source });
						}
						else
						{
							for (int i = 1; i <= parameters; i++)
                                flow.Add(new FlowType { callee = VisitCallee(kind), source = i, sourceSpecified = true, mode = FlowModeType.Sink });
						}
						break;
					case KindType.database:
					// Position 0 is always a sink; parameter 1 is added only if present, and later
					// parameters never are.
					case KindType.xpath:
					case KindType.script:
                        flow.Add(new FlowType { callee = VisitCallee(kind), source = 0, sourceSpecified = true, mode = FlowModeType.Sink });
						if (parameters >= 1)
                            flow.Add(new FlowType { callee = VisitCallee(kind), source = 1, sourceSpecified = true, mode = FlowModeType.Sink });
						break;
					case KindType.runtime:
                        flow.Add(new FlowType { callee = VisitCallee(kind), source = 0, sourceSpecified = true, mode = FlowModeType.Sink });
						if (parameters >= 1)
							for (int i = 1; i <= parameters; i++)
                                flow.Add(new FlowType { callee = VisitCallee(kind), source = i, sourceSpecified = true, mode = FlowModeType.Sink });
						break;
					case KindType.ldap:
					case KindType.log:
					case KindType.@string:
					case KindType.write_session:
                        if (parameters >= 1)
							for (int i = 1; i <= parameters; i++)
                                flow.Add(new FlowType { callee = VisitCallee(kind), source = i, sourceSpecified = true, mode = FlowModeType.Sink });
                        break;
                    case KindType.file:
					case KindType.reflection:
						// Here the loop starts at 0, so position 0 and every parameter are sinks.
						// These are followed by the same Collection and 0→-1 flows as the
						// collection kinds.
						for (int i = 0; i <= parameters; i++)
                            flow.Add(new FlowType { callee = VisitCallee(kind), source = i, sourceSpecified = true, mode = FlowModeType.Sink });
                        VisitParam(flow, kind);
						flow.Add(new FlowType { source = 0, sourceSpecified = true, sink = -1, sinkSpecified = true, mode = FlowModeType.Flow });
						break;
					case KindType.url:
						if (parameters >= 1)
							flow.Add(new FlowType { callee = VisitCallee(kind), source = 1, sourceSpecified = true, mode = FlowModeType.Sink });
						break;
					case KindType.clear:
						// Clears every parameter position and -1; position 0 is left alone.
						for (int i = 1; i <= parameters; i++)
                            flow.Add(new FlowType { sink = i, sinkSpecified = true, mode = FlowModeType.Clear });
                        flow.Add(new FlowType { sink = -1, sinkSpecified = true, mode = FlowModeType.Clear });
						break;
				}
			}

			Method.Flow = flow.ToArray();
			return returnType;
		}

		/// <summary>
		/// Callee for each sink-producing kind; any other kind gives an empty string.
		/// </summary>
		private static string VisitCallee(KindType kind)
		{
			switch (kind)
			{
				case KindType.database:
					return "[cast#lib]Database.write";
				case KindType.file:
					return "[cast#lib]File.open";
				case KindType.ldap:
					return "[cast#lib]LDAP.filter";
				case KindType.log:
					return "[cast#lib]Log.write";
				case KindType.@string:
					return "[cast#lib]String.format";
				case KindType.web:
					return "[cast#lib]Network.write";
				case KindType.xpath:
					return "[cast#lib]XPath.write";
				case KindType.runtime:
					return "[cast#lib]Runtime.exec";
				case KindType.reflection:
					return "[cast#lib]Reflection.write";
				case KindType.url:
					return "[cast#lib]Resource.writeURL";
				case KindType.script:
					return "[cast#lib]Script.eval";
				case KindType.write_session:
					return "[cast#lib]Network.writeSession";
			}
			return "";
		}

        /// <summary>
        /// Adds nothing when the method has no parameters or for collection_get. collection_set
        /// first adds a Source on 0, then each parameter gets a Collection flow into 0.
        /// </summary>
        private void VisitParam (ICollection<FlowType> flow, KindType kind)
        {
            int parameters = Method.Parameters();
            if (parameters < 1 || kind == KindType.collection_get)
                return;
            if (kind == KindType.collection_set)
                flow.Add(new FlowType { sink = 0, sinkSpecified = true , mode = FlowModeType.Source });
            for (int i = 1; i <= parameters; i++)
                flow.Add(new FlowType { source = i  , sourceSpecified = true, sink  = 0, sinkSpecified = true, mode = FlowModeType.Collection });
        }
	}
}
