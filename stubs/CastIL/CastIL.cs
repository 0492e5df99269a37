// Stand-in for the CastIL library's castil documents and application, and for the engine's own
// library (Castlib), which are its maker's own and can't be had: only the members that
// BlackboxEditor calls, written from its callers.
namespace CastIL
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using CastIL.Blackboxes;

    /// <summary>
    /// A compiled type; Mangling is "[document]name".
    /// </summary>
    public class TypeDefinition
    {
        public string Mangling { get; set; }

        public string Base { get; set; }

        public string[] Interfaces { get; set; }

        public bool IsInterface { get; set; }

        public bool IsStatic { get; set; }

        public List<MethodDefinition> CallableMethods { get; set; }
    }

    public class MethodDefinition
    {
        public string Signature { get; set; }

        public bool IsStatic { get; set; }

        public TypeDefinition ReturnType { get; set; }

        public FlowType[] Flows { get; set; }
    }

    /// <summary>
    /// A castil document: the types compiled from one blackbox.
    /// </summary>
    public class Document : IDisposable
    {
        public Document(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public List<TypeDefinition> Types { get; } = new List<TypeDefinition>();

        /// <summary>
        /// Writes a listing of the types, methods and flows to folder/Name.castil.
        /// </summary>
        public void WriteToFileInFolder(string folder)
        {
            var text = new StringBuilder().AppendFormat("document {0}\n", Name);
            foreach (var t in Types)
            {
                text.AppendFormat("{0} {1} extends {2} implements {3}{4}\n", t.IsInterface ? "interface" : "type",
                    t.Mangling, t.Base, string.Join(",", t.Interfaces), t.IsStatic ? " static" : "");
                foreach (var m in t.CallableMethods)
                {
                    text.AppendFormat("  method {0} returns {1}{2}\n", m.Signature, m.ReturnType.Mangling, m.IsStatic ? " static" : "");
                    foreach (var f in m.Flows)
                        text.AppendFormat("    flow {0} source={1} sink={2} caller={3} callee={4} token={5}\n", f.mode,
                            f.sourceSpecified ? f.source.ToString() : "", f.sinkSpecified ? f.sink.ToString() : "", f.caller, f.callee, f.token);
                }
            }
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, Name + ".castil"), text.ToString());
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The documents loaded together, whose types resolve by name.
    /// </summary>
    public class Application : IDisposable
    {
        private readonly List<Document> documents = new List<Document>();

        public static Application FakeApplication() => new Application();

        public void AddDocuments(IEnumerable<Document> added)
        {
            documents.AddRange(added);
        }

        /// <summary>
        /// The type whose Mangling, without its "[document]" prefix, is name; null when none is.
        /// </summary>
        public TypeDefinition GetTypeWithFullName(string name) => documents.SelectMany(d => d.Types)
            .FirstOrDefault(t => t.Mangling.Substring(t.Mangling.IndexOf(']') + 1) == name);

        public void Dispose()
        {
        }
    }
}

namespace CastIL.Plugins
{
    using System.Collections.Generic;

    /// <summary>
    /// The engine's own library can't be rebuilt: this yields one empty document, cast#lib.
    /// </summary>
    public class Castlib
    {
        public IEnumerable<Document> MakeAssemblies()
        {
            yield return new Document("cast#lib");
        }
    }
}

namespace CastIL.generated
{
}
