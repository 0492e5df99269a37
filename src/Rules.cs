namespace BlackboxEditor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute("Rules", Namespace = "http://tempuri.org/Rules.xsd", IsNullable = false)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/Rules.xsd")]
    public partial class RulesType
    {

        private string nameField;

        private string[] orderedBlackboxesField;

        private RuleType[] ruleField;
        
        public static RulesType Load(string filename)
        {
            using (var file = File.OpenRead(filename))
            {
                return Load(file);
            }
        }

        private static RulesType Load(Stream stream) => new XmlSerializer(typeof(RulesType)).Deserialize(stream) as RulesType;

        /// <remarks/>
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OrderedBlackboxes")]
        public string[] OrderedBlackboxes
        {
            get
            {
                return this.orderedBlackboxesField;
            }
            set
            {
                this.orderedBlackboxesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Rule")]
        public RuleType[] Rule
        {
            get
            {
                return this.ruleField;
            }
            set
            {
                this.ruleField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/Rules.xsd")]
    public partial class RuleType
    {

        private KindType[] kindField;

        private string regexField;

        private KindType kind1Field;

        private bool kind1FieldSpecified;
        
        public IEnumerable<KindType> Kinds
        {
            get
            {
                if (this.kind1FieldSpecified)
                {
                    yield return this.kind1;
                }

                if (this.kind == null) yield break;

                foreach (var k in this.kind)
                {
                    yield return k;
                }
            }
        }


        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("kind")]
        public KindType[] kind
        {
            get
            {
                return this.kindField;
            }
            set
            {
                this.kindField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string regex
        {
            get
            {
                return this.regexField;
            }
            set
            {
                this.regexField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("kind")]
        public KindType kind1
        {
            get
            {
                return this.kind1Field;
            }
            set
            {
                this.kind1Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool kind1Specified
        {
            get
            {
                return this.kind1FieldSpecified;
            }
            set
            {
                this.kind1FieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/Rules.xsd")]
    public enum KindType
    {

        /// <remarks/>
        collection_add,

        /// <remarks/>
        collection_set,

        /// <remarks/>
        collection_get,

        /// <remarks/>
        map_set,

        /// <remarks/>
        setter,

        /// <remarks/>
        input,

        /// <remarks/>
        web,

        /// <remarks/>
        database,

        /// <remarks/>
        xpath,

        /// <remarks/>
        script,

        /// <remarks/>
        runtime,

        /// <remarks/>
        ldap,

        /// <remarks/>
        log,

        /// <remarks/>
        @string,

        /// <remarks/>
        write_session,

        /// <remarks/>
        file,

        /// <remarks/>
        reflection,

        /// <remarks/>
        url,

        /// <remarks/>
        clear,
    }
}
