// Stand-in for the CastIL library's blackbox model, loader and translator, which are its maker's
// own and can't be had: only the members that BlackboxEditor calls, written from its callers.
namespace CastIL.Blackboxes
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    [XmlRoot("BlackBox")]
    public class BlackBoxType
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlElement("type", typeof(TypeType))]
        [XmlElement("interface", typeof(TypeType))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public TypeType[] Items { get; set; }

        [XmlIgnore]
        public ItemsChoiceType[] ItemsElementName { get; set; }

        /// <summary>
        /// Every type and interface of the blackbox, keyed by Mangling.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, TypeType> AllTypes => Items.ToDictionary(t => t.Mangling);

        /// <summary>
        /// Rebuilds ItemsElementName to match Items and declares each item in this blackbox.
        /// </summary>
        public void CompatibilityMode()
        {
            ItemsElementName = Items.Select(t => t.IsInterface ? ItemsChoiceType.@interface : ItemsChoiceType.type).ToArray();
            foreach (var t in Items)
                t.DeclaringBlackBox = this;
        }
    }

    [XmlType(IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        type,
        @interface
    }

    public class TypeType
    {
        [XmlAttribute]
        public string Mangling { get; set; }

        [XmlAttribute]
        public string ExtendsMangling { get; set; }

        [XmlAttribute]
        public bool isStatic { get; set; }

        [XmlElement("Implements")]
        public ImplementsType[] Implements { get; set; }

        [XmlElement("Method")]
        public MethodType[] Methods { get; set; }

        [XmlIgnore]
        public BlackBoxType DeclaringBlackBox { get; set; }

        [XmlIgnore]
        public bool IsInterface { get; set; }

        /// <summary>
        /// A copy of this type declared in blackbox and holding methods.
        /// </summary>
        public TypeType CloneWithTheseChildren(BlackBoxType blackbox, MethodType[] methods) => new TypeType {
            Mangling = Mangling,
            ExtendsMangling = ExtendsMangling,
            isStatic = isStatic,
            Implements = Implements,
            Methods = methods,
            DeclaringBlackBox = blackbox,
            IsInterface = IsInterface
        };

        public override bool Equals(object obj) => obj is TypeType other && Mangling == other.Mangling;

        public override int GetHashCode() => Mangling == null ? 0 : Mangling.GetHashCode();
    }

    public class ImplementsType
    {
        [XmlAttribute]
        public string Mangling { get; set; }
    }

    public class MethodType
    {
        [XmlAttribute]
        public string signature { get; set; }

        [XmlAttribute]
        public string returnType { get; set; }

        [XmlAttribute]
        public bool isStatic { get; set; }

        [XmlElement("Flow")]
        public FlowType[] Flow { get; set; }
    }

    /// <summary>
    /// A flow between positions of a call: 0 is the instance, 1..n the arguments, -1 the return.
    /// </summary>
    public class FlowType
    {
        [XmlAttribute]
        public int source { get; set; }

        [XmlIgnore]
        public bool sourceSpecified { get; set; }

        [XmlAttribute]
        public int sink { get; set; }

        [XmlIgnore]
        public bool sinkSpecified { get; set; }

        [XmlAttribute]
        public FlowModeType mode { get; set; }

        [XmlAttribute]
        public string caller { get; set; }

        [XmlAttribute]
        public string callee { get; set; }

        [XmlAttribute]
        public string token { get; set; }
    }

    public enum FlowModeType
    {
        Flow,
        Return,
        Source,
        Sink,
        Collection,
        Clear
    }

    public static class BlackBoxHelper
    {
        public static BlackBoxType Load(string path)
        {
            using (var file = File.OpenRead(path))
                return Load(file);
        }

        public static BlackBoxType Load(Stream stream)
        {
            var blackbox = (BlackBoxType)new XmlSerializer(typeof(BlackBoxType)).Deserialize(stream);
            for (int i = 0; i < blackbox.Items.Length; i++)
                blackbox.Items[i].IsInterface = blackbox.ItemsElementName[i] == ItemsChoiceType.@interface;
            blackbox.CompatibilityMode();
            return blackbox;
        }
    }

    /// <summary>
    /// Compiles blackboxes into castil documents of its Application.
    /// </summary>
    public class BlackboxTranslator : IDisposable
    {
        public Application Application { get; set; }

        public List<Document> Documents { get; } = new List<Document>();

        /// <summary>
        /// Compiles blackbox into one document named after it, holding its types.
        /// </summary>
        public void LoadBlackbox(BlackBoxType blackbox)
        {
            var document = new Document(blackbox.name);
            document.Types.AddRange(blackbox.Items.Select(t => new TypeDefinition {
                Mangling = string.Format("[{0}]{1}", blackbox.name, t.Mangling),
                Base = t.ExtendsMangling,
                Interfaces = (t.Implements ?? new ImplementsType[0]).Select(i => i.Mangling).ToArray(),
                IsInterface = t.IsInterface,
                IsStatic = t.isStatic,
                CallableMethods = (t.Methods ?? new MethodType[0]).Select(m => new MethodDefinition {
                    Signature = m.signature,
                    IsStatic = m.isStatic,
                    ReturnType = new TypeDefinition { Mangling = m.returnType },
                    Flows = m.Flow ?? new FlowType[0]
                }).ToList()
            }));
            Documents.Add(document);
            Application.AddDocuments(new[] { document });
        }

        public void Dispose()
        {
        }
    }
}
