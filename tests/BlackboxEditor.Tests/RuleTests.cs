/*
 * Tests the rule pieces directly, without the entry point: the flows RuleKindVisitor writes for
 * each kind, how Generator applies rules to a type's methods, and how Processor orders blackbox
 * files. Flows are compared in the ProgramTests.Flows format.
 */
namespace BlackboxEditor.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CastIL.Blackboxes;
    using Xunit;

    /// <summary>
    /// The rules that the rule verb rests on: the flows of each kind, rule matching and the order
    /// of the blackboxes.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Argument positions follow the signature: send(a,b) gets sinks at 1 and 2, while exec()
        /// gets one only at the instance, 0. Several kinds, as in "runtime url", append their flows
        /// in kind order. The log row expects "", which holds only if Flow is set to an empty
        /// array.
        /// </summary>
        [Theory]
        [InlineData("map_set", "put(K,V)", "Flow:2>0")]
        [InlineData("setter", "setName(v)", "Flow:1>0")]
        [InlineData("input", "read()", "Return:0>-1[cast#lib]Network.read")]
        [InlineData("web", "send(a,b)", "Sink:1>0[cast#lib]Network.write Sink:2>0[cast#lib]Network.write")]
        [InlineData("collection_set", "set(int,E)", "Source:0>0 Collection:1>0 Collection:2>0 Flow:0>-1")]
        [InlineData("collection_get", "get(int)", "Flow:0>-1")]
        [InlineData("file", "open(p)", "Sink:0>0[cast#lib]File.open Sink:1>0[cast#lib]File.open Collection:1>0 Flow:0>-1")]
        [InlineData("database", "exec()", "Sink:0>0[cast#lib]Database.write")]
        [InlineData("runtime url", "exec(a,b)", "Sink:0>0[cast#lib]Runtime.exec Sink:1>0[cast#lib]Runtime.exec Sink:2>0[cast#lib]Runtime.exec Sink:1>0[cast#lib]Resource.writeURL")]
        [InlineData("log", "log()", "")]
        [InlineData("clear", "escape(s)", "Clear:0>1 Clear:0>-1")]
        public void EachKindMakesItsFlows(string kinds, string signature, string flows)
        {
            var method = new MethodType { signature = signature };

            // Enum.Parse throws on any word that is not a KindType member name.
            new RuleKindVisitor { Name = "demo", Method = method }.Visit(kinds.Split(' ').Select(Enum.Parse<KindType>));

            Assert.Equal(flows, ProgramTests.Flows(method.Flow));
        }

        [Fact]
        public void TheFirstMatchingRuleWinsAndFlowedMethodsStay()
        {
            var flowed = new MethodType { signature = "size()", Flow = new[] { new FlowType { mode = FlowModeType.Flow } } };
            var type = new TypeType { Mangling = "a.B", Methods = new[] {
                new MethodType { signature = "get()", returnType = "[lib]a.C" },
                new MethodType { signature = "keep()" },
                new MethodType { signature = "drop()" },
                flowed } };
            // get() matches both rules, and the first, web, wins: it gets one Source flow, and its
            // return type is the expected result of GenerateType. keep() matches a rule with no
            // kind and stays without flows. size() already has flows and keeps the same array.
            // drop() matches nothing, so it is removed and recorded as a.B.drop().
            var generator = new Generator {
                RuleVisitor = new RuleKindVisitor { Name = "demo" },
                Rules = new[] {
                    new RuleType { regex = @"B\.get\(", kind1 = KindType.web, kind1Specified = true },
                    new RuleType { regex = @"B\.(get|size)", kind1 = KindType.database, kind1Specified = true },
                    new RuleType { regex = @"keep" } }
            };

            Assert.Equal(new[] { "[lib]a.C" }, generator.GenerateType(type));
            Assert.Equal(new[] { "get()", "keep()", "size()" }, type.Methods.Select(m => m.signature));
            Assert.Equal(FlowModeType.Source, Assert.Single(type.Methods[0].Flow).mode);
            Assert.Null(type.Methods[1].Flow);
            Assert.Same(flowed.Flow, type.Methods[2].Flow);
            Assert.Equal(new[] { "a.B.drop()" }, generator.Methods);
        }

        [Fact]
        public void RequestedBlackboxesComeFirstInRequestOrder()
        {
            var files = new List<string> { "/x/other.xml", "/x/zlib.xml", "/x/core2.xml", "/x/core1.xml", "/x/more.xml" };

            // Each requested name brings every file it matches in list order, so core2 stays ahead
            // of core1. Unrequested files follow in their original order.
            var ordered = Processor.OrderBlackboxes(new[] { "core", "zlib" }, files);

            Assert.Equal(new[] { "/x/core2.xml", "/x/core1.xml", "/x/zlib.xml", "/x/other.xml", "/x/more.xml" }, ordered);
        }
    }
}
