/*
 * Loads export definitions stored as XML *.exp files in a directory, through a single shared
 * instance. When the directory holds export-.ini, a TranslationManager built from that directory's
 * export resources replaces {trans:key} placeholders in each file's text before parsing; otherwise
 * files load directly. Each document goes through XmlDeserializer, and a failing file is logged
 * and skipped.
 */
using com.zalrenex.binary.export;
using com.zalrenex.resource;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Xml;
using Yaowi.Common.Serialization;

namespace com.zalrenex.welrilio.view.exporter
{
    public class ExporterServices
    {
        /// <summary>
        /// Created at type initialization; getInstance always returns this one object.
        /// </summary>
        private static ExporterServices _instance = new ExporterServices();
        public static ExporterServices getInstance()
        {
            return _instance;
        }
        //---------
        public IExportDefinition[] getSavedDefinitions(string directory)
        {
            List<IExportDefinition> list = new List<IExportDefinition>();

            TranslationManager trans = null;

            // Translation is set up only when export-.ini is present.
            if (File.Exists(Path.Combine(directory, "export-.ini")))
            {
                trans = new TranslationManager();
                trans.ResourceManagers.Clear();
                SimpleResourceManager srm = SimpleResourceManager.get("export", directory, true);
                trans.AddResourceManager(srm);
            }



            var files = Directory.GetFiles(directory, "*.exp");
            for (int i = 0; i < files.Length; i++)
            {
                var file = files[i];
                try
                {
                    var desr = new XmlDeserializer();

                    XmlDocument document = new XmlDocument();
                    if (trans!=null)
                    {
                        var outtext = File.ReadAllText(file);
                        List<Triplet<int, int, string>> transon = new List<Triplet<int, int, string>>();
                        int cur = 0;
                        do
                        {
                            // Case-insensitive, so {TRANS:key} matches too. Each match records its
                            // start, the index after the closing brace and the key; in
                            // <a>{trans:Title}</a> the token spans 3 to 16 with key Title.
                            cur =outtext.IndexOf("{trans:", cur, StringComparison.InvariantCultureIgnoreCase);
                            if (cur>=0)
                            {
                                int end = outtext.IndexOf("}", cur, StringComparison.InvariantCultureIgnoreCase);
                                // A token without a closing brace ends the scan; earlier tokens
                                // are still replaced and the rest stays as written.
                                if (end < 0)
                                    cur = -1;
                                else
                                {
                                    transon.Add(new Triplet<int, int, string>(cur, end + 1, outtext.Substring(cur + 7, end - cur-7)));
                                    // The search resumes one character after the token's start.
                                    cur++;
                                }
                            }
                        } while (cur >= 0);
                        if (transon.Count > 0)
                        {
                            int cur2 = 0;
                            System.Text.StringBuilder outm = new System.Text.StringBuilder();
                            foreach(var repl in transon)
                            {
                                // Copies the text before each token, then its translation; for the
                                // example this writes <a>, the translation of Title, and after the
                                // loop the trailing </a>.
                                outm.Append(outtext, cur2, repl.Key - cur2);
                                outm.Append(trans.getTranslation(repl.Value2));
                                cur2 = repl.Value1;
                            }
                            if (cur2 < outtext.Length)
                            {
                                outm.Append(outtext, cur2, outtext.Length - cur2);
                            }
                            document.LoadXml(outm.ToString());
                        }
                        else
                        {
                            document.LoadXml(outtext);
                        }
                    }
                    else 
                        document.Load(file);


                    document.PreserveWhitespace = true;
                    // A file whose content doesn't deserialize to an IExportDefinition is skipped
                    // without a warning.
                    var p = desr.Deserialize(document) as IExportDefinition;
                    if (p != null)
                    {
                        list.Add(p);
                    }
                }
                catch (Exception er)
                {
                    // Any read, translation or XML error skips only this file; the other files
                    // still load.
                    Trace.TraceWarning("Error on reading export file " + file + " : " + er.Message + "\n" +er.StackTrace);
                }
            }

            return list.ToArray();
        }
    }
}
