namespace BlackboxEditor.Tests
{
    using System;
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
        private static readonly MemoryAppender Appender = new MemoryAppender();

        static ProgramTests()
        {
            // The program configures log4net in its static constructor; the capture goes on top.
            RuntimeHelpers.RunClassConstructor(typeof(Options).Assembly.EntryPoint.DeclaringType.TypeHandle);
            BasicConfigurator.Configure(Appender);
        }

        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
            Appender.Clear();
        }

        public void Dispose() => Directory.Delete(folder, true);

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

        [Theory]
        [InlineData("")]
        [InlineData("unknown")]
        public void BadCommandLineLogsTheUsage(string commandLine)
        {
            var log = Run(commandLine.Split(' ', StringSplitOptions.RemoveEmptyEntries));

            Assert.Contains("Fail to process command line", log);
            Assert.Contains(Options.Usage, log);
            Assert.DoesNotContain("Success", log);
        }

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

        [Fact]
        public void PatchReplacesTheOriginalMethodsAndAddsTheNewOnes()
        {
            var original = Write("lib.blackbox.xml", @"<BlackBox name=""lib"">
  <type Mangling=""a.B""><Method signature=""a()"" /><Method signature=""b()"" /></type>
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
            var methods = patched.AllTypes["a.B"].Methods;
            Assert.Equal(new[] { "a()", "b()", "c()" }, methods.Select(m => m.signature).OrderBy(s => s));
            Assert.Equal(-1, Assert.Single(methods.Single(m => m.signature == "b()").Flow).sink);
        }
    }
}
