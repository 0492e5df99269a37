/*
 * Applies a rule file to blackboxes: input files are ordered, each blackbox's items go through a
 * Generator whose RuleKindVisitor writes flows onto methods, and the generator's method list is
 * logged. Without castil, each edited blackbox is saved as XML and processing ends there. With it,
 * blackboxes are loaded into a BlackboxTranslator over a fake application. The types gathered
 * during generation are then resolved in that application, built into an extra unsafe blackbox,
 * run through UnsafeRuleKindVisitor and written out with the translator's documents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CastIL;
using CastIL.Blackboxes;
using CastIL.generated;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace BlackboxEditor
{
	public class Processor
	{
		#region private parameters
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof (BlackboxEditor));

		private readonly ApplyRuleBlackboxSubOption _options;
		#endregion

		/// <summary>
		/// Adds a simple-layout file appender to log4net; ActivateOptions must run on layout and
		/// appender before use.
		/// </summary>
		public Processor(ApplyRuleBlackboxSubOption options)
		{
			_options = options;
			if (_options.LogFile != null)
			{
				SimpleLayout layout = new SimpleLayout();
				layout.ActivateOptions();
				FileAppender appender = new FileAppender { File = _options.LogFile, Layout = layout };
				appender.ActivateOptions();

				BasicConfigurator.Configure(appender);
				Log.InfoFormat("Logging to {0}", _options.LogFile);
			}
		}

		public void Process()
		{
			RulesType rules = null;
			if (_options.Rules != null)
			{
				rules = RulesType.Load(_options.Rules);
			}
			
			#region prepare castil environment
			BlackboxTranslator castilBlackboxTranslator = null;

			Application application = null;
			IList<Document> assemblies = new List<Document>();
			#endregion

			string fullOutputFolder = Path.Combine(Directory.GetCurrentDirectory(), _options.OutputFolder);
			Directory.CreateDirectory(fullOutputFolder);
			try
			{
				#region initialization for parameterization in castil
				if (_options.Castil)
				{
					assemblies = new CastIL.Plugins.Castlib().MakeAssemblies().ToList();

					application = Application.FakeApplication();
					application.AddDocuments(assemblies);
					
					castilBlackboxTranslator = new BlackboxTranslator { Application = application };
				}
				#endregion

				// A HashSet, and TypeType compares by Mangling, so a repeated type adds only once.
				var generatedBoxTypes = new HashSet<TypeType>();

				// A missing rule list falls back to an empty sequence, so generation still runs
				// with no rules.
				var generator = new Generator {
					RuleVisitor = new RuleKindVisitor {
						Name = rules.Name
					},
					Rules = rules != null && rules.Rule != null ? rules.Rule : Enumerable.Empty<RuleType>()
				};
				foreach (string filename in OrderBlackboxes(rules.OrderedBlackboxes, _options.Blackboxes.ToList()))
				{
					BlackBoxType blackbox = BlackBoxHelper.Load(filename);
					
					// Each non-null string from generation becomes a type. Its ExtendsMangling
					// drops a leading bracketed part, e.g. "[lib]A.B" gives "A.B", and its
					// Mangling is the unsafe name from ToUnsafeType.
					foreach (var item in blackbox.Items.SelectMany(t => generator.GenerateType(t)).Where(m => m != null))
						generatedBoxTypes.Add(new TypeType { 
							ExtendsMangling = item.StartsWith("[") ? item.Substring(item.IndexOf(']') + 1) : item,
							Mangling = Generator.ToUnsafeType(rules.Name, item)
						});

					#region serialize
					if (castilBlackboxTranslator != null)
					{
						castilBlackboxTranslator.LoadBlackbox(blackbox);
					}
					else
					{
						var raw = Path.Combine(fullOutputFolder, String.Format("{0}.blackbox.xml", blackbox.name));

						using (var writer = XmlWriter.Create(raw, new XmlWriterSettings { Indent = true, CloseOutput = true }))
						{
							XmlSerializer serializer = new XmlSerializer(typeof(BlackBoxType));
							serializer.Serialize(writer, blackbox);
						}
					}
					#endregion

					#region debug log
					Log.Info(string.Format("{0}'s items not tag", blackbox.name));
					IEnumerable<string> methods = generator.Methods;
					// Methods keeps the list as is. Class groups by the text before the last dot
					// preceding '(', so "a.b.C.m(int)" counts under "a.b.C"; Packages cuts one
					// more dot, giving "a.b". Groups are listed largest first as "key count".
					switch(_options.Print)
					{
						case ApplyRuleBlackboxSubOption.Tag.Class:
							methods = from m in methods
							          group m by m.Substring(0, m.IndexOf('(')).Substring(0, m.Substring(0, m.IndexOf('(')).LastIndexOf('.'))
							          into methodsByClass
							          orderby methodsByClass.Count() descending
							          select String.Format("{0} {1}", methodsByClass.Key, methodsByClass.Count());
							break;
						case ApplyRuleBlackboxSubOption.Tag.Packages:
							methods = from m in methods
							          let className = m.Substring(0, m.IndexOf('(')).Substring(0, m.Substring(0, m.IndexOf('(')).LastIndexOf('.'))
							          group m by className.LastIndexOf('.') >= 0 ? className.Substring(0, className.LastIndexOf('.')) : ""
							          into methodsByClass
							          orderby methodsByClass.Count() descending 
							          select String.Format("{0} {1}", methodsByClass.Key, methodsByClass.Count());
							break;
					}
					Log.Info(methods.Aggregate(new StringBuilder(), (builder, s) => builder.AppendFormat("\t{0}\n", s)).ToString());
					#endregion
				}
				
				// Without castil there is no application to resolve types in, so the unsafe
				// blackbox is not built; the finally block still runs.
				if (castilBlackboxTranslator == null)
					return;
				
				foreach (var unsafeType in generatedBoxTypes)
				{
					// Types the application cannot find are skipped and keep the plain name set in
					// the first loop.
					var type = castilBlackboxTranslator.Application.GetTypeWithFullName(unsafeType.ExtendsMangling);
					if (type == null)
					{
						continue;
					}
					// An interface is recorded under Implements with an empty base, while any
					// other type becomes the base. Its callable methods are copied as method
					// entries.
					unsafeType.ExtendsMangling = type.IsInterface ? "" : type.Mangling;
					unsafeType.Implements = type.IsInterface ? new[] {
						new ImplementsType { Mangling = type.Mangling }
					} : null;
					unsafeType.isStatic = type.IsStatic;
					unsafeType.Methods = type.CallableMethods.Select(callable => new MethodType {
						signature = callable.Signature,
						isStatic = callable.IsStatic,
						returnType = callable.ReturnType.Mangling
					}).ToArray();
				}

				var unsafeBlackbox = new BlackBoxType {
					name = string.Format("cast#unsafe#{0}", rules.Name),
					Items = generatedBoxTypes.ToArray(),
					ItemsElementName = Enumerable.Repeat(ItemsChoiceType.type, generatedBoxTypes.Count).ToArray()
				};
				// Swapping the visitor first means this second pass visits with
				// UnsafeRuleKindVisitor instead of the rule-file visitor; the strings it returns
				// are ignored.
				generator.RuleVisitor = new UnsafeRuleKindVisitor();

				foreach (var unsafeType in generatedBoxTypes)
					generator.GenerateType(unsafeType);
				
				castilBlackboxTranslator.LoadBlackbox(unsafeBlackbox);

				var unsafeRaw = Path.Combine(fullOutputFolder, String.Format("{0}.blackbox.xml", unsafeBlackbox.name));
				using (var writer = XmlWriter.Create(unsafeRaw, new XmlWriterSettings { Indent = true, CloseOutput = true }))
				{
					XmlSerializer serializer = new XmlSerializer(typeof (BlackBoxType));
					serializer.Serialize(writer, unsafeBlackbox);
				}
				
				foreach (var assembly in castilBlackboxTranslator.Documents)
				{
					assembly.WriteToFileInFolder(fullOutputFolder);
				}
			#region dispose
			}
			finally
			{
				#region dispose castil environment
				// Disposal runs even when processing throws: translator documents, then the
				// application, then the castlib assemblies (an empty list outside castil mode).
				if (castilBlackboxTranslator != null)
				{
					foreach (var assembly in castilBlackboxTranslator.Documents)
						assembly.Dispose();
				}

				if (application != null)
					application.Dispose();
				#endregion

				foreach (var assembly in assemblies)
					assembly.Dispose();
			}
			#endregion
		}


		/// <summary>
		/// Yields paths in request order: for each request, every path whose file name starts with
		/// it, then the unmatched rest in the given order. For example, ["b"] on ["x/a.xml",
		/// "y/b1.xml"] yields "y/b1.xml" then "x/a.xml". Matches are removed from the passed list
		/// during enumeration, so each path comes out once. Null or empty entries never match and
		/// come out with the leftovers.
		/// </summary>
		public static IEnumerable<string> OrderBlackboxes(IEnumerable<string> orderRequest, List<string> unordered){
			foreach (string request in orderRequest){
				Predicate<string> pred = u => !string.IsNullOrEmpty(u) && Path.GetFileName(u).StartsWith(request);
				var found = unordered.FindAll(pred);
				foreach (string blackbox in found)
					yield return blackbox;
				unordered.RemoveAll(pred);
			}

			foreach (string blackbox in unordered){
				yield return blackbox;
			}
		}
 
	}
}
