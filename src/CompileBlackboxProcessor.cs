/*
 * Compiles a blackbox file into documents: plugin assemblies are added to a fake application, a
 * translator loads the blackbox read from the input path, and each document it holds is written to
 * the output folder.
 */
namespace BlackboxEditor
{
    using CastIL;
    using CastIL.Blackboxes;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class CompileBlackboxProcessor
    {
        public static void Process(CompileBlackboxSubOption options)
        {
            // Created before the try so the finally block always has a list to walk.
            var documents = new List<Document>();

            try
            {
                using (var translator = new BlackboxTranslator { Application = CastIL.Application.FakeApplication() })
                {
                    documents = new CastIL.Plugins.Castlib().MakeAssemblies().ToList();

                    translator.Application.AddDocuments(documents);

                    using (var file = File.OpenRead(options.Input))
                    {
                        var blackbox = BlackBoxHelper.Load(file);

                        translator.LoadBlackbox(blackbox);

                        foreach (var d in translator.Documents)
                        {
                            d.WriteToFileInFolder(options.OutputFolder);
                        }
                    }
                }
            }
            finally 
            {
                // Only the plugin assembly documents are disposed here; the using block disposes
                // the translator.
                foreach (var d in documents)
                {
                    d.Dispose();
                }
            }
        }
    }
}
