/*
 * Declares the command-line surface: three verbs, patch, rule and compile, each bound to a
 * sub-option class whose properties receive the parsed flags. Each sub-option implements IOption,
 * and its Execute hands the populated object to the matching processor. The usage text shown on
 * failure is built from each sub-option's own Usage string.
 */
using System;
using System.ComponentModel;
using CommandLine;
using CommandLine.Text;

namespace BlackboxEditor
{
	public class Options
	{
		[VerbOption("patch", HelpText = "Patch blackbox")]
		public PatchBlackboxSubOption PatchBlackbox { get; set; }
		
		[VerbOption("rule", HelpText = "Apply rules on blackbox")]
		public ApplyRuleBlackboxSubOption ApplyRuleBlackbox { get; set; }

		[VerbOption("compile", HelpText = "Compile Blackbox into castil")]
		public CompileBlackboxSubOption CompileBlackbox { get; set; }

		/// <summary>
		/// Inserts the three sub-option usage strings in verb order, so changing a flag means
		/// updating that class's Usage as well.
		/// </summary>
		public static string Usage{ get {
			return String.Format(@"
Usage:
      BlackboxEditor.exe patch {0}
  Or
      BlackboxEditor.exe rule {1}
  Or
      BlackboxEditor.exe compile {2}
", PatchBlackboxSubOption.Usage, ApplyRuleBlackboxSubOption.Usage, CompileBlackboxSubOption.Usage);
		} }
	}

	public class PatchBlackboxSubOption : IOption
	{
		[Option('i', "inputFile", Required = true, HelpText = "input blackbox file")]
		public string Original { get; set; }

		[Option('p',"patchFile", Required = true, HelpText = "patch blackbox file")]
		public string Patch { get; set; }

		[Option('o', "outputFile", Required = true, HelpText = "output blackbox file")]
		public string Output { get; set; }

		public static string Usage
		{
			get { return "-i <input blackbox file> -p <patch blackbox file> -o <output blackbox file>"; }
		}

		public void Execute()
		{
			PatchBlackboxProcessor.Process(this);
		}
	}

	public class ApplyRuleBlackboxSubOption : IOption
	{
		/// <summary>
		/// Long names of the rule verb's options, matching the names given in the attributes below.
		/// </summary>
		public const string OptBlackboxes = "blackboxes";
		public const string OptRules = "rules";
		public const string OptLogFile = "log";
		public const string OptCastil = "castil";
		public const string OptOutputFolder = "output";
		public const string OptPrint = "print";

		[Option('d', "log", HelpText = "Set the log for Blackbox Editor")]
		public string LogFile { get; set; }

		[OptionArray('b', "blackboxes", Required = true, HelpText = "Blackboxes to edit")]
		public string[] Blackboxes { get; set; }

		[Option('r', "rules", Required = true, HelpText = "File of rules for parametrization")]
		public string Rules { get; set; }

		/// <summary>
		/// When set, results are loaded into a CastIL application and written as castil documents
		/// plus an extra unsafe blackbox, instead of one XML file per input blackbox.
		/// </summary>
		[Option('c', "castil", HelpText = "Output to castil files instead blackbox ones")]
		public bool Castil { get; set; }

		/// <summary>
		/// Chooses how Processor aggregates the logged method list. Left unset it is Methods, the
		/// enum's first value, which logs the methods one per line unchanged.
		/// </summary>
		[Option('p', "print", HelpText = "Which information print on output")]
		public Tag Print { get; set; }

		[Option('o', "output", Required = true, HelpText = "Output folder")]
		public string OutputFolder { get; set; }
		
		public static string Usage
		{
			get { return	"-b {input blackbox files} -r <rule file> -o <output blackbox folder>" +
							"  [-c] -p[Methods|Class|Packages] [-d logFile]"; }
		}

		public enum Tag
		{
			Methods, Class, Packages
		}

		/// <summary>
		/// Runs the whole rule application; the Processor constructor also sets up file logging
		/// when LogFile is given.
		/// </summary>
		public void Execute()
		{
			Processor processor = new Processor(this);
			processor.Process();
		}
	}

	public class CompileBlackboxSubOption : IOption
	{
		[Option('i', "inputFile", Required = true, HelpText = "input blackbox file")]
		public string Input { get; set; }

		[Option('o', "outputFolder", Required = true, HelpText = "output castil folder")]
		public string OutputFolder { get; set; }

		public static string Usage
		{
			get { return "-i <input file> -o <output castil folder>"; }
		}

		public void Execute()
		{
			CompileBlackboxProcessor.Process(this);
		}
	}
}
