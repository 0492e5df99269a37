/*
 * Entry point of the command-line tool. It logs the raw arguments and hands them to the
 * CommandLine parser, with one verb per sub-option. The chosen sub-option's Execute then runs from
 * inside the parser callback.
 */
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using CastIL;
using CastIL.Blackboxes;
using CastIL.generated;
using CastIL.Plugins;
using CommandLine;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace BlackboxEditor
{
    class BlackboxEditor
    {
		private static readonly ILog Log = LogManager.GetLogger(typeof (BlackboxEditor));

		static BlackboxEditor()
		{
			XmlConfigurator.Configure();
		}

        static void Main(string[] args)
        {
			Log.Info(MakeCommandLine(args));
			// With no arguments the parse is skipped and usage is logged. A verb whose sub-option
			// did not bind is logged as an error instead of being executed.
			if (args.Any() && Parser.Default.ParseArguments(args, new Options(), (verb, sub) => {
				if (sub != null)
					((IOption)sub).Execute();
				else
					Log.Error("Error while parsing options for verb " + verb);
			}))
				Log.Info("Success");
			else
			{
				Log.Error("Fail to process command line");
				Log.Info(Options.Usage);
			}
        }
		
		private static string MakeCommandLine(string[] args)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("Running: BlackboxEditor.exe ");
			foreach (string s in args)
				builder.AppendFormat("{0} ", s);
			return builder.ToString();
		}
    }
}
