/*
 * Maps a type's methods to rule-visitor output. Methods with a flow body are skipped. Each other
 * method's mangled name is matched against the rule regexes, and the first matching rule's kinds
 * go to RuleVisitor. Methods that no rule matches are recorded in Methods and removed from the
 * type. Rules and RuleVisitor must be set before GenerateType runs.
 */
namespace BlackboxEditor
{
    using CastIL.Blackboxes;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    public class Generator
    {
        public IRuleKindVisitor RuleVisitor { get; set; }

        public IEnumerable<RuleType> Rules { get; set; }

        /// <summary>
        /// Keeps growing across calls, so it gathers unmatched names for every type processed.
        /// </summary>
        public ISet<string> Methods = new HashSet<string>();

        public IEnumerable<string> GenerateType(TypeType type)
        {
            var extract = false;
            var path = @"C:\Temp\Extract-" + ".txt";
            var result = new HashSet<string>();
            // A type with no methods yields an empty set and is left untouched.
            if(type.Methods == null)
            {
                return result;
            }

            // Unmatched methods are collected here and filtered out of type.Methods after the
            // loop.
            ISet<MethodType> toRemove = new HashSet<MethodType>();
            foreach (var m in type.Methods)
            {
                var report = new StringBuilder();

                if(extract)
                {
                    var name = type.DeclaringBlackBox != null ? type.DeclaringBlackBox.name : type.ExtendsMangling.Substring(1, type.ExtendsMangling.IndexOf(']') - 1);
                   
                    report.Append(name).Append('\t').Append(type.Mangling).Append('\t').Append(m.returnType).Append('\t').Append(m.signature);
                    if(m.Flow != null && m.Flow.Any())
                    {
                        report.Append('\t').Append("").Append("\t").Append("BODY").Append("\r\n");
                        File.AppendAllText(path, report.ToString());
                        continue;
                    }
                }
                else
                {
                    if (m.Flow != null && m.Flow.Any()) continue;
                }

                // For type mangling "A.B" and signature "m(int)", the key is "A.B.m(int)". IsMatch
                // finds a match anywhere in the key unless the regex itself anchors it.
                var mangling = string.Format("{0}.{1}", type.Mangling, m.signature);

                var rule = this.Rules.FirstOrDefault(r => Regex.IsMatch(mangling, r.regex));

                if (rule == null)
                {
                    if (extract)
                    {
                        report.Append("\r\n");
                        File.AppendAllText(path, report.ToString());
                        
                    }

                    Methods.Add(mangling);
                    toRemove.Add(m);
                    
                    continue;

                }
               
                // A matching rule with no kinds keeps the method but adds nothing to the result.
                if (rule.Kinds.Any())
                {
                    this.RuleVisitor.Method = m;


                    if (extract)
                    {
                        report.Append('\t').Append(rule.regex);

                        foreach (var k in rule.Kinds)
                        {
                            report.Append("\t").Append(k);
                        }
                        report.Append("\r\n");
                        File.AppendAllText(path, report.ToString());

                    }

                    // The result is a set, so identical output from several methods is stored
                    // once.
                    result.Add(this.RuleVisitor.Visit(rule.Kinds));
                }
            }

            type.Methods = type.Methods.Where(m => !toRemove.Contains(m)).ToArray();

            return result;
        }

        /// <summary>
        /// With name "N", both "[x]T" and "T" give "cast#unsafe#N.T".
        /// </summary>
        public static string ToUnsafeType(string name, string type) => string.Format("cast#unsafe#{0}.{1}", name,  type.StartsWith("[") ? type.Substring(type.IndexOf(']') + 1) : type);
    }
}
