/*
 * Runs the program in-process through its assembly's entry point, then checks the log4net messages
 * it produced and the files it wrote. One static MemoryAppender gathers messages for all tests.
 * Each test instance makes a fresh random folder under the temp path and empties the appender in
 * its constructor. Dispose deletes that folder recursively, including the program's outputs.
 */
namespace BlackboxEditor.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using log4net.Appender;
    using log4net.Config;
    using Xunit;

    /// <summary>
    /// Runs the program through its own entry point and reads what it logs.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Shared across instances. xUnit runs the tests of one class one after another, so
        /// clearing it in each constructor keeps every test's log apart.
        /// </summary>
        private static readonly MemoryAppender Appender = new MemoryAppender();

        static ProgramTests()
        {
            // The program configures log4net in its static constructor; the capture goes on top.
            RuntimeHelpers.RunClassConstructor(typeof(Options).Assembly.EntryPoint.DeclaringType.TypeHandle);
            // Adds the memory appender to the root logger of the default log4net repository.
            BasicConfigurator.Configure(Appender);
        }

        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
            Appender.Clear();
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// The args array is wrapped as the single invocation argument, which is what an entry
        /// point taking string[] expects. The result is every message since the last Clear, joined
        /// with "\n", so an expected fragment may span several messages.
        /// </summary>
        private static string Run(params string[] args)
        {
            typeof(Options).Assembly.EntryPoint.Invoke(null, new object[] { args });
            return string.Join("\n", Appender.GetEvents().Select(e => e.RenderedMessage));
        }

        private string Write(string name, string text)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// "" splits to an empty array, so there is no verb at all; "unknown" names no verb; the
        /// rule line leaves out the -r rules file that RuleCommandLine passes.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("unknown")]
        [InlineData("rule -b lib.blackbox.xml -o out")]
        public void BadCommandLineLogsTheUsage(string commandLine)
        {
            var log = Run(commandLine.Split(' ', StringSplitOptions.RemoveEmptyEntries));

            Assert.Contains("Fail to process command line", log);
            Assert.Contains(Options.Usage, log);
            Assert.DoesNotContain("Success", log);
        }

        /// <summary>
        /// The blackbox name lib gives both the file name lib.castil and the prefix in [lib]a.B.
        /// The out folder does not exist beforehand, so the verb must create it.
        /// </summary>
        [Fact]
        public void CompileWritesTheCastilDocument()
        {
            var blackbox = Write("lib.blackbox.xml", @"<BlackBox name=""lib"">
  <type Mangling=""a.B"" ExtendsMangling=""a.Base"">
    <Method signature=""m(int)"" returnType=""void""><Flow source=""1"" sink=""0"" mode=""Flow"" /></Method>
  </type>
</BlackBox>");
            var output = Path.Combine(folder, "out");

            var log = Run("compile", "-i", blackbox, "-o", output);

            Assert.Contains("Success", log);
            var castil = File.ReadAllText(Path.Combine(output, "lib.castil"));
            Assert.Contains("type [lib]a.B extends a.Base", castil);
            Assert.Contains("method m(int) returns void", castil);
            Assert.Contains("flow Flow source=1 sink=0", castil);
        }

        /// <summary>
        /// The patch's b() must replace the original rather than sit beside it: Single would throw
        /// on two b() methods, and the one kept carries the patch's flow with sink -1. a() stays,
        /// c() is added, the name stays lib and a.Empty stays an interface.
        /// </summary>
        [Fact]
        public void PatchReplacesTheOriginalMethodsAndAddsTheNewOnes()
        {
            var original = Write("lib.blackbox.xml", @"<BlackBox name=""lib"">
  <type Mangling=""a.B""><Method signature=""a()"" /><Method signature=""b()"" /></type>
  <interface Mangling=""a.Empty"" />
</BlackBox>");
            var patch = Write("patch.blackbox.xml", @"<BlackBox name=""patch"">
  <type Mangling=""a.B"">
    <Method signature=""b()""><Flow source=""0"" sink=""-1"" mode=""Flow"" /></Method>
    <Method signature=""c()"" />
  </type>
</BlackBox>");
            var output = Path.Combine(folder, "patched.blackbox.xml");

            var log = Run("patch", "-i", original, "-p", patch, "-o", output);

            Assert.Contains("Success", log);
            var patched = CastIL.Blackboxes.BlackBoxHelper.Load(output);
            Assert.Equal("lib", patched.name);
            Assert.True(patched.AllTypes["a.Empty"].IsInterface);
            var methods = patched.AllTypes["a.B"].Methods;
            Assert.Equal(new[] { "a()", "b()", "c()" }, methods.Select(m => m.signature).OrderBy(s => s));
            Assert.Equal(-1, Assert.Single(methods.Single(m => m.signature == "b()").Flow).sink);
        }

        /// <summary>
        /// Writes lib.blackbox.xml and rules.xml (Name demo) and returns the rule command line.
        /// </summary>
        private string[] RuleCommandLine(params string[] more)
        {
            var blackbox = Write("lib.blackbox.xml", @"<BlackBox name=""lib"">
  <type Mangling=""web.Request"">
    <Method signature=""getParams()"" returnType=""[lib]web.Params"" />
    <Method signature=""query(java.lang.String)"" returnType=""void"" />
    <Method signature=""ignored()"" returnType=""void"" />
  </type>
  <type Mangling=""web.Session"">
    <Method signature=""getParams()"" returnType=""[lib]web.Params"" />
  </type>
  <interface Mangling=""web.Params"">
    <Method signature=""add(java.lang.String)"" returnType=""void"" />
  </interface>
</BlackBox>");
            // The kind is given once as an attribute and once as a kind element, so both forms get
            // read. The regexes escape the dot and the parenthesis.
            var rules = Write("rules.xml", @"<Rules xmlns=""http://tempuri.org/Rules.xsd"">
  <Name>demo</Name>
  <OrderedBlackboxes>lib</OrderedBlackboxes>
  <Rule regex=""\.getParams\("" kind=""web"" />
  <Rule regex=""Request\.query\(""><kind>database</kind></Rule>
  <Rule regex=""Params\.add\("" kind=""collection_add"" />
</Rules>");
            return new[] { "rule", "-b", blackbox, "-r", rules, "-o", Path.Combine(folder, "out") }.Concat(more).ToArray();
        }

        /// <summary>
        /// Each flow as mode:source>sink, then its caller, callee and token.
        /// </summary>
        internal static string Flows(IEnumerable<CastIL.Blackboxes.FlowType> flows) =>
            string.Join(" ", flows.Select(f => $"{f.mode}:{f.source}>{f.sink}{f.caller}{f.callee}{f.token}"));

        /// <summary>
        /// Single throws unless exactly one method has the signature, and a null Flow makes Flows
        /// throw. Caller, callee and token follow the sink with no separator, so
        /// Sink:1&gt;0[cast#lib]Network.write is source 1, sink 0, then that text.
        /// </summary>
        private static string Flows(CastIL.Blackboxes.TypeType type, string signature) => Flows(type.Methods.Single(m => m.signature == signature).Flow);

        /// <summary>
        /// Of web.Request's three methods, only ignored() matches no rule, and the report line
        /// names web.Request with 1. That method is also left out of the rewritten blackbox.
        /// </summary>
        [Fact]
        public void RuleTagsTheMethodsAndReportsTheUntaggedOnes()
        {
            var log = Run(RuleCommandLine("-p", "Class"));

            Assert.Contains("Success", log);
            Assert.Contains("lib's items not tag\n\tweb.Request 1", log);
            var types = CastIL.Blackboxes.BlackBoxHelper.Load(Path.Combine(folder, "out", "lib.blackbox.xml")).AllTypes;
            Assert.Equal("Source:0>-1[cast#unsafe#demo]cast#unsafe#demo.web.Params", Flows(types["web.Request"], "getParams()"));
            Assert.Equal("Sink:0>0[cast#lib]Database.write Sink:1>0[cast#lib]Database.write", Flows(types["web.Request"], "query(java.lang.String)"));
            Assert.Equal("Collection:1>0 Flow:0>-1", Flows(types["web.Params"], "add(java.lang.String)"));
            Assert.DoesNotContain(types["web.Request"].Methods, m => m.signature == "ignored()");
        }

        /// <summary>
        /// Request and Session both return [lib]web.Params from getParams(), yet the unsafe
        /// blackbox must hold that type only once, implementing the original interface.
        /// </summary>
        [Fact]
        public void RuleWithCastilWritesTheUnsafeTypesOnce()
        {
            var log = Run(RuleCommandLine("-c"));

            Assert.Contains("Success", log);
            var output = Path.Combine(folder, "out");
            Assert.True(File.Exists(Path.Combine(output, "lib.castil")));
            Assert.True(File.Exists(Path.Combine(output, "cast#unsafe#demo.castil")));
            var unsafeType = Assert.Single(CastIL.Blackboxes.BlackBoxHelper.Load(Path.Combine(output, "cast#unsafe#demo.blackbox.xml")).Items);
            Assert.Equal("cast#unsafe#demo.web.Params", unsafeType.Mangling);
            Assert.Equal("[lib]web.Params", Assert.Single(unsafeType.Implements).Mangling);
            Assert.Equal("Sink:1>0[cast#lib]Network.write", Flows(unsafeType, "add(java.lang.String)"));
        }
    }
}
