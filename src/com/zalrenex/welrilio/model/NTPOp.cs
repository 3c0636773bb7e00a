/*
 * Supplies the named context operators that a MathParser expression can call while model
 * parameters are computed, and answers value requests for special parameter names. Each public
 * nested subclass of NTOperator is found by reflection in the static constructor and stored in
 * _ntops under its name(). declareContextOperators adds those operators and a fixed list of
 * further names to the parser, and records the nested ones in the shared static localOps.
 * DoContextOperation then dispatches a call: it tries localOps first and otherwise falls through a
 * chain of name tests that read the params holder, its data ids and the device state, so
 * declareContextOperators must have run before the nested operators can be reached. ValueRequested
 * follows the same pattern for parameter-name requests, matching prefixes and suffixes in a fixed
 * order and writing the result into the event.
 */
using com.zalrenex.wijilib;
using com.zalrenex.parser;
using com.zalrenex.units;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder;
using BlockInfo = com.zalrenex.parser.BlockInfo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Diagnostics;

namespace com.zalrenex.welrilio.model
{
    /// <summary>
    /// Operateurs modifiables sur Templated parameters contenant les calculs qui servent à intialiser
    /// les objets du modèle.
    /// </summary>
    public class NTPOp
    {
        /// <summary>
        /// Filled only by the static constructor, with one instance per nested operator type keyed
        /// by its name(). getOp and declareContextOperators read it.
        /// </summary>
        private static Dictionary<string, NTOperator> _ntops = new Dictionary<string, NTOperator>();

        /// <summary>
        /// Prefix lists passed to withRecalcInfos when an operator is declared. Each variant keeps
        /// the block and inout prefixes and adds "//dtid/", or "//dtid/" plus one named entry.
        /// </summary>
        public static readonly string[] eventBIO = new string[] { "//blocks/", "//inouts/" };
        public static readonly string[] eventBIODT = new string[] { "//blocks/", "//inouts/", "//dtid/" };
        public static readonly string[] eventBIODT_TTL = new string[] { "//blocks/", "//inouts/", "//dtid/", "%dataIdTTL" };
        public static readonly string[] eventBIODT_DTWAIT = new string[] { "//blocks/", "//inouts/", "//dtid/", "%tags.dataIdWait" };
        public static readonly string[] eventBIODT_CRON = new string[] { "//blocks/", "//inouts/", "//dtid/", "%cron._min" };
        public static readonly string[] eventBIODT_Timing = new string[] { "//blocks/", "//inouts/", "//dtid/", "%dataIdTiming" };


        /// <summary>
        /// Base for the reflected operators. name() is the lookup key in both dictionaries, declare
        /// adds the parser-side description, and execute computes the value from the evaluated
        /// operands, the calling context and an optional template.
        /// </summary>
        public abstract class NTOperator
        {
            public abstract String name();
            public abstract void declare(List<MathInfo> operators, BlockInfo po);
            public abstract ValueElement execute(NTPOp ntop, IContext c, MathElement[] op, IBlockInfo template);
            /// <summary>
            /// Adds the parser description and then indexes this instance by name(); a second
            /// operator with the same name replaces the first in the dictionary.
            /// </summary>
            public void declare(Dictionary<string, NTOperator> dic, List<MathInfo> operators, BlockInfo po)
            {
                declare(operators, po);
                dic[name()] = this;
            }
            /// <summary>
            /// Récupère le contexte de pb
            /// </summary>
            public BlockMathContext blockContext(IContext c) {
                // Uses the context itself when it is a block context, otherwise its base context
                // when it offers one, and returns null when neither is a BlockMathContext.
                BlockMathContext bmc = c as BlockMathContext;
                if (bmc == null && c is IWithBaseContext) bmc = (c as IWithBaseContext).getBaseContext() as BlockMathContext;
                return bmc;
            }
            /// <summary>
            /// Resolves a field name to a node of the params holder. Null or empty gives null, and
            /// a bare name is qualified with the current block.
            /// </summary>
            public IFieldNode getField(NTPOp ntop,string fieldName, IContext c)
            {
                if (fieldName != null && fieldName.Contains("|")) Console.WriteLine();
                if (String.IsNullOrEmpty(fieldName)) return null;
                // For example, "temp" evaluated inside block "B1" becomes "B1.temp"; a name that
                // already has a dot is used unchanged, and so is any name when no block context is
                // available.
                if (blockContext(c) != null && fieldName.IndexOf('.') < 0)
                    fieldName = blockContext(c).getBlock().blockName() + "." + fieldName;
                return ntop._paramsHolder.getOptionNode(fieldName);
            }
        }
        /// <summary>
        /// Filled by declareContextOperators through NTOperator.declare. DoContextOperation looks
        /// here before its chain of built-in names, so it stays empty until declaration has
        /// happened.
        /// </summary>
        public static Dictionary<string, NTOperator> localOps = new Dictionary<string, NTOperator>();
        /// <summary>
        /// GetNestedTypes returns the public nested types, so each public subclass of NTOperator,
        /// direct or indirect, is instantiated through its public parameterless constructor. Two
        /// types returning the same name() would make Dictionary.Add throw during type
        /// initialization.
        /// </summary>
        static NTPOp()
        {
            foreach (Type t in typeof(NTPOp).GetNestedTypes())
            {
                if (t != typeof(NTOperator) && typeof(NTOperator).IsAssignableFrom(t))
                {
                    NTOperator op = (NTOperator)t.GetConstructor(new Type[0]).Invoke(new object[0]);
                    if (op != null) _ntops.Add(op.name(), op);
                }
            }
        }
        /// <summary>
        /// Retourne l'opérateur enregistré sous ce nom
        /// </summary>
        public static NTOperator getOp(String name)
        {
            // An unknown name leaves op at null, so callers receive null rather than an exception.
            NTOperator op;
            _ntops.TryGetValue(name, out op);
            return op;
        }

        public static FindParents opFindParents = ((FindParents)NTPOp.getOp("findParents"));
        public static Timing opTiming = (Timing)getOp("timing");
        public static Translate translate;

        /// <summary>
        /// Operateur calculant les 'parents' c'est à dire les blocs qui envoie
        /// des données à un champ en totalité ou en partie
        /// </summary>
        public class FindParents : NTOperator
        {
            public override string name()
            {
                return "findParents";
            }
            public override void declare(List<MathInfo> operators, BlockInfo po)
            {
                // Declared as recomputed on block and inout events, through eventBIO.
                operators.Add(new ContextOperatorInfo(name(), 0, 2, 20, po).withRecalcInfos(eventBIO));
            }
            public override ValueElement execute(NTPOp _ntop,IContext c, MathElement[] op, IBlockInfo template)
            {
                // Paramètres optionnels de la fonction
                string return_type = null;  // Type de retour attendu
                // The first operand is split on commas. When the call takes the default path
                // below, these pieces are the option list and not block names.
                string target_block = op[0].getStringValue(c);  // Bloc source
                string[] target_blocs = target_block == null ? new string[0] : target_block.Split(new char[] { ',' });
                if (op.Length > 1) return_type = op[1].getStringValue(c);  // Type de retour optionnel

                if (return_type != null)
                {
                    // A second operand holding a '*' or a comma past its first character is split
                    // on commas and spaces into a list of block specifications. Note that the
                    // argument order then swaps: those pieces become the blocks, and the first
                    // operand's pieces become the options.
                    if (return_type.IndexOf('*') >= 0 || return_type.IndexOf(',') > 0) // Plusieurs options séparées par des virgules
                        return new ValueElement(execute(_ntop,return_type.Split(new char[] { ',', ' ' }), target_blocs, c));
                }
                // Default path: the second operand (which may be null) is the single block
                // specification and the first operand's pieces are the options. The null separator
                // makes the single-block overload join with newlines.
                return new ValueElement(execute(_ntop, return_type, target_blocs, null, c));  // Cas par défaut
            }
            /// <summary>
            /// Expands every specification into concrete "block" or "block.field" entries, asks the
            /// single-block overload for each entry's parents, and emits one tab-separated line per
            /// entry that has a non-empty result. Recognized options are "num" (block number
            /// instead of name), "noin" (omit the field column) and "noblock" (omit the block
            /// column).
            /// </summary>
            public String execute(NTPOp _ntop, String[] blocs, String[] options, IContext c)
            {
                /* Evalue les blocs trouvés, renvoie une chaîne de caractère indiquant leur position par rapport aux options */
                bool num = Array.IndexOf(options, "num") >= 0;
                bool noin = Array.IndexOf(options, "noin") >= 0;
                bool noblock = Array.IndexOf(options, "noblock") >= 0;
                StringBuilder ret = new StringBuilder();
                foreach (String blo in blocs)
                {
                    String b = blo.Trim();
                    BlockNode bloc;
                    // The split stops at the first dot, so "B1.in1" gives ["B1","in1"] and "*.*+"
                    // gives ["*","*+"].
                    String[] parts = b.Split(new char[] { '.' }, 2);
                    List<string> finalList = new List<string>();
                    // "*" stands for every block and "*+" for blocks that getUsedInputs counts at
                    // 2 or more. A field part of "*" takes every input, and "*+" takes only inputs
                    // whose active parameter is true.
                    if (parts[0] == "*" || parts[0] == "*+")  // Meta-block de tous les blocs
                    {
                        // On va chercher tous les blocs et tous les champs des blocs
                        if (parts.Length > 1 || parts[0] == "*+")
                        {
                            foreach (KeyValuePair<string, BlockNode> kvp in _ntop._paramsHolder.getBlocks())
                            {
                                // With "*+", blocks whose used-input count is below 2 are dropped
                                // before any of their fields are listed.
                                if (parts[0] == "*+" && _ntop._paramsHolder.getInOuts().getUsedInputs(kvp.Value, false) < 2) continue;
                                if (parts.Length > 1)
                                {
                                    if (parts[1] == "*" || parts[1] == "*+") // On lance avec tous les champs
                                    {
                                        foreach (InputNode inp in kvp.Value.getInputs())
                                        {
                                            // Inputs without an active value count as inactive,
                                            // because false is the default passed to
                                            // getParamValueBool.
                                            if (parts[1] == "*+" && !inp.getParamValueBool(FViewExt.active, false)) continue;
                                            finalList.Add(kvp.Key + "." + inp.name());
                                        }
                                    }
                                    else
                                        finalList.Add(kvp.Key + "." + parts[1]); // On lance avec un seul champ
                                }
                                else finalList.Add(kvp.Key); // On lance avec un seul bloc
                            }
                        }
                        else  // On lance avec tous les blocs
                            finalList.AddRange(_ntop._paramsHolder.getBlocks().Keys);
                    }
                    else
                    {
                        // On va chercher un bloc spécifique
                        if (parts[0].Length == 0) parts[0] = blockContext(c).getBlock().name();
                        // Naming a single field keeps it with its block, so the field after the
                        // dot reaches the evaluation.
                        if (parts.Length > 1)
                        {
                            if (parts[1] == "*" || parts[1] == "*+")
                            {
                                // An unknown block yields nothing for this specification, and the
                                // loop moves on to the next one.
                                if (!_ntop._paramsHolder.getBlocks().TryGetValue(parts[0], out bloc)) continue;
                                foreach (InputNode inp in bloc.getInputs())
                                {
                                    if (parts[1] == "*+" && !inp.getParamValueBool(FViewExt.active, false)) continue;
                                    finalList.Add(parts[0] + "." + inp.name());
                                }
                            }
                            else
                                finalList.Add(parts[0] + "." + parts[1]);
                        }
                        else finalList.Add(parts[0]);  // Pas de champ, on prend le bloc
                    }
                    // On traite chaque élément de finalList
                    foreach (String finalDef in finalList)
                    {
                        b = finalDef;
                        // The same options array is handed down, so "num", "out", "sep=" and the
                        // other single-block options also shape the text of each result.
                        String tmp = execute(_ntop,finalDef, options, "\t", c);
                        if (!String.IsNullOrEmpty(tmp))
                        {
                            String fname = null;
                            // The entry is split back into a block column and a field column. For
                            // example, "B1.in1" with result "B7" produces the line "B1\tin1\tB7".
                            if (b.IndexOf('.') > 0)
                            {
                                fname = b.Substring(b.IndexOf('.') + 1);
                                b = b.Substring(0, b.IndexOf('.'));
                            }
                            // With "num", a block name found in the holder is replaced by its
                            // block number; a name that is not found keeps its text.
                            if (num && _ntop._paramsHolder.getBlocks().TryGetValue(b, out bloc))
                                b = bloc.getBlockNumber().ToString();
                            if (!noblock) ret.Append(b).Append("\t");
                            if (fname != null && !noin) ret.Append(fname).Append("\t");
                            ret.AppendLine(tmp);
                        }
                    }
                }
                return ret.ToString();

            }
            /// <summary>
            /// Lists the blocks or outputs upstream of one block, or of chosen input fields of it,
            /// through getOutputsHierarchy, and formats them according to the option strings.
            /// Returns an empty string when no block resolves or nothing is found.
            /// </summary>
            public String execute(NTPOp _ntop, String bloc, String[] opts, String sep, IContext c)
            {
                String sep2 = "\n";
                if (sep != null)
                    sep2 = sep;
                String[] seps = null;
                int sep_num = 0;
                /* Evalue les parents d'un bloc, renvoie une référence aux champs */
                BlockNode currentbloc = blockContext(c).getBlock();
                // Stays null when no field list is given, so the hierarchy covers the whole block;
                // otherwise it holds only the names that resolve to InputNode.
                List<InputNode> fieldNodes = null;
                bool num = Array.IndexOf(opts, "num") >= 0;

                // Default search depth. "depth=N" replaces it, and "origin" sets -10000; whichever
                // option comes last wins.
                int depth = 1000;
                bool timing = Array.IndexOf(opts, "timing") >= 0;

                if (bloc != null && bloc.Length > 0)  // Check t-il un bloc cible
                {
                    string[] finputs = null;
                    // Everything after the first dot is a further dot-separated list of fields.
                    // For example, "B1.a.b" targets inputs a and b of B1, and ".a" targets input a
                    // of the current block.
                    if (bloc.IndexOf('.') >= 0)   // Remplace la liste des champs à prendre en compte
                    {
                        finputs = bloc.Substring(bloc.IndexOf('.') + 1).Split(new char[] { '.' });
                        bloc = bloc.Substring(0, bloc.IndexOf('.'));
                        if (string.IsNullOrEmpty(bloc) && currentbloc != null) bloc = currentbloc.name();
                    }

					// The lookup replaces the context block. An unknown name leaves currentbloc
					// null, and the method then returns an empty string.
					_ntop._paramsHolder.getBlocks().TryGetValue(bloc, out currentbloc);
                    if (finputs != null && currentbloc != null)
                    {
                        // Named fields that are missing, or that are not inputs, are silently
                        // skipped. The list can therefore end up empty while still being non-null.
                        fieldNodes = new List<InputNode>();
                        foreach (string fin in finputs)
                        {
                            IFieldNode fn;
                            if (currentbloc.getNodes().TryGetValue(fin, out fn) && fn is InputNode)
                                fieldNodes.Add((InputNode)fn);
                        }
                    }
                }
                // Nothing to search from, so the caller gets an empty string, which FindParents
                // treats as "no line".
                if (currentbloc == null) return String.Empty; // Pas de blocs par défaut

                // pre/post wrap each item, pre0/post0 wrap the whole result, and preM/postM are
                // added only when there is more than one item or the '\f' separator path is taken.
                string pre = "", post = "", pre0 = "", post0 = "", postM = "", preM = "";
                List<String> res = new List<String>();
                // Without the "out" option only block names are listed and "v=" lookups are
                // allowed; with "out" each output's full field name is listed instead.
                bool all_outs = Array.IndexOf(opts, "out") < 0;
                string type = null;

                List<string> valueData = null;
                List<string> hasData = null;
                // "sync" clears this flag so that outputs tagged outputasync are skipped; "async"
                // keeps only those outputs. Giving both leaves nothing.
                bool sync = true;
                bool async = false;
                // Options are read in order with no early exit, so a later "sep=", "sepNL" or
                // "sepTab" overrides an earlier one.
                foreach (String opt in opts)
                {
                    if (opt.Equals("async"))
                        async = true;
                    if (opt.Equals("sync"))
                        sync = false;
                    // A value that cannot be parsed falls back to 1000, the argument passed to
                    // parseInt.
                    if (opt.StartsWith("depth="))
                        depth = StringUtilities.parseInt(opt.Substring(6), 1000);
                    if (opt.Equals("origin"))
                        depth = -10000;
                    if (opt.StartsWith("type="))
                        type = opt.Substring(5);
                    if (opt.StartsWith("sep="))
                        sep2 = opt.Substring(4);
                    if (opt.Equals("sepNL"))
                        sep2 = "\n";
                    if (opt.Equals("sepTab"))
                        sep2 = "\t";
                    if (opt.StartsWith("pre="))
                        pre = opt.Substring(4);
                    if (opt.StartsWith("post="))
                        post = opt.Substring(5);
                    if (opt.StartsWith("pre0="))
                        pre0 = opt.Substring(5);
                    if (opt.StartsWith("post0="))
                        post0 = opt.Substring(6);
                    if (opt.StartsWith("postM="))
                        postM = opt.Substring(6);
                    if (opt.StartsWith("preM="))
                        preM = opt.Substring(5);
                    // Each "v=" names a field to read from the found block in place of its name.
                    // The names are tried in order and the first one that is present supplies the
                    // item.
                    if (opt.StartsWith("v=") && all_outs)
                    {
                        if (valueData == null) valueData = new List<string>();
                        valueData.Add(opt.Substring(2));
                    }
                    if (opt.StartsWith("has="))
                    {
                        if (hasData == null) hasData = new List<string>();
                        hasData.Add(opt.Substring(4));
                    }
                }

                // A separator containing form feeds gives one separator per gap. For example,
                // "sep=, \f and " with items x, y, z yields "x, y and z".
                if (sep2.IndexOf('\f') >= 0)  // declaration de separateurs differents..
                    seps = sep2.Split(new char[] { '\f' });

                // The "active" option is passed on as the hierarchy's filter flag. fieldNodes
                // restricts the walk to the chosen inputs, and depth bounds it.
                foreach (IFieldNode o in _ntop._paramsHolder.getInOuts().getOutputsHierarchy(currentbloc, fieldNodes, Array.IndexOf(opts, "active") >= 0, null, depth))
                {
                    if (type == null || o.getBlock().getTemplate().getBlockFamily() == type) // seulement la famille de bloc demandée
                    {
                        // A missing outputasync tag counts as false, so untagged outputs are
                        // always treated as synchronous.
                        if (!sync && PHU.asBool(o.getTagValue("outputasync"), false)) continue;
                        if (async && !PHU.asBool(o.getTagValue("outputasync"), false)) continue;

                        // Later settings override earlier ones: block name, then full name with
                        // "out", then block number with "num", then timing text with "timing".
                        String v = o.getBlock().name();
                        if (!all_outs) v = o.fullName();
                        if (num) v = o.getBlock().getBlockNumber() + "";
                        // The timing operator is fetched again from the static table and applied
                        // to each found output.
                        if (timing)
                            v = ((Timing)getOp("timing")).execute(_ntop,o, c);
                        // Every "has=" field must be found in the output's block; if one is
                        // missing, the block is dropped.
                        if (hasData != null)
                        {
                            bool all = true;
                            for (int i = 0; i < hasData.Count && all; i++)
                                if (o.getBlock().findNode(hasData[i], null) == null) all = false;
                            if (!all) continue;
                        }
                        // Values read through "v=" are not de-duplicated, unlike names. ##FILE_n##
                        // placeholders are replaced by the block's renumbered files.
                        if (valueData != null)
                        {
                            for (int i = 0; i < valueData.Count; i++)
                            {
                                Object data = o.getBlock().getParent().getValue(o.getBlock().name() + "." + valueData[i], ParamReturnType.ALL);
                                if (data != null)
                                {
                                    String vStr = PHU.asString(data);
                                    // The first present value ends the search even when it is
                                    // empty, in which case no item is added for that output.
                                    if (String.IsNullOrEmpty(vStr)) break;
                                    res.Add(pre + StringUtilities.replaceInString(vStr,o.getBlock().getFilesRenumbered()) + post);
                                    break;
                                }
                            }
                        }
                        else
                            if (!res.Contains(pre + v + post))
                                res.Add(pre + v + post);  // Evite les doublons
                    }
                }
                // With several separators, seps[0] also becomes the plain separator for the
                // ordinary join below.
                if (seps != null)
                {
                    sep2 = seps[0];
                    // The alternating separators apply only from three items up. Once seps runs
                    // out, its last entry repeats: with seps [",", ";"] and items a, b, c, d the
                    // result is "a,b;c;d".
                    if (res.Count > 2)
                    {
                        StringBuilder ret2 = new StringBuilder();
                        ret2.Append(preM).Append(pre0);
                        for (int n = 0; n < res.Count; n++)
                        {
                            if (n > 0)
                            {
                                ret2.Append(seps[sep_num]);
                                if (sep_num + 1 < seps.Length) sep_num++;
                            }
                            ret2.Append(res[n]);
                        }
                        ret2.Append(post0).Append(postM);
                        return ret2.ToString();
                    }
                }
                // Composite results get preM/postM around pre0/post0, while a single item gets
                // only pre0/post0. For example, pre0="(" with item B2 gives "(B2)".
                if (res.Count == 0) return String.Empty;
                if (res.Count > 1)
                    return preM + pre0 + String.Join(sep2, res.ToArray()) + post0 + postM;  // Cas d'un résultat composite
                else
                    return pre0 + res[0] + post0;
            }
        }

        /// <summary>
        /// Traduit une chaîne
        /// </summary>
         public class Translate : NTOperator
        {
            /// <summary>
            /// A single operand is expected, and it is the text to translate.
            /// </summary>
            public override void declare(List<MathInfo> operators, BlockInfo po)
            {
                operators.Add(new ContextOperatorInfo(name(), 1, 1, 20, po));
            }
            public override ValueElement execute(NTPOp ntop, IContext c, MathElement[] op, IBlockInfo template)
            {
                return new ValueElement(execute(ntop,c, op[0].getStringValue(c), template));
            }
            public string execute(NTPOp ntop, IContext c, String toTranslate, IBlockInfo template)
            {
                // Without a calling template, the translation comes from the params holder's base
                // template.
                if (template == null) template = ntop._paramsHolder.getBaseTemplate(); // Insiste sur le template de base
                string to = toTranslate;
                // The same string is passed as both the first and the second argument of
                // getTranslation.
                string ret = template.getTranslation(to, to, null);
                return ret;
            }

            public override string name()
            {
                return "~";
            }
        }

        /// <summary>
        /// Opérateur calculant une table des enregistrements actifs
        /// </summary>
        public class RecTable : NTOperator
        {
            /// <summary>
            /// No operands are expected. It is recomputed on block, inout, dtid and dataIdTiming
            /// events, which the subclasses inherit because they do not override declare.
            /// </summary>
            public override void declare(List<MathInfo> operators, BlockInfo po)
            {
                operators.Add(new ContextOperatorInfo(name(), 0, 0, 20, po).withRecalcInfos(eventBIODT_Timing));
            }
            public override ValueElement execute(NTPOp ntop, IContext c, MathElement[] op, IBlockInfo template)
            {
                return new ValueElement(execute(ntop, c));
            }
            /// <summary>
            /// The subclasses override this overload. The base execute above calls it, so the
            /// matching data-id report is produced without redeclaring the operator.
            /// </summary>
            public virtual string execute(NTPOp ntop, IContext c)
            {
                return ntop._paramsHolder.getDataIds().getRecAll(false);
            }

            public override string name()
            {
                return "recTable";
            }
        }
        /// <summary>
        /// Opérateur calculant une table des enregistrements actifs
        /// </summary>
        public class RecTableOrigin : RecTable
        {
            public override string name()
            {
                return "recTableOrigin";
            }
            /// <summary>
            /// Reports the data-id controller's record counts by origin in place of the full record
            /// table.
            /// </summary>
            public override string execute(NTPOp ntop, IContext c)
            {
                return ntop._paramsHolder.getDataIds().getRecCountByOrigin();
            }
        }
        /// <summary>
        /// Opérateur calculant une table des enregistrements actifs
        /// </summary>
        public class RecTableTiming : RecTable
        {
            public override string name()
            {
                return "recTableTiming";
            }
            /// <summary>
            /// Same table as recTable, but getRecAll is called with true.
            /// </summary>
            public override string execute(NTPOp ntop, IContext c)
            {
                return ntop._paramsHolder.getDataIds().getRecAll(true);
            }
        }

        /// <summary>
        /// Opérateur calculant une table des enregistrements actifs
        /// </summary>
        public class TimingOrigins : RecTable
        {
            public override string name()
            {
                return "timingOrigins";
            }
            public override string execute(NTPOp ntop, IContext c)
            {
                // Rows come out in the sorted key order of the dictionary, one "key\tvalue" line
                // each, each ending in a newline.
                System.Collections.Generic.SortedDictionary<string, string> res = ntop._paramsHolder.getDataIds().timingOrigins(false);
                string s = "";
                foreach (System.Collections.Generic.KeyValuePair<string, string> kvp in res)
                    s += kvp.Key + "\t" + kvp.Value + "\n";
                return s;
            }
        }

        /// <summary>
        /// Opérateur calculant une table des blocs sources d'enregistrements
        /// </summary>
        public class OriginBlocks : RecTable
        {
            public override string name()
            {
                return "originBlocks";
            }
            public override string execute(NTPOp ntop, IContext c)
            {
                // Each origin block name is followed by a newline, so a non-empty result always
                // ends with "\n".
                List<string> res = ntop._paramsHolder.getDataIds().originBlocks(false);
                string s = "";
                foreach (string b in res)
                    s += b + "\n";
                return s;
            }
        }

        /// <summary>
        /// Opérator renvoyant le nom d'un bloc à partir de son numéro
        /// </summary>
        public class BlockName : NTOperator
        {
            public override void declare(List<MathInfo> operators, BlockInfo po)
            {
                // Declared with an empty recalc list, unlike the other operators in this file.
                operators.Add(new ContextOperatorInfo(name(), 0, 1, 20, po).withRecalcInfos());  // recalculé à chaque modif
            }
            public override ValueElement execute(NTPOp ntop, IContext c, MathElement[] op, IBlockInfo template)
            {
                string n = "";
                // With no operand the name is empty and the current context block is used.
                string bNames = op.Length > 0 ? op[0].getStringValue(c) : "";
                if (op.Length > 0 && bNames.Contains("*"))
                {
                    // Text before a ':' is a block-family prefix. For example, "in:*" lists blocks
                    // of family "in", ":*" lists blocks whose family equals their template name,
                    // and "*" lists every block.
                    int posAst = bNames.IndexOf(':');
                    string prefix = null;
                    if (posAst >= 0)
                        prefix = bNames.Substring(0, posAst);
                    foreach (BlockNode bn in ntop._paramsHolder.getBlocks().Values)
                    {
                        // && binds tighter than ||, so a null prefix accepts every block;
                        // otherwise both bracketed tests must hold. Blocks without a template
                        // always pass.
                        if (prefix == null  // tous
                            || (prefix.Length > 0 || bn.getTemplate() == null || bn.getTemplate().getBlockFamily() == bn.getTemplate().name()) // que les blocs sans famille
                            && (prefix.Length == 0 || bn.getTemplate() == null || bn.getTemplate().getBlockFamily() == prefix)) // pour la famille demandée 
                            n = appendBlock(bn, n);
                    }
                }
                else
                {
                    // Only the block part before the first dot is kept, so "B1.temp" resolves
                    // block B1.
                    if (bNames.IndexOf('.') > 0) bNames = bNames.Substring(0, bNames.IndexOf('.'));
                    BlockNode bn = findNode(ntop,(op.Length > 0)?bNames:null,c);
                    n = appendBlock(bn, n);
                }
                return new ValueElement(n);
            }
            /// <summary>
            /// Blocks are joined with "\n" and a null block is skipped. Subclasses change the text
            /// through toAppend or override the method to list fields.
            /// </summary>
            public virtual string appendBlock(BlockNode bn, string toAppen)
            {
                if (bn == null) return toAppen;
                if (toAppen.Length > 0) toAppen += "\n";
                toAppen += toAppend(bn);
                return toAppen;
            }
            protected virtual String toAppend(BlockNode bn)
            {
                return bn.name();
            }
            public BlockNode findNode(NTPOp ntop, string name, IContext c)
            {
                // An empty name means the current context block, and null when there is no block
                // context.
                if (String.IsNullOrEmpty(name))
                {
                    if (blockContext(c)!= null)
                    {
                        return blockContext(c).getBlock();
                    }
                    return null;
                }
                // After getDefinitionNameOnly, a leading number up to the first '.' or '|' is
                // looked up as a block number. For example, "12" or "12.x" finds block number 12.
                name = NewParamsHolder.getDefinitionNameOnly(name);
                BlockNode ret;
                int p = name != null ? name.IndexOf('.') : -1;
                if (p < 0) p = name != null ? name.IndexOf('|') : -1;
                // Text that is not a number gives -1, and so do 0 and negatives; all of these skip
                // the number search and use a lookup by name.
                p = PHU.asInt(p < 0 ? name : name.Substring(0, p),-1);
                if (p > 0)
                {
                    // on recherche un numéro de bloc
                    foreach (BlockNode bn in ntop._paramsHolder.getBlocks().Values)
                    {
                        if (bn.getBlockNumber() == p) return bn;
                    }
                }
                // The name lookup uses the whole normalized name, so a string with a field part
                // only matches a block key written the same way.
                ntop._paramsHolder.getBlocks().TryGetValue(name, out ret);
                return ret;
            }
            public override string name()
            {
                return "blockName";
            }
        }
        /// <summary>
        /// Opérator renvoyant le numéro d'un bloc à partir de son nom
        /// </summary>
        public class BlockNum : BlockName
        {
            public override string name()
            {
                return "blockNum";
            }
            /// <summary>
            /// Same selection rules as blockName, but it emits block numbers, one per line.
            /// </summary>
            protected override String toAppend(BlockNode bn)
            {
                return "" + bn.getBlockNumber();
            }
        }
        /// <summary>
        /// Opérateur affichant les entrées d'un bloc
        /// </summary>
        public class BlockInputs : BlockName
        {
            public override string name()
            {
                return "blockInputs";
            }
            /// <summary>
            /// Replaces the per-block text with one full input name per line; entries from several
            /// blocks continue the same newline-separated list.
            /// </summary>
            public override string appendBlock(BlockNode bn, string toAppend)
            {
                if (bn == null) return toAppend;
                foreach (FieldNode inp in bn.getInputs())
                {
                    if (toAppend.Length > 0) toAppend += "\n";
                    toAppend += toAppendField(inp);
                }
                return toAppend;
            }
            public virtual string toAppendField(FieldNode f)
            {
                return f.fullName();
            }
        }
        /// <summary>
        /// Opérateur affichant les sorties d'un bloc
        /// </summary>
        public class BlockOutputs : BlockInputs
        {
            public override string name()
            {
                return "blockOutputs";
            }
            /// <summary>
            /// Same as blockInputs but iterates the block's outputs. It inherits toAppendField, so
            /// full names are emitted.
            /// </summary>
            public override string appendBlock(BlockNode bn, string toAppend)
            {
                if (bn == null) return toAppend;
                foreach (FieldNode outp in bn.getOutputs())
                {
                    if (toAppend.Length > 0) toAppend += "\n";
                    toAppend += toAppendField(outp);
                }
                return toAppend;
            }
        }

        /// <summary>
        /// This operator computes the timing from an 'inputsource' parameter
        /// </summary>
        public class Timing : NTOperator
        {
            public override void declare(List<MathInfo> operators, BlockInfo po)
            {
                // One operand is expected: the field whose timing is wanted.
                operators.Add(new ContextOperatorInfo(name(), 1, 1, 20, po).withRecalcInfos(eventBIODT_Timing));
            }
            public override ValueElement execute(NTPOp ntop, IContext c, MathElement[] op, IBlockInfo template)
            {
                // A null timing becomes NullElement rather than an empty string.
                string v = execute(ntop, op[0].getStringValue(c), c);
                if (v != null) return new ValueElement(v);
                return ValueElement.NullElement;
            }
            public string execute(NTPOp ntop, string fieldName, IContext c)
            {
                // The name is qualified with the current block by getField; for example "in1" in
                // block B1 becomes "B1.in1".
                return execute(ntop, getField(ntop, fieldName, c), c);
            }
            public virtual string execute(NTPOp ntop, IFieldNode n, IContext c)
            {
                // An input is replaced by the output feeding it, so an input and its source give
                // the same answer.
                if (n is InputNode) n = ((InputNode)n).getSource();
                if (n is OutputNode)
                {
                    OutputNode o = (OutputNode)n;
                    // Only outputs that have an entry in the data-id controller have a timing;
                    // otherwise null is returned.
                    DataIdController.DataIdInfos di = o.getBlock().getParent().getDataIds().find(o);
                    if (di == null) return null;
                    return di.getTiming();
                }
                return null;
            }
            public override string name()
            {
                return "timing";
            }
        }
        /// <summary>
        /// This operator computes the timing from a precise output
        /// </summary>
        public class TimingSpecific : Timing
        {
            /// <summary>
            /// Same resolution as timing, but the string comes from getTimingSpecific on the
            /// output.
            /// </summary>
            public override string execute(NTPOp ntop, IFieldNode n, IContext c)
            {
                if (n is InputNode) n = ((InputNode)n).getSource();
                if (n is OutputNode)
                {
                    OutputNode o = (OutputNode)n;
                    return o.getBlock().getParent().getDataIds().getTimingSpecific(o);
                }
                return null;
            }
            public override string name()
            {
                return "timingSpecific";
            }
        }
        /// <summary>
        /// Renvoie 1 si sous blocs est conditionel à une entrée asynchrone
        /// </summary>
        public class TimingConditional : Timing
        {
            public override string execute(NTPOp ntop, IFieldNode n,IContext c)
            {
                if (n is InputNode) n = ((InputNode)n).getSource();
                if (n is OutputNode)
                {
                    OutputNode o = (OutputNode)n;
                    // Returns "1" or "0" from outputCreateSubTiming for an output, and null for
                    // fields that are not outputs.
                    if (o.getBlock().getParent().getDataIds().outputCreateSubTiming(o)) return "1";
                    return "0";
                }
                return null;
            }
            public override string name()
            {
                return "isCondTiming";
            }
        }

        /// <summary>
        /// Ajoute les opérateurs spécifires à ce modèle à l'interpreteur MathParser
        /// </summary>
        /// <param name="parser"></param>
        public static void declareContextOperators(MathParser parser)
        {
            // Operators are appended to the parser's list, and the nested ones are also indexed in
            // localOps so DoContextOperation can route them. Calling this twice appends the parser
            // entries again.
            var operators = parser._operators;
            BlockInfo po = parser.getDefaultBlockOperator(); // Opérateur de blocs générique
            foreach (KeyValuePair<string, NTOperator> kvp in NTPOp._ntops)
                kvp.Value.declare(localOps, operators, po);
            // The names below have no NTOperator class; DoContextOperation computes them in its
            // name chain.
            operators.Add(new ContextOperatorInfo("read", 1, 1, 20, po));  // recalcul systématique
            operators.Add(new ContextOperatorInfo("periph", 1, -1, 20, po));
            operators.Add(new ContextOperatorInfo("periphLen", 1, -1, 20, po));
            operators.Add(new ContextOperatorInfo("records", 1, 1, 20, po));
            operators.Add(new ContextOperatorInfo("findOutputs", 1, 1, 20, po));
            operators.Add(new ContextOperatorInfo("inputUnit", 1, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("inputDt", 1, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("inputCh", 1, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("inputDtCh", 1, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("inputTTL", 1, 1, 20, po).withRecalcInfos(eventBIODT_TTL));
            operators.Add(new ContextOperatorInfo("inputDevice", 1, 1, 20, po).withRecalcInfos(eventBIO));
            operators.Add(new ContextOperatorInfo("cronTTL", 0, -1, 20, po).withRecalcInfos(eventBIODT_CRON));
            operators.Add(new ContextOperatorInfo("outCommands", 1, 1, 20, po).withRecalcInfos(eventBIODT_Timing));
            operators.Add(new ContextOperatorInfo("splitDt", 2, 2, 20, po));
            operators.Add(new ContextOperatorInfo("refs", 1, 7, 20, po));
            operators.Add(new ContextOperatorInfo("realfile", 1, 1, 20, po));
            operators.Add(new ContextOperatorInfo("followers", 0, 2, 20, po));
            operators.Add(new ContextOperatorInfo("terminals", 0, 2, 20, po));
            operators.Add(new ContextOperatorInfo("terminalsCount", 0, 2, 20, po));
            operators.Add(new ContextOperatorInfo("dataDt", 1, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataDtC", 1, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataLabel", 1, 1, 20, po));
            operators.Add(new ContextOperatorInfo("dataCh", 1, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataRec", 1, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataDtF", 1, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataChF", 1, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataRecF", 1, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataFreeCh", 1, 2, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataOutCh", 1, 2, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataCronTable", 0, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataSrfTable", 0, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataRecBloc", 0, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataTable", 0, 2, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataSrfBloc", 0, 1, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataInfos", 0, 3, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataInfosAll", 0, 2, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataOutInfos", 0, 2, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("dataOutInfosAll", 0, 2, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("appDbName", 2, 2, 20, po));
            operators.Add(new ContextOperatorInfo("appDbValue", 2, 2, 20, po));
            operators.Add(new ContextOperatorInfo("inputsWait", 0, 1, 20, po).withRecalcInfos(eventBIODT_DTWAIT));
            operators.Add(new ContextOperatorInfo("outputTTL", 1, 2, 20, po).withRecalcInfos(eventBIODT_TTL));
            operators.Add(new ContextOperatorInfo("deviceDt", 1, 3, 20, po));
            operators.Add(new ContextOperatorInfo("needsDummyOut", 0, 0, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("hasOriginAsync", 0, 0, 20, po).withRecalcInfos(eventBIO));
            operators.Add(new ContextOperatorInfo("dummyInChannels", 0, 0, 20, po).withRecalcInfos(eventBIODT));
            operators.Add(new ContextOperatorInfo("fieldName",1,1,20,po).withRecalcInfos());
            operators.Add(new ContextOperatorInfo("fields", 1, 3, 20, po).withRecalcInfos(eventBIO));
            operators.Add(new ContextOperatorInfo("ablocks", 1, -1, 20, po));
        }

        /// <summary>
        /// Set once in the constructor. _paramsHolder is cast to NewParamsHolder, so any other
        /// holder type makes construction throw.
        /// </summary>
        protected NewTemplatedParams _parent;
        protected NewParamsHolder _paramsHolder;
        protected IJIDevice _device;

        /// <summary>
        /// Captures the parent, its params holder and its device; the operators and handlers read
        /// them on every call.
        /// </summary>
        public NTPOp(NewTemplatedParams parent)
        {
            _parent = parent;
            _paramsHolder = (NewParamsHolder)parent.getParamsHolder();
            _device = parent.getDevice();
        }

        /// <summary>
        /// Computes one operator call. Nested operators registered in localOps are tried first,
        /// then the built-in names. Any exception is traced and yields null, as does a name or
        /// branch that produces no value.
        /// </summary>
        public ValueElement DoContextOperation(ContextOperatorInfo operatorInfo, MathElement[] op,
            IContext context, IBlockInfo template)
        {
            try
            {
                // Resolved the same way as NTOperator.blockContext. Branches that default to the
                // current block use it.
                BlockMathContext bmc = context as BlockMathContext;
                if (bmc == null && context is IWithBaseContext)
                        bmc = (context as IWithBaseContext).getBaseContext() as BlockMathContext;
                NTOperator ntop;
                // localOps is static, so every instance sees the same operator objects; each call
                // passes this instance for its holder and device.
                if (localOps.TryGetValue(operatorInfo.getName(), out ntop))
                    return ntop.execute(this, context, op, template);
                if (operatorInfo.getName() == "ablocks")
                {
                    string ret = "";
                    // tous les blocs pour les quels l'expression est vrai
                    foreach (BlockNode bn in _paramsHolder.getBlocks().Values)
                    {
                        // ablocks evaluates the first operand in each block's own math context.
                        // For blocks where it is true, the remaining operands form one
                        // tab-separated row.
                        string r = "";
                        BlockMathContext bmc2 = bn.getMathContext() as BlockMathContext;
                        if (op[0].getBoolValue(bmc2))
                        {
                            for (int i = 1; i < op.Length; i++)
                            {
                                if (i > 1) r += "\t";
                                r += op[i].getStringValue(bmc2);
                            }
                            // Rows that are empty or whitespace-only are dropped, and the kept
                            // rows are joined with newlines.
                            if (!String.IsNullOrEmpty(r.Trim()))
                            {
                                if (ret.Length > 0) ret += "\n";
                                ret += r;
                            }
                        }
                    }
                    return new ValueElement(ret);
                }
                else if (operatorInfo.getName() == "fields")
                {
                    string ret = "";
                    // find fields of block
                    string bloc = op[0].getStringValue(context); // Bloc by default !!!
                    // The optional second operand is a group name: "*" means no filter, an empty
                    // string means ungrouped fields only, and a dotted name keeps only the part
                    // after the first dot.
                    string name = null;
                    string opts = null;
                    if (op.Length > 1)
                        name = op[1].getStringValue(context);
                    if (name == "*") name = null; // default
                    if (name != null && name.IndexOf('.') >= 0) name = name.Substring(name.IndexOf('.') + 1);
                    if (op.Length > 2)
                        opts = op[2].getStringValue(context);
                    BlockNode bnode;
                    // An unknown or null block gives an empty string.
                    if (bloc != null && _paramsHolder.getBlocks().TryGetValue(bloc, out bnode))
                    {
                        foreach (IFieldNode n in bnode.getNodes().Values)
                        {
                            string fname = n.name();
                            // Nodes without a definition are never listed.
                            if (n.getDefinition() != null)
                            {
                                if (name != null)
                                {
                                    string group = n.getParamValueString(FView.inGroup);
                                    // With group "g1", fields without a group or in another group
                                    // are skipped; with "", only fields without a group are kept.
                                    if (group == null && name.Length > 0 || group != null && group != name) continue;
                                }
                                if (opts != null)
                                {
                                    // The letters in the third operand filter independently: v
                                    // hides never-visible fields, i keeps only those, g keeps only
                                    // groups, f drops groups, a drops advanced > 0, n drops
                                    // advanced == 0, and '.' emits full names.
                                    if (opts.IndexOf('v') >= 0 && n.getDefinition().getIsNeverVisible()) continue;
                                    if (opts.IndexOf('i') >= 0 && !n.getDefinition().getIsNeverVisible()) continue;
                                    if (opts.IndexOf('g') >= 0 && n.getParamValueBool(FView.isGroup).GetValueOrDefault() != true) continue;
                                    if (opts.IndexOf('f') >= 0 && n.getParamValueBool(FView.isGroup).GetValueOrDefault() == true) continue;
                                    if (opts.IndexOf('a') >= 0 && n.getParamValueDouble(FView.advanced) > 0) continue;
                                    if (opts.IndexOf('n') >= 0 && n.getParamValueDouble(FView.advanced) == 0) continue;
                                    if (opts.IndexOf('.') >= 0) fname = n.fullName();
                                }
                                if (ret.Length > 0) ret += "\n";
                                ret += fname;
                            }
                        }
                    }

                    return new ValueElement(ret);
                }
                else if (operatorInfo.getName() == "fieldName")
                {
                    // Returns the text after the first '.' (or after the first '|' when there is
                    // no dot) of the normalized name, or the whole name when there is neither.
                    string ret = NewParamsHolder.getDefinitionNameOnly(op[0].getStringValue(context));
                    int p = ret != null? ret.IndexOf('.'):-1;
                    if (p < 0) p = ret != null ? ret.IndexOf('|') : -1;
                    return new ValueElement(p >= 0 ? ret.Substring(p + 1) : ret);
                }
                else if (operatorInfo.getName() == "read")
                { // Cette fonction lit un fichier
                    // Reads a file loaded on the device by exact name. A missing file falls out of
                    // the chain and returns null.
                    String fileName = op[0].getStringValue(context);
                    MemoryFile file;
                    if (_device.getLoadedFiles() != null && _device.getLoadedFiles().TryGetValue(fileName, out file))
                        return new ValueElement(StringUtilities.bytes2String(file.getContent()));
                }
                else if (operatorInfo.getName() == "paramName")
                {
                    // Same suffix rule as fieldName but applied to getDefinitionPostfix, and only
                    // '.' is used as a divider.
                    string ret = NewParamsHolder.getDefinitionPostfix(op[0].getStringValue(context));
                    int p = ret != null ? ret.IndexOf('.') : -1;
                    return new ValueElement(p >= 0 ? ret.Substring(p + 1) : ret);
                }
                else if (operatorInfo.getName() == "periph")
                {
                    // Every operand is a peripheral description, and all of them are resolved
                    // together.
                    String[] peripherals = new String[op.Length];
                    for (int i = 0; i < peripherals.Length; i++)
                        peripherals[i] = op[i].getStringValue(context);
                    bool isId = false;
                    int[] ids = _device.getDeviceState().getPeriphIdsFromStringDesc(peripherals, 0, out isId);
                    // When the descriptions resolve as an id to exactly one value, that number is
                    // returned instead of text.
                    if (isId && ids.Length == 1) return new ValueElement(ids[0]);
                    if (ids == null) return new ArrayValueElement(new MathElement[0]);
                    String ret = "";
                    // Otherwise ids are joined with commas, for example [3,5] gives "3,5".
                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (i > 0)
                            ret += "," + ids[i];
                        else ret += ids[i];
                    }
                    return new ValueElement(ret);
                }
                else if (operatorInfo.getName() == "periphLen")
                {
                    String[] peripherals = new String[op.Length];
                    for (int i = 0; i < peripherals.Length; i++)
                        peripherals[i] = op[i].getStringValue(context);
                    bool isId = false;
                    // Counts the resolved peripherals; a null result counts as 0.
                    int[] ids = _device.getDeviceState().getPeriphIdsFromStringDesc(peripherals, 0, out isId);
                    if (ids == null) return new ValueElement(0.0);
                    return new ValueElement(ids.Length);
                }

                else if (operatorInfo.getName() == "records")
                { // Cette fonction charge des infos
                    // A true first operand counts only records whose value is "async", starts with
                    // '*' or starts with a digit; false counts every non-empty record.
                    bool async = op[0].getBoolValue(context);
                    // Parcours tous les enregistrements du device
                    List<IFieldNode> dts = _paramsHolder.getOptionNodes("*._rec");

                    // Uses every "_rec" field of every block; having none yields 0.
                    if (dts == null || dts.Count == 0)
                        return new ValueElement(0.0);  // Aucun enregistrements
                    int count = 0;
                    foreach (IFieldNode n in dts)
                    {
                        object obj = n.getValue(ParamReturnType.ASINOUT);
                        if (obj != null)
                        {
                            // A non-string value is traced as a warning but still counted through
                            // its ToString text.
                            if (!(obj is String)) Trace.TraceWarning("Strange _rec value : " + obj);
                            String ofn = obj.ToString();
                            if (ofn.Length > 0)
                            {
                                // on récupere le bloc Origine
                                if (async)
                                {
                                    // ofn is non-empty here, so reading its first character is in
                                    // range.
                                    if (ofn == "async" || ofn[0] == '*' || Char.IsDigit(ofn[0])) count++;
                                }
                                else
                                {
                                    count++;
                                }
                            }
                        }
                    }
                    return new ValueElement(count);
                }
                else if (operatorInfo.getName() == "findOutputs")
                {  // find _outputs*

                    // Only the argument "*" is supported: it gives the comma-joined full names of
                    // every _output* field. Anything else yields NullElement.
                    if (op[0].getStringValue(context) == "*")
                    {
                        List<IFieldNode> res = _paramsHolder.getOptionNodes("*._output*");
                        String ofn = "";
                        foreach (IFieldNode n in res)
                        {
                            if (ofn.Length > 0) ofn += ",";
                            ofn += n.fullName();
                        }
                        return new ValueElement(ofn);
                    }
                    return ValueElement.NullElement;
                }

                else if (operatorInfo.getName() == "needsDummyOut")
                {
                    BlockNode b;
                    // With no operand the current block is used; otherwise the operand names the
                    // block. An unknown block returns null, not NullElement.
                    if (op.Length == 0 && bmc != null)
                        b = bmc.getBlock();
                    else
                        _paramsHolder.getBlocks().TryGetValue(op[0].getStringValue(context), out b);
                    if (b == null) return null;
                    return new ValueElement(_paramsHolder.getInOuts().isNeedsDummyOutputOnNoData(b) ? 1.0 : 0.0);
                }

                else if (operatorInfo.getName() == "hasOriginAsync")
                {
                    BlockNode b;
                    if (op.Length == 0 && bmc != null)
                        b = bmc.getBlock();
                    else
                        _paramsHolder.getBlocks().TryGetValue(op[0].getStringValue(context), out b);
                    if (b == null) return null;
                    return new ValueElement(_paramsHolder.getInOuts().hasOriginAsyncBlock(b)?1.0:0.0);
                }

				else if (operatorInfo.getName() == "dummyInChannels")
				{  // find _dummyInChannels*
					BlockNode b;
					if (op.Length == 0 && bmc != null)
						b = bmc.getBlock();
					else
						_paramsHolder.getBlocks().TryGetValue(op[0].getStringValue(context), out b);
					if (b == null) return null;
                    // Several channels are joined with newlines, one is returned as is, and none
                    // gives an empty string.
                    string[] res = _paramsHolder.getInOuts().getDummyInChannels(b);
                    if (res.Length > 1) return new ValueElement(String.Join("\n", res));
                    return new ValueElement(res.Length == 0 ? "" : res[0]);
				}

				else if (operatorInfo.getName() == "terminals" || operatorInfo.getName() == "terminalsCount" || operatorInfo.getName() == "followers")
                {
                    // terminals, terminalsCount and followers share one walk over following
                    // blocks; see terminals below.
                    return terminals(operatorInfo, op, context, bmc);
                }
                else if (operatorInfo.getName() == "deviceDt")
                {  // Returns datatype infos of a device
                    String dev = op[0].getStringValue(context);
                    // The options bits select the output: 1 for the import number, 2 for the
                    // probe. 0 means both separated by a tab, and 3 means "num[probe]".
                    int options = op.Length < 2 ? 0 : (int)op[1].getDoubleValue(context);
                    // Traced: options 0 gives "num\tprobe", options 3 gives "num[probe]", options
                    // 1 gives only "num", options 2 gives only "probe".
                    string pre = options == 0 ? "\t" : ((options & 3) == 3 ? "[" : "");
                    string post = (options & 3) == 3 ? "]" : "";
                    if (options == 0) options = 3;
                    double index = op.Length < 3 ? -1 : op[2].getDoubleValue(context);
                    IDataTypeProbe[] dts = WijiManager.Instance.getDeviceRfDatatypes(dev);
                    if (dts != null)
                    {
                        // A missing, NaN or negative index lists every datatype of the device,
                        // each line ending in "\n".
                        if (Double.IsNaN(index) || index < 0)
                        {
                            string ret = String.Empty;
                            for (int d = 0; d < dts.Length; d++)
                                ret += (((options & 1) == 1) ? "" + dts[d].getImportNum() : "") + pre + (((options & 2) == 2) ? "" + dts[d].getProbe() : "") + post + "\n";
                            return new ValueElement(ret);
                        }
                        int d2 = (int)index;
                        // An index past the end falls through to NullElement, as does a device
                        // with no datatypes.
                        if (dts.Length > index)
                            return new ValueElement(((options & 1) == 1? "" + dts[d2].getImportNum():"") + pre + (((options & 2) == 2) ? "" + dts[d2].getProbe():"") + post);
                    }
                    return ValueElement.NullElement;
                }
                else if (operatorInfo.getName() == "cronTTL")
                {  // Cherche si le bloc est cadencé par un cron et dans ce cas récup _min (max des ttl des sorties raccordées au bloc)
                    if (bmc == null) return ValueElement.NullElement;
                    // 2 is the floor. A cron reference can raise it, and the operands can raise it
                    // further.
                    double ttl = 2;  // °TTL min
                    int min = -1;
                    // The block's _cronref value names the cron block, whose _min field is read
                    // next. A missing link at either step leaves min at -1.
                    IFieldNode fn = _paramsHolder.getOptionNode(bmc.getBlock().blockName() + "._cronref");
                    if (fn != null)
                    {
                        fn = _paramsHolder.getOptionNode(fn.getValue(ParamReturnType.ASOUTPUT) + "._min");
                    }
                    if (fn != null)
                    {
                        min = PHU.asInt(fn.getValue(ParamReturnType.ASOUTPUT), -1);
                    }
                    // Only a _min above 2 counts. For example, _min 10 gives ceil(0.8*10) = 8.
                    if (min > ttl) ttl = (int)Math.Ceiling(0.8 * min);
                    // Calcule le min(2, X)
                    for (int i = 0; i < op.Length; i++)
                    {
                        // Operands are evaluated in the block context. Any operand larger than the
                        // current TTL replaces it, so the result is the maximum, rounded up.
                        double thisttl = op[i].getDoubleValue(bmc);
                        if (thisttl > ttl) ttl = thisttl; // On prend le max TTL des blocs accrochés à l'asynchrone
                    }
                    return new ValueElement(Math.Ceiling(ttl));  // Cherche le TTL des entrées
                }
                else if (operatorInfo.getName() == "outputTTL")
                {  // Cherche les ttl d'une sortie précise (cas où on a besoin si le TTL de sortie est plus important)
                    String o = op[0].getStringValue(context);
                    // A bare output name is qualified with the current block.
                    if (bmc != null && o.IndexOf('.') < 0) o = bmc.getBlock().blockName() + "." + o; // Chose NECESSAIRE.
                    IFieldNode fo = _paramsHolder.getOptionNode(o);
                    // Default of 5, overridden by the optional second operand. The inputs' ttl
                    // values can only raise it.
                    int ttl = 5;  // defaut
                    if (op.Length > 1) ttl = (int)op[1].getDoubleValue(context);
                    // With the output resolved, every input of the same block that exists (missing
                    // "exists" counts as true) and has a ttl parameter is considered; the largest
                    // ttl wins.
                    if (fo != null)
                    {

                        // On recherche les entrées liées à la sortie
                        foreach (IFieldNode n in _paramsHolder.getInOuts().getAllInputs())
                        {
                            // On test la validité de l'entrée concernant ce bloc
                            if (n.getBlock() == fo.getBlock() && PHU.asBool(n.getParamValue(FBase.exists), true))
                            {
                                IFieldParamNode p = n.getParam("ttl");
                                if (p != null)
                                {
                                    // A ttl that cannot be read as an integer counts as 5.
                                    int v = PHU.asInt(p.getValue(), 5);
                                    if (v > ttl) ttl = v;
                                }
                            }
                        }
                    }
                    return new ValueElement(ttl);  // Cherche le TTL des entrées
                }
                else if (operatorInfo.getName() == "inputUnit" || operatorInfo.getName() == "inputDt" || operatorInfo.getName() == "inputCh"
                    || operatorInfo.getName() == "inputTTL" || operatorInfo.getName() == "inputDtCh" ||
                    operatorInfo.getName() == "inputDevice")
                {  // Cherche l'unité d'une sortie à partir d'un nom (nom est le field situé avant le .)
                    String def = op[0].getStringValue(context);
                    if (def != null && def.Contains("|")) Console.WriteLine();
                    if (bmc != null && def.IndexOf('.') < 0) def = bmc.getBlock().blockName() + "." + def; // Chose NECESSAIRE.
                    // The name is tried as an output first and then as any option node. A node
                    // without an output datatype yields NullElement.
                    IFieldNode n = _paramsHolder.getInOuts().getOutputs(def);
                    if (n == null)
                    {
                        n = _paramsHolder.getOptionNode(def);
                        if (n == null || n.getOutputDatatype() == null) return ValueElement.NullElement;
                    }

                    DataIdController.DataIdInfos di = null;
                    // The node's dataId parameter selects a data-id entry of its block. Without
                    // one, the answers fall back to the node's own output datatype.
                    String dataID = n.getParamValueString(FBase.dataId);
                    if (dataID != null && n.getBlock() != null)
                        di = n.getBlock().getParent().getDataIds().find(n.getBlock().name() + "." + dataID);
                    // inputDtCh formats as "dt[channel]", from the data-id entry when present,
                    // otherwise from the datatype's import number and probe.
                    if (operatorInfo.getName() == "inputDtCh")
                    {
                        return new ValueElement(di == null ? n.getOutputDatatype().getImportNum() + "[" + n.getOutputDatatype().getProbe() + "]"
                            : di.getDt() + "[" + di._outChannel + "]");  // Renvoie le numéro d'unité
                    }
                    if (operatorInfo.getName() == "inputCh")
                    {
                        return new ValueElement(di == null ? n.getOutputDatatype().getProbe() : di._outChannel);  // Renvoie le numéro d'unité
                    }
                    if (operatorInfo.getName() == "inputTTL")
                    {
                        return new ValueElement(di == null ? 0 : di.getTTL());  // Renvoie le TTL
                    }
                    if (operatorInfo.getName() == "inputDevice")
                    {
                        return new ValueElement(di == null ? null : di.getDevice());  // Renvoie le device
                    }
                    // inputUnit and inputDt both end here and return the same number.
                    return new ValueElement(di == null ? n.getOutputDatatype().getImportNum() : di.getDt());  // Renvoie le numéro d'unité
                }
                else if (operatorInfo.getName().Equals("inputsWait"))
                {
                    // Starts from the optional operand and takes the largest dataIdWait tag among
                    // the sources of the current block's existing inputs.
                    int timing = 0;
                    if (op.Length != 0)
                        timing = (int)op[0].getDoubleValue(context);
                    foreach (InputNode inp in bmc.getBlock().getInputs())
                    {
                        if (inp.getSource() != null && PHU.asBool(inp.getParamValue(FBase.exists), true))
                        {
                            int tag = PHU.asInt(inp.getSource().getParamValue("tags.dataIdWait"), 0);  // tag = temps d'attente pour que la donnée soit prête en 1/100°s
                            if (tag > timing)
                                timing = tag;
                        }
                    }
                    return new ValueElement(timing);
                }
                else if (operatorInfo.getName() == "outCommands")
                {  // Construit une string contenant les lignes de commandes à envoyer à partir de la liste des entrées
                    String ic = op[0].getStringValue(context);  // Chaines des commandes sous forme de liste d'id (pour l'instant)
                    if (ic == null) return ValueElement.NullElement;

                    // Each line is a field name. Splitting on both '\r' and '\n' leaves an empty
                    // entry for every CRLF, and such entries resolve to no input.
                    String[] lines = ic.Split(new char[] { '\r', '\n' }); // sépare en lignes la commande
                    String ret = "";
                    for (int l = 0; l < lines.Length; l++)
                    { // Parcours chaque ligne 
                        InputNode inp = _paramsHolder.getNode(lines[l]) as InputNode;
                        if (inp != null)  // ajoute un champ de donnée
                        {
                            SortedList<string, string> fc = inp.getBlock().getFilesRenumbered(); // Files using ##FILE_n## syntax
                            // Only inputs whose "active" parameter is true contribute; a missing
                            // value counts as false.
                            if (PHU.asBool(inp.getParamValue("active"), false))
                            {
                                // The field's own command wins over the block's "command"
                                // parameter. Each command ends with "\n" and has its ##FILE_n##
                                // placeholders replaced.
                                IFieldParamNode fp = inp.getParam(FBase.command);
                                if (fp == null) // on cherche d'abord dans le block
                                    fp = inp.getBlock().getBlockInfo().getParam("command");
                                if (fp != null) // Si on en a une, on le prend à la place du défaut
                                {
                                    ret += StringUtilities.replaceInString(PHU.asString(fp.getValue()) + "\n",fc);
                                }
                            }
                        }
                    }
                    return new ValueElement(ret);
                }
                else if (operatorInfo.getName() == "splitDt")
                {  // Décompose un type de donnée en numéro ou en voie
                    String def = op[0].getStringValue(context);
                    bool num = op[1].getBoolValue(context);
                    // A string that cannot be parsed yields NullElement; otherwise the second
                    // operand chooses import number (true) or probe (false).
                    DataTypeProbe dt = DataTypeProbe.fromString(def);
                    if (dt == null) return ValueElement.NullElement;
                    if (num) return new ValueElement(dt.getImportNum());
                    return new ValueElement(dt.getProbe());
                }
                else if (operatorInfo.getName() == "refs")
                {  // Retourne les blocs References
                    // Lists other blocks whose field at the first operand's path has an assigned
                    // value equal to the second operand. The second operand defaults to the
                    // current block's name, and "*" matches any value.
                    String conds = op[0].getStringValue(context);  // conditions à remplir
                    String toTest = null;
                    if (op.Length > 1) toTest = op[1].getStringValue(context);
                    if (string.IsNullOrEmpty(toTest))
                        toTest = bmc.getBlock().name();
                    String[][] outputs = null;
                    // Operands from the third on are comma lists of field names; each list is an
                    // alternative way to describe a matching block.
                    if (op.Length > 2) outputs = new String[op.Length - 2][];
                    for (int i = 2; i < op.Length; i++)
                        outputs[i - 2] = op[i].getStringValue(context).Split(new char[] { ',' });
                    List<String> ret = new List<String>();
                    // The current block is always excluded from its own references.
                    foreach (BlockNode b in _paramsHolder.getBlocks().Values)
                        if (b != bmc.getBlock())
                        {
                            IFieldNode fn = b.findNode(conds, null);
                            if (fn != null)
                            {
                                // With no field lists the matching block's name is emitted.
                                if (toTest == "*" || PHU.asString(fn.getValue(ParamReturnType.ASSIGNED)) == toTest)
                                {
                                    if (outputs == null)
                                        ret.Add(b.name());
                                    else
                                    {
                                        for (int i = 0; i < outputs.Length; i++)
                                        {
                                            int j = 0;
                                            String toAdd = "";
                                            for (; j < outputs[i].Length; j++)
                                            {
                                                if (j > 0) toAdd += "\t";
                                                String val = PHU.asString(b.getParent().getValue(b.name() + "." + outputs[i][j], ParamReturnType.ALL));
                                                // An empty value abandons this list; j then stays
                                                // below the list length, so the partial row is
                                                // discarded.
                                                if (String.IsNullOrEmpty(val)) break;
                                                toAdd += val;
                                            }
                                            if (!String.IsNullOrEmpty(toAdd) && j == outputs[i].Length)
                                            {
                                                ret.Add(toAdd);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    return new ValueElement(String.Join("\n", ret.ToArray()));
                }
                else if (operatorInfo.getName() == "realfile")
                {  // Renvoie le chemin réel du fichier 
                    // Replaces ##FILE_n## placeholders using the current block's renumbered files.
                    return new ValueElement(StringUtilities.replaceInString(op[0].getStringValue(context),bmc.getBlock().getFilesRenumbered()));
                }
                else if (operatorInfo.getName() == "appDbName")
                {
                    String id = op[0].getStringValue(context);
                    String value = op[1].getStringValue(context);
                    // The value found for the pair is returned, and otherwise the translated
                    // custom label.
                    Doublet<String, String> ret2 = JsonConfigReader.findAppIdNameByValue(id, value);
                    if (ret2 != null) return new ValueElement(ret2.Value);
                    return new ValueElement(TranslationManager.Default.getTranslation("_.modbusTable.custom")); // Personnalisé
                }
                else if (operatorInfo.getName() == "appDbValue")
                {
                    String id = op[0].getStringValue(context);
                    String value = op[1].getStringValue(context);
                    // The value found is returned, and otherwise an empty string.
                    String ret2 = JsonConfigReader.findAppValue(id, value);
                    if (ret2 != null) return new ValueElement(ret2);
                    return new ValueElement("");
                }
                else if (operatorInfo.getName().StartsWith("data"))
                {
                    DataIdController ids = _paramsHolder.getDataIds();
                    // Most data operators default to the current block's name when the first
                    // operand is absent.
                    if (operatorInfo.getName().Equals("dataCronTable"))
                    {
                        String name2 = bmc.getBlock().name();
                        if (op.Length != 0) name2 = op[0].getStringValue(context);
                        return new ValueElement(ids.getRecTable(name2, false));
                    }
                    else if (operatorInfo.getName().Equals("dataSrfTable"))
                    {
                        String name2 = bmc.getBlock().name();
                        if (op.Length != 0) name2 = op[0].getStringValue(context);
                        return new ValueElement(ids.getRecTable(name2, true));
                    }
                    else if (operatorInfo.getName().Equals("dataTable"))
                    {
                        // The second operand sets the column separator, a tab by default.
                        String name2 = bmc.getBlock().name();
                        String separator = "\t";
                        if (op.Length != 0) name2 = op[0].getStringValue(context);
                        if (op.Length > 1) separator = op[1].getStringValue(context);
                        return new ValueElement(ids.getFullTable(name2,separator));
                    }
                    else if (operatorInfo.getName().Equals("dataRecBloc"))
                    {
                        String name2 = bmc.getBlock().name();
                        if (op.Length != 0) name2 = op[0].getStringValue(context);
                        String opt = "";
                        // Anything from the first dot on is kept as a suffix and appended to the
                        // found block's full name. The whole string, suffix included, is still
                        // passed to blockToLaunchRec.
                        if (name2.IndexOf('.') > 0)
                        {  // options à ajouter au nom du bloc
                            opt = name2.Substring(name2.IndexOf('.'));
                        }
                        BlockNode block = ids.blockToLaunchRec(name2);
                        return block == null ? ValueElement.NullElement : new ValueElement(block.fullName() + opt);
                    }
                    else if (operatorInfo.getName().Equals("dataSrfBloc"))
                    {
                        List<BlockNode> blocks = ids.blocksToLaunchSrf();
                        StringBuilder blocsNames = new StringBuilder();
                        for (int i = 0; i < blocks.Count; i++)
                        {
                            if (i > 0) blocsNames.Append("\n");
                            blocsNames.Append(blocks[i].fullName());
                        }
                        return new ValueElement(blocsNames.ToString());
                    }
                    else if (operatorInfo.getName().Equals("dataInfos") || operatorInfo.getName().Equals("dataInfosAll"))
                    {  // Cherche les infos globales sous forme de texte
                        // Operands in order: records-active flag, text to return when the report
                        // is empty, outputs-active flag.
                        bool rec_active = false;
                        bool out_active = false;
                        String empty = "";
                        // The "All" variant passes a null block so the report covers every block.
                        String bloc = operatorInfo.getName().Equals("dataInfosAll") ? null : bmc.getBlock().name();
                        if (op.Length != 0) rec_active = op[0].getBoolValue(context);
                        if (op.Length > 1) empty = op[1].getStringValue(context);
                        if (op.Length > 2) out_active = op[2].getBoolValue(context);

                        String ret = ids.recInfos(bloc, rec_active, out_active);
                        return new ValueElement(String.IsNullOrEmpty(ret) ? empty : ret);
                    }
                    else if (operatorInfo.getName().Equals("dataOutInfos") || operatorInfo.getName().Equals("dataOutInfosAll"))
                    {  // Cherche les infos des données sous forme de texte
                        bool out_active = false;
                        String empty = "";
                        // Operands: outputs-active flag, then the fallback text for an empty
                        // report.
                        String bloc = operatorInfo.getName().Equals("dataOutInfosAll") ? null : bmc.getBlock().name();
                        if (op.Length != 0) out_active = op[0].getBoolValue(context);
                        if (op.Length > 1) empty = op[1].getStringValue(context);
                        String ret = ids.outInfos(bloc, out_active);
                        return new ValueElement(String.IsNullOrEmpty(ret) ? empty : ret);
                    }
                    else
                    {
                        String def = op[0].getStringValue(context);
                        // A bare name is qualified with the current block. An unknown data id, or
                        // an F variant whose node is null, yields NullElement.
                        if (!def.Contains(".")) def = bmc.getBlock().name() + "." + def;
                        DataIdController.DataIdInfos dtf = ids.find(def);
                        if (dtf != null)
                        {
                            if (operatorInfo.getName().Equals("dataDt"))
                                return new ValueElement(dtf.getDt());
                            else if (operatorInfo.getName().Equals("dataLabel"))
                                return new ValueElement(TranslationManager.Default.updatePlaceHolders(dtf.getTranslation(),dtf._block.getMathContext()));
                            else if (operatorInfo.getName().Equals("dataDtC"))
                                return new ValueElement(dtf.getDt() + "[" + ids.outChannel(dtf.fullname()) + "]");
                            else if (operatorInfo.getName().Equals("dataCh"))
                                return new ValueElement(dtf.getChannel());
                            else if (operatorInfo.getName().Equals("dataRec"))
                                return new ValueElement(dtf.getRec() ? 1 : 0);
                            else if (operatorInfo.getName().Equals("dataDtF"))
                            {
                                // dataDtF, dataChF and dataRecF return the full name of the node
                                // behind the datatype, channel or record setting.
                                if (dtf._dt != null)
                                    return new ValueElement(dtf._dt.fullName());
                            }
                            else if (operatorInfo.getName().Equals("dataChF"))
                            {
                                if (dtf._ch != null)
                                    return new ValueElement(dtf._ch.fullName());
                            }
                            else if (operatorInfo.getName().Equals("dataRecF"))
                            {
                                if (dtf._rec != null)
                                    return new ValueElement(dtf._rec.fullName());
                            }
                            else if (operatorInfo.getName().Equals("dataOutCh"))
                                return new ValueElement(ids.outChannel(dtf.fullname()));
                            else if (operatorInfo.getName().Equals("dataFreeCh"))
                            {
                                // The second operand is passed through as freeChannel's options,
                                // together with the datatype and the qualified name.
                                int options = 0;
                                if (op.Length > 1) options = (int)op[1].getDoubleValue(context);
                                return new ValueElement(ids.freeChannel(dtf.getDt(), options, def));
                            }
                        }
                        return ValueElement.NullElement;
                    }
                }

               
            }
            catch (Exception ex)
            {
                // Errors are traced with the operator name and stack, and the caller receives null
                // like any other unresolved call.
                Trace.TraceError("Error on DoContextOperation : '" + (operatorInfo != null ? operatorInfo.getName() : "") + "' : "
                    +  ex + "\n" + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Walks from chosen start blocks to their followers. "terminals" lists follower/terminal
        /// pairs with counts, "terminalsCount" sums counts per start block, and "followers" lists
        /// every follower, optionally with output details.
        /// </summary>
        private ValueElement terminals(ContextOperatorInfo operatorInfo, MathElement[] op, IContext context, BlockMathContext bmc)
        {
            StringBuilder res = new StringBuilder();
            BlockNode bn;
            List<BlockNode> blocks = new List<BlockNode>();
            // ret is -1 for listing modes and 0 for counting; every later branch is chosen by its
            // sign.
            int ret = operatorInfo.getName() == "terminalsCount" ? 0 : -1;
            // True for terminals and terminalsCount. For them the second operand is an options
            // bitmask; for followers it is the out_active flag.
            bool computeTerminals = operatorInfo.getName() == "terminals" || ret == 0;
            Dictionary<BlockNode, int> recblocs = null;
            Dictionary<BlockNode, List<OutputNode>> blocksWithAsync = null;
            List<OutputNode> asyncs = null;
            string[] files_regEx = null;
            // The first operand lists start specifications separated by commas, newlines, tabs or
            // spaces; "." (the default) means the current block.
            if (op.Length != 0)
            {
                files_regEx = op[0].getStringValue(context).Split(new char[] { ',','\n','\t',' '});
            }
            else
                files_regEx = new string[] { "." };
            int options = 0;
            bool out_active = false;
            if (op.Length > 1 && computeTerminals)
                options = (int)op[1].getDoubleValue(context);
            if (op.Length > 1 && !computeTerminals)
                out_active = op[1].getBoolValue(context);

            // on va chercher tous les blocs d'enregistrements
            if ((options & 1) == 1 || out_active)
            {
                // Counts, per origin block, the record launches whose key starts with that block's
                // timing. Built only when option bit 1 or out_active is set.
                var blocListForRecs = _paramsHolder.getDataIds().blocksToLaunchRec(); // Recherche les blocks origines de la liste
                recblocs = new Dictionary<BlockNode, int>();
                foreach (KeyValuePair<string, BlockNode> kvp in blocListForRecs)
                {
                    int r = 0;  // Compte le nombre d'enregistrement
                    // Keys that do not start with the block's timing are not counted.
                    if (kvp.Key.StartsWith(kvp.Value.getTiming()))
                    {
                        if (!recblocs.TryGetValue(kvp.Value, out r)) r = 0;
                        recblocs[kvp.Value] = r + 1;  // Incrémente le méme bloc (même origine)
                    }
                }
            }

            // Traite chaque fichier
            for (int f = 0; f < files_regEx.Length; f++)
            {
                // Empty pieces from consecutive separators are skipped.
                if (string.IsNullOrEmpty(files_regEx[f])) continue;

                bn = null;
                // "." without a block context resolves to nothing.
                if ((files_regEx[f] == ".") && bmc != null)
                {
                    bn = bmc.getBlock();
                }
                else if (files_regEx[f] == "*")  // tous les blocs
                {
                    // "*" adds every block whose template family is "in"; it sets no single block,
                    // so the _cron check below does not apply.
                    foreach (BlockNode kvp in _paramsHolder.getBlocks().Values)
                    {
                        if (kvp.getTemplate() != null && kvp.getTemplate().getBlockFamily() == "in")
                            if (!blocks.Contains(kvp))
                                blocks.Add(kvp);
                    }
                }
                else
                {
                    // find a output field
                    string blocName = files_regEx[f];  // bloc
                    string fName = null;
                    // "B1.out2" selects block B1 and remembers out2 as a starting output; a plain
                    // name selects only the block.
                    int pos = files_regEx[f].IndexOf('.');
                    if (pos > 0)
                    {
                        fName = blocName.Substring(pos + 1);
                        blocName = blocName.Substring(0, pos);
                    }
                    _paramsHolder.getBlocks().TryGetValue(blocName, out bn);
                    IFieldNode fn;
                    // Only fields that are outputs are recorded. They later narrow getFollowers
                    // for that block.
                    if (bn != null && fName != null &&
                        bn.getNodes().TryGetValue(fName, out fn) && fn is OutputNode)
                    {
                        if (blocksWithAsync == null)
                            blocksWithAsync = new Dictionary<BlockNode, List<OutputNode>>();
                        if (!blocksWithAsync.TryGetValue(bn, out asyncs))
                            blocksWithAsync[bn] = asyncs = new List<OutputNode>();
                        if (!asyncs.Contains((OutputNode)fn))
                            asyncs.Add((OutputNode)fn);
                    }
                }
                if (bn != null)
                {
                    if (bn.getTemplate() != null && bn.getTemplate().getOutputs() != null)
                    {
                        // A block whose template declares a "_cron" output is replaced by every
                        // block whose _cronref value equals its name.
                        if (Array.IndexOf(bn.getTemplate().getOutputs(), "_cron") >= 0)  // Check outputs '_cron'
                        {
                            foreach (BlockNode kvp in _paramsHolder.getBlocks().Values)
                            { // On va chercher tous les blocs comportant l'origine recherchée
                                IFieldNode i;
                                if (kvp.getNodes().TryGetValue("_cronref", out i) &&
                                        PHU.asString(i.getValue(ParamReturnType.ASOUTPUT)) == bn.name()
                                        && !blocks.Contains(kvp))
                                {
                                    blocks.Add(kvp);
                                }
                            }
                            // Clearing bn keeps the cron block itself out of the list.
                            bn = null;
                        }
                    }
                }
                // Duplicates are skipped, so each start block is walked once.
                if (bn != null && !blocks.Contains(bn))
                    blocks.Add(bn);
            }

            // blocks contient tous les blocs à traiter

            foreach (BlockNode blockToTest in blocks)
            {  // On test chaque bloc
                // The count restarts for each start block.
                if (ret >= 0) ret = 0;
                asyncs = null;
                if (blocksWithAsync != null) blocksWithAsync.TryGetValue(blockToTest, out asyncs);
                List<OutputNode> outputsFound = new List<OutputNode>();
                // Followers come back in found, their outputs in outputsFound. The start block is
                // added so it is also checked.
                List<BlockNode> found = _paramsHolder.getInOuts().getFollowers(blockToTest, asyncs, true, null, outputsFound);
                // Les blocs suiveurs sont dans found
                found.Add(blockToTest);  // Ajoute ce bloc
                foreach (BlockNode kvp in found)
                { // On affiche ces blocs qui sont terminaux
                    if (computeTerminals)
                    {
                        int nb = 0;
                        // A _terminals field gives an explicit count; otherwise a terminal
                        // follower other than the start block counts as 1.
                        if (kvp.getNodes().TryGetValue("_terminals", out IFieldNode i))
                        {
                            nb = PHU.asInt(i.getValue(ParamReturnType.ASOUTPUT), 0);
                        }
                        else if (kvp.isTerminal() && kvp != blockToTest)
                            nb = 1;
                        // check for In TTL channels
                        int ch = 0;
                        // In count mode, record launches of the follower are added, so a follower
                        // with nb 0 and 2 records adds 2.
                        if (recblocs == null || !recblocs.TryGetValue(kvp, out ch)) ch = 0;
                        // Listing mode writes "startNum\tstartName\tfollowerNum\tfollowerName\tnb"
                        // only when nb is above 0.
                        if (nb > 0 && ret < 0)
                            res.Append(blockToTest.getBlockNumber() + "\t" + blockToTest.name() + "\t" + kvp.getBlockNumber() + "\t" + kvp.name() + "\t" + nb + "\n");
                        else if (ret >= 0 && (nb > 0 || ch > 0))
                            ret += nb + ch;
                    }
                    else
                    {
                        // followers mode writes every follower, including the start block itself.
                        res.Append(blockToTest.getBlockNumber() + "\t" + blockToTest.name() + "\t" + kvp.getBlockNumber() + "\t" + kvp.name());
                        if (out_active)
                        {
                            res.Append("\t" + (kvp.isTerminal() ? 1 : 0));
                            bool first = true;
                            foreach (OutputNode o in outputsFound)
                            {
                                if (o.getBlock() == kvp)
                                {
                                    // A follower with several found outputs gets one line per
                                    // output, each repeating the four leading columns and the
                                    // terminal flag.
                                    if (!first)
                                        res.Append("\n" + blockToTest.getBlockNumber() + "\t" + blockToTest.name()
                                            + "\t" + kvp.getBlockNumber() + "\t" + kvp.name() + "\t" + (kvp.isTerminal() ? 1 : 0));
                                    res.Append("\t" + o.fullName() + "\t" + (_paramsHolder.getDataIds().outputCreateSubTiming(o) ? 1 : 0));
                                    first = false;
                                }
                            }
                        }
                        res.Append("\n");
                    }
                }
                // si l'option records est cochée
                if ((options & 1) == 1 && blockToTest.getNodes().TryGetValue("_cronref", out IFieldNode ir))
                {
                    // With option bit 1, the cron block referenced by _cronref contributes its
                    // _terminals value plus its record count.
                    string bName = PHU.asString(ir.getValue(ParamReturnType.ASOUTPUT));
                    if (bName == null) bName = string.Empty;
                    int terms = PHU.asInt(_paramsHolder.getValue(bName + "._terminals", ParamReturnType.ASOUTPUT), 0);
                    BlockNode bn2 = null;
                    _paramsHolder.getBlocks().TryGetValue(bName, out bn2);
                    int ch = 0;
                    if (recblocs == null || bn2 == null || !recblocs.TryGetValue(bn2, out ch)) ch = 0;
                    // Listing mode only; the third column is the cron reference and the fourth is
                    // left empty.
                    if ((terms += ch) > 0 && ret < 0)  // compte aussi les sorties d'enregistrements
                        res.Append(blockToTest.getBlockNumber() + "\t" + blockToTest.name() + "\t" + ir.getValue(ParamReturnType.ASOUTPUT) + "\t" + "\t" + terms + "\n");
                }
                if (ret >= 0)
                {
                    // Without bit 2, every start block gets a "num\tname\tcount" line; with bit 2
                    // the first start block's count is returned at once as a number.
                    if ((options & 2) == 0)
                    {
                        res.Append(blockToTest.getBlockNumber() + "\t" + blockToTest.name() + "\t" + ret + "\n");
                    }
                    else
                        return new ValueElement(ret);
                }
            }
            // Empty when no start block resolved.
            return new ValueElement(res.ToString());
            // terminaux = les blocs suiveurs à transmission async du block ou ayant ce block comme ref s'il est cron.
        }

        /// <summary>
        /// Fournit les valeurs calculées des paramètres spéciaux (état du device, versions, comptages...)
        /// </summary>
        public void ValueRequested(object sender, ModifiableParametersEventArgs e)
        {
            try
            {
                // Without a params holder no request is answered.
                if (_paramsHolder == null) return;
                string pname = e.getName();
                // Test de version de firmware : _V<maj>_<min> ou _VB<maj>_<min> (avant la version)
                if (pname.Length > 4 && pname[0] == '_' && pname[1] == 'V')
                {
                    // "_V3_12" tests firmware >= 3.12 and "_VB3_12" the opposite. The minor part
                    // is divided by 100, so "_V3_5" means 3.05.
                    if (Char.IsDigit(pname[2]) || pname[2] == 'B' && Char.IsDigit(pname[3]))
                    {
                        if (pname.LastIndexOf("_") > 1)
                        {
                            bool before = pname[2] == 'B';
                            decimal version = 0;
                            int v = 0;
                            // The minor part is the text after the first '_' past position 0. Text
                            // that does not parse ends the method without setting a value or
                            // trying other names.
                            if (!int.TryParse(pname.Substring(pname.IndexOf("_", 1) + 1), out v)) return;
                            version += (decimal)v / 100m;
                            // The major part lies between the 'V' (or 'B') and the last '_'; for
                            // "_VB3_12" that is "3".
                            if (!int.TryParse(pname.Substring(before ? 3 : 2, pname.LastIndexOf("_") - (before ? 3 : 2)), out v)) return;
                            version += v;
                            // The firmware revision is compared as a decimal, so 3.12 is exact.
                            double res = _device.getDeviceState().FirmwareRevision >= version ? 1.0 : 0.0;
                            // The "B" form inverts the result, so it answers 1 for firmware older
                            // than the version.
                            if (before) res = res == 1.0 ? 0.0 : 1.0;
                            e.setNewValue(res);
                            e.setCancel(true);
                            return;
                        }
                    }
                }
                if (pname == "V4")
                {
                    e.setNewValue(DeviceInformations.isV4(_device.getDeviceId()) ? 1.0 : 0.0);
                    e.setCancel(true);
                }
                else if (pname == "V3")
                {
                    e.setNewValue(DeviceInformations.isV3(_device.getDeviceId()) ? 1.0 : 0.0);
                    e.setCancel(true);
                }
                else if (pname == "V2")
                {
                    // V2 is the negation of the V3 test and does not consult V4.
                    e.setNewValue(DeviceInformations.isV3(_device.getDeviceId()) ? 0.0 : 1.0);
                    e.setCancel(true);
                }
                else if (pname == "F")
                {
                    e.setNewValue((double)_device.getDeviceState().FirmwareRevision);
                    e.setCancel(true);
                }
                else if (pname == "MB")
                {
                    e.setNewValue(_device.getDeviceState().FirmwareCardVersion);
                    e.setCancel(true);
                }
                else if (pname == "FT")
                {
                    e.setNewValue((double)_device.getDeviceState().FirmwareSoftwareType);
                    e.setCancel(true);
                }
                else if (pname == "SN")
                {
                    e.setNewValue(_device.getDeviceState().SerialNumber);
                    e.setCancel(true);
                }
                else if (pname == "Avelour_V")
                {
                    // The application version is read from the entry assembly's ProductVersion.
                    e.setNewValue(FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion);
                    e.setCancel(true);
                }
                else if (pname == "NOW")
                {
                    e.setNewValue(DateTime.Now);
                    e.setCancel(true);
                }
                else if (pname == "//uid")
                {
                    e.setNewValue(_device.getDeviceState().getSensorIdString(true));
                    e.setCancel(true);
                }
                else if (pname == "//state/rfpower")
                {
                    object rf;
                    // Both key spellings are tried. An int becomes a double and a string is kept;
                    // any other type sets no value, but the event is still cancelled.
                    if (_device.getDeviceState().toDictionary().TryGetValue("NetRFPower", out rf) || _device.getDeviceState().toDictionary().TryGetValue("_NetRFPower", out rf))
                    {
                        if (rf is int)
                            e.setNewValue((double)(int)rf);
                        else if (rf is string)
                            e.setNewValue((string)rf);
                        e.setCancel(true);
                    }
                }
                else if (pname.StartsWith("//card/") || pname.StartsWith("//periphLen/"))
                {  // Nombre de périphériques correspondant à la description
                    bool isId = false;
                    // //card/ and //periphLen/ both count peripherals; only the prefix length
                    // differs. A null result counts as 0.
                    int start = "//card/".Length;
                    if (pname.StartsWith("//periphLen/")) start = "//periphLen/".Length;
                    string[] descs = pname.Substring(start).Split(new char[] { ',' });
                    int[] ids = _device.getDeviceState().getPeriphIdsFromStringDesc(descs, 0, out isId);
                    e.setNewValue(ids != null ? ids.Length : 0.0);
                    e.setCancel(true);
                }
                else if (pname.StartsWith("//periph/"))
                {  // Identifiants des périphériques correspondant à la description
                    object val = null;
                    bool isId = false;
                    string[] descs = pname.Substring("//periph/".Length).Split(new char[] { ',' });
                    int[] ids = _device.getDeviceState().getPeriphIdsFromStringDesc(descs, 0, out isId);
                    if (ids == null) ids = new int[0];
                    // When resolved as an id, a value is set only for exactly one match; otherwise
                    // null is set. Non-id results become a comma list.
                    if (isId)
                    {
                        if (ids.Length == 1) val = (double)ids[0];
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < ids.Length; i++)
                        {
                            if (i > 0) sb.Append(",");
                            sb.Append(ids[i]);
                        }
                        val = sb.ToString();
                    }
                    e.setNewValue(val);
                    e.setCancel(true);
                }
                else if (pname.StartsWith("//periphName/"))
                {  // Nom traduit d'une carte à partir de son numéro
                    string periphName = pname.Substring("//periphName/".Length);
                    // A number with a known board becomes "<translated name> (n)"; any other text
                    // is returned unchanged.
                    int? num = StringUtilities.getIntValue(periphName);
                    if (num.HasValue)
                    {
                        IBoardInfos board = _device.getDeviceState().getBoards().getBoard(num.Value);
                        if (board != null)
                            periphName = board.getTranslatedName(num.Value).Translation + " (" + num.Value + ")";
                    }
                    e.setNewValue(periphName);
                    e.setCancel(true);
                }
                else if (pname.StartsWith("//interrupts/"))
                {  // Infos sur les interruptions : //interrupts/hi|lo/count|list|<num>[/sep]
                    object result = null;
                    string[] parts = pname.Substring("//interrupts/".Length).Split(new char[] { '/' });
                    List<KeyValuePair<string, IFieldNode>> interrupts = new List<KeyValuePair<string, IFieldNode>>();
                    // Collects every field, across all blocks, whose definition has an interrupt.
                    // The path is then read as hi|lo followed by count, list or an interrupt
                    // number.
                    if (parts != null && parts.Length != 0)
                    {
                        foreach (KeyValuePair<string, BlockNode> kvp in _paramsHolder.getBlocks())
                        {
                            foreach (IFieldNode fn in kvp.Value.getNodes().Values)
                            {
                                if (fn.getDefinition() != null && fn.getDefinition().hasInterrupt())
                                    interrupts.Add(new KeyValuePair<string, IFieldNode>(fn.fullName(), fn));
                            }
                        }
                        if (parts.Length >= 2)
                        {
                            // Any first segment other than "hi" selects the low commands.
                            bool hi = parts[0] == "hi";
                            if (parts[1] == "count")
                            {
                                int count = 0;
                                foreach (KeyValuePair<string, IFieldNode> kvp in interrupts)
                                {
                                    // An unset interruptIf counts as enabled. A field is counted
                                    // when it has a command for the chosen edge.
                                    bool? cond = kvp.Value.getParamValueBool(FBase.interruptIf);
                                    if (!cond.HasValue || cond.Value)
                                    {
                                        if (hi && kvp.Value.getParamValueString(FBase.interruptHiCmd) != null)
                                            count++;
                                        else if (!hi && kvp.Value.getParamValueString(FBase.interruptLoCmd) != null)
                                            count++;
                                    }
                                }
                                result = count;
                            }
                            else if (parts[1] == "list")
                            {
                                List<string> nums = new List<string>();
                                foreach (KeyValuePair<string, IFieldNode> kvp in interrupts)
                                {
                                    bool? cond = kvp.Value.getParamValueBool(FBase.interruptIf);
                                    if (!cond.HasValue || cond.Value)
                                    {
                                        // The interrupt number comes from the interruptNumber
                                        // parameter, or from the field's value when that is NaN.
                                        // Negative numbers and repeats are skipped.
                                        double num = kvp.Value.getParamValueDouble(FBase.interruptNumber);
                                        if (Double.IsNaN(num))
                                            num = FieldParamInfoBase.objectToDouble(kvp.Value.getValue(ParamReturnType.ASINOUT));
                                        string snum = num.ToString();
                                        if (num >= 0 && !nums.Contains(snum))
                                        {
                                            if (hi && kvp.Value.getParamValueString(FBase.interruptHiCmd) != null)
                                                nums.Add(snum);
                                            else if (!hi && kvp.Value.getParamValueString(FBase.interruptLoCmd) != null)
                                                nums.Add(snum);
                                        }
                                    }
                                }
                                // The numbers are sorted as strings, so "10" comes before "9".
                                nums.Sort();
                                result = String.Join(",", nums.ToArray());
                            }
                            else
                            {
                                string separator = ";";
                                // The optional third segment is the separator: "crln" means CRLF,
                                // and "count" returns the number of commands instead.
                                if (parts.Length > 2)
                                    separator = parts[2] == "crln" ? "\r\n" : parts[2];
                                int? number = StringUtilities.getIntValue(parts[1]);
                                if (number.HasValue)
                                {
                                    List<string> cmds = new List<string>();
                                    foreach (KeyValuePair<string, IFieldNode> kvp in interrupts)
                                    {
                                        // This branch reads interruptIf from the definition
                                        // (defaulting to true) rather than from the field's
                                        // parameter.
                                        if (kvp.Value.getDefinition().getb(FBase.interruptIf, true))
                                        {
                                            double num = kvp.Value.getParamValueDouble(FBase.interruptNumber);
                                            if (Double.IsNaN(num))
                                                num = FieldParamInfoBase.objectToDouble(kvp.Value.getValue(ParamReturnType.ASINOUT));
                                            if (num == number.Value)
                                            {
                                                string cmd = null;
                                                if (hi)
                                                    cmd = kvp.Value.getParamValueString(FBase.interruptHiCmd);
                                                else
                                                    cmd = kvp.Value.getParamValueString(FBase.interruptLoCmd);
                                                if (!String.IsNullOrEmpty(cmd)) cmds.Add(cmd);
                                            }
                                        }
                                    }
                                    // A non-numeric second segment leaves result null, and null is
                                    // still set.
                                    if (separator == "count")
                                        result = cmds.Count;
                                    else
                                        result = String.Join(separator, cmds.ToArray());
                                }
                            }
                        }
                    }
                    // Paths with fewer than two segments also set null and cancel.
                    e.setNewValue(result);
                    e.setCancel(true);
                }
                else if (pname.EndsWith("#interrupt"))
                {  // Numéro d'interruption de la carte référencée par le champ
                    // The field before '#' must hold a board number; an int is widened to double
                    // first. Anything else calls setCancel(false).
                    string field = pname.Substring(0, pname.IndexOf('#'));
                    object val = _paramsHolder.getValue(field, ParamReturnType.ASOUTPUT);
                    if (val is int) val = (double)(int)val;
                    if (val != null && val is double)
                    {
                        int irq = _device.getDeviceState().getBoards().getBoardInterrupt((int)(double)val);
                        e.setNewValue((double)irq);
                        e.setCancel(true);
                    }
                    else
                        e.setCancel(false);
                }
                else if (pname.EndsWith("#Funit") || pname.EndsWith("#unit") || pname.EndsWith("#unitConfig") || pname.EndsWith("#unitDisplay"))
                {  // Unité du type de donnée référencé par le champ
                    object funit = null;
                    string field = pname.Substring(0, pname.IndexOf('#'));
                    // The field's value is read as a datatype number, -1 when it is not one.
                    int dt = PHU.asInt(_paramsHolder.getValue(field, ParamReturnType.ASOUTPUT), -1);
                    if (pname.EndsWith("#Funit"))
                    {
                        // #Funit reads "field:unit" instead. A non-numeric value there is returned
                        // directly as text.
                        funit = _paramsHolder.getValue(field + ":unit", ParamReturnType.ASOUTPUT);
                        dt = PHU.asInt(funit, -1);
                        if (dt < 0 && funit != null)
                        {
                            e.setNewValue(funit.ToString());
                            e.setCancel(true);
                        }
                    }
                    // #unit and #Funit give the datatype's default abbreviation, or "" when it is
                    // dimensionless; #unitConfig and #unitDisplay ask UnitHelper, passing true
                    // only for #unitConfig.
                    if (dt >= 0)
                    {
                        DataTypeInfo dti = DataTypeManager.getDT(dt);
                        if (dti != null)
                        {
                            string unit = "";
                            if (dti.DefaultUnit != null && dti.DefaultUnit != Unit.Dimensionless)
                                unit = dti.DefaultUnit.Abbreviation;
                            // UnitHelper may be null, in which case the default abbreviation
                            // stays.
                            if (!pname.EndsWith("#unit") && !pname.EndsWith("#Funit"))
                            {
                                UnitHelper uh = UnitHelper.get(dt.ToString(), pname.EndsWith("#unitConfig"));
                                if (uh != null) unit = uh.getUserUnitString();
                            }
                            e.setNewValue(unit);
                            e.setCancel(true);
                        }
                        else
                            e.setCancel(false);
                    }
                    else if (funit == null)
                        e.setCancel(false);
                }
                else if (pname.Contains("#p="))
                {  // 1 si la valeur du champ fait partie des périphériques décrits
                    // For example "B1.card#p=3,4" answers 1.0 when B1.card's numeric value is one
                    // of the peripheral ids resolved from "3,4".
                    string field = pname.Substring(0, pname.IndexOf("#p="));
                    string periphs = pname.Substring(pname.IndexOf("#p=") + 3);
                    object val = _paramsHolder.getValue(field, ParamReturnType.ASINOUT);
                    if (val is int) val = (double)(int)val;
                    if (val != null && val is double)
                    {
                        bool isId;
                        // A null id list is treated as empty, so the answer is 0.0.
                        if (Array.IndexOf(_device.getDeviceState().getPeriphIdsFromStringDesc(periphs.Split(new char[] { ',' }), 0, out isId) ?? new int[0], (int)(double)val) >= 0)
                            e.setNewValue(1.0);
                        else
                            e.setNewValue(0.0);
                        e.setCancel(true);
                    }
                    else
                        e.setCancel(false);
                }
                else if (pname.StartsWith("//state/"))
                {
                    // "//state/rfpower" is matched earlier, so only the other state keys reach
                    // this branch. An unknown key leaves the event untouched.
                    object st;
                    if (_device.getDeviceState().toDictionary().TryGetValue(pname.Substring(8), out st))
                    {
                        e.setNewValue(st);
                        e.setCancel(true);
                    }
                }
                else if (pname.Equals("//adv"))
                {
                    // Answers the stored "//adv" extra value plus 1.
                    string adv = _paramsHolder.getExtraValue("//adv");
                    e.setNewValue(StringUtilities.getDoubleValue(adv) + 1.0);
                    e.setCancel(true);
                }
                else if (pname.Equals("//templateEdit"))
                {
                    e.setNewValue(_parent != null && _parent.getTemplateEdit() != null);
                    e.setCancel(true);
                }
                else if (pname.StartsWith("//use/"))
                {  // Nombre de blocs utilisant la ressource
                    string use = pname.Substring(6);
                    double count = 0;
                    // Every block's $block node is visited, and blocks whose template's use list
                    // contains the name are counted.
                    foreach (IFieldNode fn in _paramsHolder.getOptionNodes("**.$block"))
                    {
                        if (fn.getBlock().getTemplate().getUse() != null && Array.IndexOf(fn.getBlock().getTemplate().getUse(), use) >= 0)
                            count++;
                    }
                    e.setNewValue(count);
                    e.setCancel(true);
                }
                else if (pname.StartsWith("//provide/"))
                {  // Liste des blocs fournissant la sortie
                    string provided = pname.Substring(10);
                    List<string> names = new List<string>();
                    // Names of blocks whose template outputs include the name are joined with
                    // commas, in the order the nodes are returned.
                    foreach (IFieldNode fn in _paramsHolder.getOptionNodes("**.$block"))
                    {
                        if (fn.getBlock().getTemplate().getOutputs() != null && Array.IndexOf(fn.getBlock().getTemplate().getOutputs(), provided) >= 0)
                            names.Add(fn.getBlock().name());
                    }
                    e.setNewValue(String.Join(",", names.ToArray()));
                    e.setCancel(true);
                }
                else if (pname.EndsWith("#old") || pname.StartsWith("//old/"))
                {  // Valeur du paramètre dans la configuration chargée
                    // "B1.x#old" and "//old/B1.x" both name field B1.x. The event is cancelled
                    // only when a value was found.
                    string field = pname;
                    if (pname.EndsWith("#old"))
                        field = field.Substring(0, field.Length - 4);
                    else
                        field = field.Substring(6);
                    if (this == _device.getLoadedParams())
                        e.setNewValue(_paramsHolder.getValue(field, ParamReturnType.ASINOUT));
                    else if (_device.getLoadedParams() != null && _device.getLoadedParams().getTemplatedParams() != null)
                        e.setNewValue(_device.getLoadedParams().getTemplatedParams().getValue(field, true));
                    // A null from both sources leaves the event uncancelled.
                    if (e.getNewValue() != null)
                        e.setCancel(true);
                }
                else if (pname.StartsWith("//count/"))
                {  // Nombre de champs renseignés
                    // Counts fields with this name across blocks. Numbers count when non-zero,
                    // other values when they contain a letter or digit, so values 0, 2.5, " - "
                    // and "a" give 2.
                    int count = 0;
                    string field = pname.Substring(8);
                    foreach (IFieldNode fn in _paramsHolder.getOptionNodes("*." + field))
                    {
                        object val = fn.getValue(ParamReturnType.ASINOUT);
                        if (val is int) val = (double)(int)val;
                        if (val is double)
                        {
                            if ((double)val != 0) count++;
                        }
                        else if (val != null)
                        {
                            string s = val.ToString();
                            for (int i = 0; i < s.Length; i++)
                            {
                                if (Char.IsLetterOrDigit(s[i]))
                                {
                                    count++;
                                    break;
                                }
                            }
                        }
                    }
                    e.setNewValue((double)count);
                    e.setCancel(true);
                }
                else if (pname.StartsWith("//all/"))
                {  // Liste des valeurs d'un champ pour tous les blocs : //all/[options/]champ
                    // The last segment is the field; earlier segments are flags. For example
                    // "//all/q/sep;/name" gives quoted names joined by ';'.
                    string[] parts = pname.Substring("//all/".Length).Split(new char[] { '/' });
                    string field = parts[parts.Length - 1];
                    bool keepEmpty = false;
                    bool trim = false;
                    string separator = ",";
                    bool quote = false;
                    bool withBlock = false;
                    bool useDefault = true;
                    // "sepNL" and "sepTAB" are matched before the generic "sep<text>", which takes
                    // everything after "sep" as the separator.
                    for (int i = 0; i < parts.Length - 1; i++)
                    {
                        if (parts[i] == "q") quote = true;
                        if (parts[i] == "nodef") useDefault = false;
                        if (parts[i] == "trim") trim = true;
                        if (parts[i] == "empty") keepEmpty = true;
                        if (parts[i] == "block") withBlock = true;
                        if (parts[i] == "sepNL")
                            separator = "\n";
                        else if (parts[i] == "sepTAB")
                            separator = "\t";
                        else if (parts[i].StartsWith("sep"))
                            separator = parts[i].Substring(3);
                    }
                    // "**." collects the field from every block.
                    List<IFieldNode> nodes = _paramsHolder.getOptionNodes("**." + field);
                    List<string> values = new List<string>();
                    foreach (IFieldNode fn in nodes)
                    {
                        // "nodef" reads values without defaults.
                        object val = fn.getValue(useDefault ? ParamReturnType.ASINOUT : ParamReturnType.ASINOUT_NODEFAULT);
                        string sval = "";
                        // Doubles use the invariant culture and NaN becomes empty; booleans become
                        // "1" or "0".
                        if (val is double)
                            sval = Double.IsNaN((double)val) ? "" : ((double)val).ToString(CultureInfo.InvariantCulture);
                        else if (val is bool)
                            sval = (bool)val ? "1" : "0";
                        else if (val != null)
                            sval = val.ToString();
                        // Empty or blank values are dropped unless "empty" is set. "block"
                        // prefixes the block name and a tab inside the quotes.
                        if (keepEmpty || sval.Trim().Length > 0)
                            values.Add((quote ? "\"" : "") + (withBlock ? fn.getBlock().name() + "\t" : "") + (trim ? sval.Trim() : sval) + (quote ? "\"" : ""));
                    }
                    // Entries are sorted as whole strings after quoting and prefixing, so the
                    // block name drives the order when it is present.
                    values.Sort();
                    e.setNewValue(String.Join(separator, values.ToArray()));
                    e.setCancel(true);
                }
            }
            catch (Exception ex)
            {
                // Errors are traced with the parameter name and leave the event as the branch left
                // it.
                Trace.TraceError("Error on ValueRequested : '" + (e != null ? e.getName() : "") + "' : "
                    + ex + "\n" + ex.StackTrace);
            }
        }
    }
}
