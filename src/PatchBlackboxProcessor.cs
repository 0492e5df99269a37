using CastIL.Blackboxes;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace BlackboxEditor
{
    public static class PatchBlackboxProcessor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BlackboxEditor));
        /// <summary>
        /// Equality and hashing use Key alone, so Except treats items with the same type
        /// mangling and method signature as the same item.
        /// </summary>
        private class MergeItem : IEquatable<MergeItem>
        {
            public string Key { get; set; }
            public TypeType Type { get; set; }
            public MethodType Method { get; set; }

            public bool Equals(MergeItem other)
            {
                if (other == null) return false;

                return Key.Equals(other.Key);
            }

            public override bool Equals(object obj) => this.Equals(obj as MergeItem);

            public override int GetHashCode() => Key.GetHashCode();
        }

        public static void Process(PatchBlackboxSubOption option)
        {
            Log.Info("Loading blackbox " + option.Original);
            var original = BlackBoxHelper.Load(option.Original);
            Log.Info("Loading pacth " + option.Patch);
            var patch = BlackBoxHelper.Load(option.Patch);
            Log.Info("Applying Patch....");

            var patched = Patch(original, patch);

            Log.Info("Saving " + option.Output);
            using (var writer = XmlWriter.Create(option.Output, new XmlWriterSettings { Indent = true, CloseOutput = true }))
            {
                new XmlSerializer(typeof(BlackBoxType)).Serialize(writer, patched);
            }
        }


        /// <summary>
        /// Patch methods replace original methods that have the same key, and original methods
        /// absent from the patch are kept.
        /// </summary>
        public static BlackBoxType Patch(BlackBoxType original, BlackBoxType patch)
        {
            MergeItem[] originalMergeItem = BuildMergeItems(original.AllTypes);
            MergeItem[] patchMergeItem = BuildMergeItems(patch.AllTypes);

            // Except keeps original items whose key is not in the patch.
            MergeItem[] toAdd = originalMergeItem.Except(patchMergeItem).ToArray();

            MergeItem[] all = patchMergeItem.Concat(toAdd).ToArray();

            // Patch items come first in all, so for a type present in the patch, First().Type is
            // the patch's type.
            IEnumerable<IGrouping<string, MergeItem>> itemsToSave = all.GroupBy(m => m.Type.Mangling);

            var resultBlackbox = new BlackBoxType { name = original.name };
            resultBlackbox.Items = itemsToSave.Select(m => m.First().Type.CloneWithTheseChildren(resultBlackbox, m.Select(s => s.Method).Where(s => s != null).ToArray())).ToArray();

            resultBlackbox.CompatibilityMode();

            return resultBlackbox;
        }

        /// <summary>
        /// The key is the type mangling, a dot, then the method signature, e.g. "A.B.m(int)". A type
        /// without methods gives one item with no method, so the type is kept.
        /// </summary>
        private static MergeItem[] BuildMergeItems(Dictionary<string, TypeType> allTypes) => (from t in allTypes.Values
                                                                                             from m in t.Methods ?? new MethodType[] { null }
                                                                                             select new MergeItem { Type = t, Method = m, Key = t.Mangling + "." + m?.signature }).ToArray();
    }

}
