using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.parser
{
    /// <summary>
    /// Provider aims to handle include file. It must not be instantiated more than once per include path.
    /// This provider handles automatically file recursively in directory TOP_PATH/include/ or included with
    /// "//#include " tag at the beginning of a line
    /// </summary>
    public class IncludeProvider
    {
        /// <summary>
        /// If set up, it will save all resulting .json files inside this path
        /// </summary>
        public static string SAVE_RESULT_TO = null;

        /// <summary>
        /// Always reload file even if they're already known by provider
        /// </summary>
        public static bool ALWAYS_RELOAD = false;

        private static Dictionary<string, IncludeProvider> _providers = new Dictionary<string, IncludeProvider>();

        private string _basePath;

        private Dictionary<string, IncludeFile> includes = new Dictionary<string, IncludeFile>();

        public static IncludeProvider getIncludeProvider(string basePath)
        {
            IncludeProvider provider;
            // Providers are cached per exact path string, so "a" and "a/" produce two separate
            // providers; a path that fails the checks below is not cached and is re-checked on
            // every call.
            if (!_providers.TryGetValue(basePath, out provider))
            {
                // Both the base folder and its "include" subfolder must exist, otherwise null is
                // returned rather than throwing, and callers must handle that.
                if (basePath == null || !Directory.Exists(basePath) || !Directory.Exists(Path.Combine(basePath,"include")))
                    return null;
                provider = new IncludeProvider(basePath);
                _providers[basePath] = provider;
            }
            return provider;
        }

        protected IncludeProvider(string basePath)
        {
            if (basePath == null || !Directory.Exists(basePath))
                return;
            // The path is normalised before it is stored, because include keys and saveResults
            // both strip this prefix by length.
            basePath = Path.GetFullPath(basePath);
            _basePath = basePath;
            foreach (var f in Directory.GetFiles(Path.Combine(basePath, "include"), "*", SearchOption.AllDirectories))
            {
                // Keys keep the separator after the base path, e.g. base "C:\t" and file
                // "C:\t\include\a.json" give key "\include\a.json"; an include line only reuses
                // this entry if it names the file in exactly that form.
                includes[f.Substring(basePath.Length)] = new IncludeFile(f);
            }
        }

        protected void saveResults(string path, string content)
        {
            try
            {
                if (string.IsNullOrEmpty(SAVE_RESULT_TO) || !Directory.Exists(SAVE_RESULT_TO))
                    return;
                var f = Path.GetFileName(path);
                // Files under the base folder keep their relative layout in the save folder; any
                // other file is saved flat under its file name only.
                if (path.StartsWith(_basePath))
                {
                    f = path.Substring(_basePath.Length);
                }
                // The leading separator is dropped so that Path.Combine does not treat the
                // remainder as rooted and discard SAVE_RESULT_TO.
                if (f.StartsWith("\\") || f.StartsWith("/") )
                    f = f.Substring(1);

                path = Path.Combine(SAVE_RESULT_TO, f);

                // Any IO failure while saving is swallowed, so a save problem never stops
                // treatFile from returning its content.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, content);
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Reads the given file and replaces its include tags with the output of the related include files
        /// </summary>
        /// <param name="path">Path of base file . Partial path of include file will be based on it</param>
        /// <returns></returns>
        public string treatFile(string path)
        {
            //used to delete leftover comma that will be potentially created
            bool canHaveJson = false;

            //if for some reason, there is more than one include per line
            List<Triplet<int, int, IncludeFile>> startEndIndexes = new List<Triplet<int, int, IncludeFile>>();


            string content = File.ReadAllText(path);
            // Comma repair only runs when the extension contains "json", so ".json" and ".jsonc"
            // both qualify.
            if (Path.GetExtension(path).Contains("json"))
                canHaveJson = true;
            int bi = 0;
            // This first search requires the trailing space, while the loop below searches without
            // it; doInclude always strips the full "//#include " length.
            var ic = content.IndexOf("//#include ");

            // if no include, return original content
            if (ic < 0)
                return content;

            StringBuilder sb = new StringBuilder();
            while (ic >= 0)
            {
                // Copies the text between the previous include line and this one; each include
                // line itself, including its newline, is replaced by the included output.
                if (ic - bi > 0)
                {
                    sb.Append(content.Substring(bi, ic - bi));
                }
                bi = content.IndexOf('\n', ic + 1);
                if (bi < 0) //last  - happens when last line is //#include ...
                    bi = content.Length;
                var includeLine = content.Substring(ic, bi - ic);
                // Steps past the newline; when the include is the last line this makes bi equal
                // Length + 1, and the tail append below is then skipped because ic - bi is
                // negative.
                bi++;
                doInclude(includeLine, sb, path, startEndIndexes);
                ic = content.IndexOf("//#include", Math.Min(bi, content.Length));
            }
            ic = content.Length;
            if (ic - bi > 0)
            {
                sb.Append(content.Substring(bi, ic - bi));
            }
            if (canHaveJson)
            {
                // Each comma that is removed or inserted shifts every later recorded index by one,
                // so the running offset is applied to all later ranges. Ranges are processed in
                // the order they were recorded.
                var correctionIndex = 0;
                for (int i = 0; i < startEndIndexes.Count; i++)
                {
                    // Looks at the characters just before and just after the start of the inserted
                    // text, e.g. "[1, <inc>]" compared with "{<inc>".
                    var startComma = getLastMeaningCharacter(sb, startEndIndexes[i].Key - 1 + correctionIndex);
                    var endComma = getNextMeaningCharacter(sb, startEndIndexes[i].Key + correctionIndex);
                    //remove previous comma
                    if (startComma.Key == ',')
                    {
                        // A comma followed by a closer, another comma or a colon would be invalid
                        // JSON, so it is removed.
                        if (endComma.Key == ']' || endComma.Key == '}' || endComma.Key==',' || endComma.Key==':')
                        {
                            sb.Remove(startComma.Value, 1);
                            //update correction
                            correctionIndex--;
                        }
                    }
                    //add comma
                    else if (startComma.Value >= 0 && startComma.Key != '{' && startComma.Key != '[' && endComma.Key!=']' && endComma.Key!='}' && endComma.Key!=',' && endComma.Key!=':')
                    {
                        sb.Insert(startComma.Value + 1, ',');
                        //update correction
                        correctionIndex++;
                    }


                    //end of included block
                    startComma = getLastMeaningCharacter(sb, startEndIndexes[i].Value1 - 1 + correctionIndex);
                    // The same repair is done at the end boundary: the last character inside the
                    // block is compared with the first character after it.
                    endComma = getNextMeaningCharacter(sb, startEndIndexes[i].Value1 + correctionIndex);

                    //remove previous comma
                    if (startComma.Key == ',')
                    {
                        if ( endComma.Key == ']' || endComma.Key == '}' || endComma.Key == ',' || endComma.Key == ':')
                        {
                            sb.Remove(startComma.Value, 1);
                            //update correction
                            correctionIndex--;
                        }
                    }
                    //add comma
                    else if (startComma.Value >= 0 && endComma.Value >= 0 && startComma.Key != '{' && startComma.Key != '[' && endComma.Key != ']' && endComma.Key != '}' && endComma.Key != ',' && endComma.Key != ':')
                    {
                        // At the end boundary the comma goes right before the next meaningful
                        // character, not directly after the block.
                        sb.Insert(endComma.Value, ',');
                        //update correction
                        correctionIndex++;
                    }


                }
            }
            content = sb.ToString();
            saveResults(path, content);
            return content;
        }

        //used only for treatFile
        private KeyValuePair<char, int> emptyChar = new KeyValuePair<char, int>('\0', -1);

        /// <summary>
        /// basic method to get last meaningful char in a string.
        /// Meaningful means not white space according to char.IsWhiteSpace
        /// </summary>
        /// <param name="content"></param>
        /// <param name="startAt"></param>
        /// <returns></returns>
        public KeyValuePair<char, int> getLastMeaningCharacter(StringBuilder content, int startAt)
        {
            // Index 0 is never examined because the loop needs startAt > 0, so a meaningful
            // character at position 0 gives emptyChar with index -1.
            while (startAt > 0)
            {
                var ch = content[startAt--];
                if (!char.IsWhiteSpace(ch))
                {
                    // startAt has already been decremented, so +1 gives back the index of the
                    // character that was returned.
                    return new KeyValuePair<char, int>(ch, startAt+1);
                }
            }
            return emptyChar;
                
        }
        /// <summary>
        /// basic method to get next meaningful char in a string.
        /// Meaningful means not white space according to char.IsWhiteSpace
        /// </summary>
        /// <param name="content"></param>
        /// <param name="startAt"></param>
        /// <returns></returns>
        public KeyValuePair<char, int> getNextMeaningCharacter(StringBuilder content, int startAt)
        {
            while (startAt < content.Length)
            {
                var ch = content[startAt++];
                if (!char.IsWhiteSpace(ch))
                {
                    return new KeyValuePair<char, int>(ch, startAt-1);
                }
            }
            return emptyChar;

        }

        #region Include

        public void doInclude(string includeLine, StringBuilder sbContent, string originalFilePath, List<Triplet<int, int, IncludeFile>> startEndIndexes)
        {
            // The line can still contain a trailing "\r" from a CRLF file; Trim removes it along
            // with any other whitespace.
            includeLine = includeLine.Substring("//#include ".Length).Trim();

            // The path is the text up to the first space, so include paths cannot contain spaces;
            // everything after it is the parameter JSON.
            int spaceIndex = includeLine.IndexOf(' ');
            if (spaceIndex < 0)
                spaceIndex = includeLine.Length;

            string path = includeLine.Substring(0, spaceIndex);

            string parameters = "";
            if (spaceIndex + 1 < includeLine.Length)
                parameters = includeLine.Substring(spaceIndex + 1).Trim();
            
            IncludeFile file = null;
            // The first lookup uses the path as written. After resolving, a second lookup uses the
            // full path, so the same file reached through different spellings is parsed only once,
            // unless ALWAYS_RELOAD is set.
            if (ALWAYS_RELOAD || !includes.TryGetValue(path, out file))
            {
                var givenPath = path;
                path = getLocalIncludePath(path, originalFilePath);
                if (path == null)
                    throw new ArgumentException("Include file " + givenPath + " does not exists");


                if (ALWAYS_RELOAD || !includes.TryGetValue(path, out file))
                    includes[path] = file = new IncludeFile(path);
            }
            //multiple file calls with different parameters
            if (parameters.Length > 0)
            {
                if (parameters.StartsWith("["))
                {
                    // Each object in the array prints the whole file once with its own context,
                    // and each non-empty output is recorded as a separate range for comma repair.
                    var array = JArray.Parse(parameters);
                    foreach(var item in array.Children())
                    {
                        int start = sbContent.Length;
                        if (item is JObject o)
                        {
                            var context = new DictionaryContext();
                            setParameters(o, context);
                            file.print(sbContent, context);
                            // Output that adds nothing is not recorded, so empty includes never
                            // trigger comma insertion.
                            if (sbContent.Length > start)
                            {
                                startEndIndexes.Add(new Triplet<int, int, IncludeFile>(start, sbContent.Length, file));
                            }
                        }
                        else
                        {
                            throw new ArgumentException("Parameters array must only contains of Json objects {...} : " + parameters);
                        }
                    }
                }
                else if (parameters.StartsWith("{"))
                {
                    int start = sbContent.Length;
                    file.print(sbContent, this.interpretParameters(parameters));
                    if (sbContent.Length > start)
                    {
                        startEndIndexes.Add(new Triplet<int, int, IncludeFile>(start, sbContent.Length, file));
                    }
                }
                else
                {
                    throw new ArgumentException("Parameters must be Json objects {...} or Json array of json objects : " + parameters);
                }
            }
            else
            {
                var start = sbContent.Length;
                file.print(sbContent, new DictionaryContext());
                if (sbContent.Length > start)
                {
                    startEndIndexes.Add(new Triplet<int, int, IncludeFile>(start, sbContent.Length, file));
                }
            }
        }

        /// <summary>
        /// Ensure that in include path, file resulting path is effectively local
        /// This method is used for local file only : meaning the path is in the same directory as the original file.
        /// This method always consider the file to be in TOP_PATH/include directory
        /// but also with path './...'
        /// </summary>
        /// <param name="givenPath"></param>
        /// <param name="originalFilePath"></param>
        /// <returns>path itself or null if not correspondign to local directory</returns>
        public string getLocalIncludePath(string givenPath, string originalFilePath)
        {
            // A "."-relative path is resolved against the including file's folder first, then
            // falls back to the include folder.
            if (givenPath.StartsWith("."))
            {
                var fp = Path.Combine(Path.GetDirectoryName(originalFilePath), givenPath);
                if (File.Exists(fp))
                    return Path.GetFullPath(fp);
                //attach file to current directory
                fp = Path.Combine(Path.Combine(_basePath, "include"), givenPath);
                if (File.Exists(fp))
                    return Path.GetFullPath(fp);
                else
                    return null;
            }
            else
            {
                var fp = Path.Combine(Path.Combine(_basePath, "include"), givenPath);
                if (File.Exists(fp))
                    return Path.GetFullPath(fp);
                else
                    return null;
            }
        }

        private static MathParser _parser = MathParser.createDefaultInfixParser();

        public IContext interpretParameters(string parameters)
        {
            
            var context = new DictionaryContext();
            var obj = JObject.Parse(parameters);
            setParameters(obj, context);
            return context;
        }
        public IContext setParameters(JObject parameters, DictionaryContext context)
        {
            var dic = context.dic;
            foreach (var o in parameters.Properties())
            {
                // Integers fall through to the last branch and are stored as strings, while JSON
                // floats are stored as double.
                if (o.Value.Type== JTokenType.String)
                {
                    dic.set(o.Name, o.Value.Value<string>());
                    continue;
                }
                if (o.Value.Type == JTokenType.Boolean)
                {
                    dic.set(o.Name, o.Value.Value<bool>());
                    continue;
                }
                if (o.Value.Type == JTokenType.Float)
                {
                    dic.set(o.Name, o.Value.Value<double>());
                    continue;
                }
                // A null value removes the name, so in templates it behaves as if the parameter
                // had not been given.
                if (o.Value.Type == JTokenType.Null || o.Value.Type == JTokenType.Undefined || o.Value.Type == JTokenType.None)
                {
                    dic.del(o.Name);
                    continue;
                }
                // Arrays, objects and integers are stored as their JSON text.
                dic.set(o.Name, o.Value.ToString());
            }
            return context;
        }
        #endregion Include

        #region Inner Class
        /// <summary>
        /// Interface that should be used for any name
        /// </summary>
        public interface IncludeBlock
        {
            /// <summary>
            /// Method that will be used to write result for this purpose
            /// </summary>
            /// <param name="sb"></param>
            /// <param name="context"></param>
            /// <returns></returns>
            bool print(StringBuilder sb, IContext context);
        }
        /// <summary>
        /// class reprensenting a include file. Saves time by loading the pattern once
        /// </summary>
        public class IncludeFile
        {
            private string _path;


            private char startC = '[';//[
            private char endC = ']';//]
            private char valueC = '%';//%]
            private char logivalC = '&';//&]
            private char calcvalC = '$';//$]


            public IncludeFile(string path)
            {
                _path = path;
                parse(path);
            }

            private List<IncludeBlock> _blocks = new List<IncludeBlock>();

            /// <summary>
            /// Will print the file in the output content inside a specific context
            /// </summary>
            /// <param name="sb">output content</param>
            /// <param name="context">context used to aggregate data while parsing file</param>
            /// <returns>true if at least something has be written, false if not</returns>
            public bool print(StringBuilder sb, IContext context)
            {
                bool hasPrinted = false;
                if (sb == null)
                    sb = new StringBuilder();
                for (int i = 0; i < _blocks.Count; i++)
                {
                    hasPrinted |= _blocks[i].print(sb, context);
                }
                return hasPrinted;
            }

            /// <summary>
            /// Main method, parsing the given file to find include blocks
            /// </summary>
            /// <param name="path"></param>
            public void parse(string path)
            {
                // The appended newline makes sure a trailing "///" comment is terminated, and it
                // also gives the end-of-block scans one character of slack.
                string content = File.ReadAllText(path)+"\n";
                string parameter = string.Empty;
                _blocks.Clear();
                int cIndex = 0;
                // This holds the last two characters read, most recent first: chars[0] is the
                // previous character and chars[1] the one before it.
                char[] chars = new char[2];
                LogicalBlock currentBlock = null;

                for (int i = 0; i < content.Length; i++)
                {
                    // Three slashes start a line comment that is dropped from the output together
                    // with the blank lines after it. Its text is collected into parameter, which
                    // is not used afterwards.
                    if (content[i] == '/' && chars[0] == '/' && chars[1] == '/')
                    {
                        //first create the string and add it to the related blocks
                        createString(i - 1, cIndex, content, currentBlock);
                        // skip comment
                        while (i++ < content.Length - 1 && content[i] != '\n') ;
                        //skip all empty lines
                        while (i++ < content.Length - 1 && (content[i] == '\n' || content[i] == '\r')) ;

                        chars = new char[2];
                        if (parameter.Length > 0 && !parameter.EndsWith("\n") && !parameter.EndsWith("\r"))
                            parameter += "\n";
                        // The text collected starts three characters after cIndex, the previous
                        // segment start, so it includes template text as well as the comment
                        // itself.
                        parameter += content.Substring(cIndex + 3, i - cIndex - 3);
                        cIndex = i;
                        i--;
                        continue;
                    }
                    if (content[i] == '*' && chars[0] == '*' && chars[1] == '/')
                    {
                        //first create the string and add it to the related blocks
                        createString(i - 1, cIndex, content, currentBlock);
                        // skip comment
                        var c = 0;
                        while (c < 3 && i++ < content.Length)
                        {
                            if (content[i] == '*' && c < 2)
                                c++;
                            if (c >= 2 && content[i] == '/')
                                c++;

                        }

                        chars = new char[2];
                        if (parameter.Length > 0 && !parameter.EndsWith("\n") && !parameter.EndsWith("\r"))
                            parameter += "\n";
                        parameter += content.Substring(cIndex + 3, i - cIndex - 5);
                        cIndex = i + 1;
                        i--;
                        continue;
                    }
                    // "[%" opens a value block. The scan stops at the next "%]", and the text
                    // between them becomes the value name.
                    if (chars[0] == startC && content[i] == valueC)
                    {
                        createString(i, cIndex, content, currentBlock);
                        cIndex = i+1;
                        while (i++ < content.Length - 1 && (content[i] != valueC || content[i + 1] != endC)) ;
                        i++;
                        // The scan stops at Length - 1, so i reaches at most Length after i++, and
                        // this check never fires; an unclosed block becomes a value holding the
                        // rest of the file.
                        if(i>content.Length)
                        {
                            throw new ParsingException("VALUE",cIndex, i, MathParser.ParsingMoment.Operator, ParsingException.ParsingErrorType.EndBlock,null);
                        }
                        createValue(i, cIndex, content, currentBlock);

                        cIndex = i+1;
                        chars = new char[2];
                        continue;
                    }

                    if (chars[0] == startC && content[i] == logivalC)
                    {
                        createString(i, cIndex, content, currentBlock);
                        cIndex = i+1;
                        while (i++ < content.Length - 1 && (content[i] != logivalC || content[i + 1] != endC)) ;
                        i++;
                        if (i > content.Length)
                        {
                            throw new ParsingException("LOGICAL", cIndex, i, MathParser.ParsingMoment.Operator, ParsingException.ParsingErrorType.EndBlock, null);
                        }
                        // Logical tags change the current nesting; everything parsed afterwards is
                        // attached to the block this call returns.
                        currentBlock = createLogical(i, cIndex, content, currentBlock);
                        
                        cIndex = i+1;
                        chars = new char[2];
                        continue;
                    }

                    if (chars[0] == startC && content[i] == calcvalC)
                    {
                        createString(i, cIndex, content, currentBlock);
                        cIndex = i + 1;
                        while (i++ < content.Length - 1 && (content[i] != calcvalC || content[i + 1] != endC)) ;
                        i++;
                        if(i>content.Length)
                        {
                            throw new ParsingException("CALC", cIndex, i, MathParser.ParsingMoment.Operator, ParsingException.ParsingErrorType.EndBlock, null);
                        }
                        createCalc(i, cIndex, content, currentBlock);

                        cIndex = i + 1;
                        chars = new char[2];
                        continue;
                        
                    }



                    // Shifts the previous character into slot 1 before the current character is
                    // stored in slot 0.
                    for (int j = 1; j < chars.Length; j++)
                    {
                        chars[j] = chars[j - 1];
                    }
                    chars[0] = content[i];
                }

                // An if/elif/else that is still open at end of file is reported as an error named
                // after the type of the block.
                if (currentBlock != null)
                {
                    throw new ParsingException(currentBlock.GetType().Name, cIndex, content.Length, MathParser.ParsingMoment.Operator,ParsingException.ParsingErrorType.EndBlock, null);
                }

                createString(content.Length + 1, cIndex, content, currentBlock);
                
            }
            /// <summary>
            /// Only used by parse
            /// </summary>
            /// <param name="i"></param>
            /// <param name="currentI"></param>
            /// <param name="content"></param>
            /// <param name="currentBlock"></param>
            protected bool createString(int i, int currentI, string content, LogicalBlock currentBlock)
            {
                // The length is i - 1 - currentI, so i points one past the last character to keep.
                // For example, currentI 0 and i 5 keep 4 characters.
                if (i - 2 - (currentI) + 1 > 0)
                {
                    IncludeBlock block = new StringBlock(content.Substring(currentI, i - 2 - (currentI) + 1));
                    if (currentBlock != null)
                        currentBlock.add(block);
                    else
                        _blocks.Add(block);
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Only used by parse
            /// </summary>
            /// <param name="i"></param>
            /// <param name="currentI"></param>
            /// <param name="content"></param>
            /// <param name="currentBlock"></param>
            protected bool createValue(int i, int currentI, string content, LogicalBlock currentBlock)
            {
                if (i - 2 - (currentI) + 1 > 0)
                {
                    IncludeBlock block = new ValueBlock(content.Substring(currentI, i - 2 - (currentI) + 1));
                    if (currentBlock != null)
                        currentBlock.add(block);
                    else
                        _blocks.Add(block);
                    return true;

                }
                return false;
            }
            /// <summary>
            /// Only used by parse
            /// </summary>
            /// <param name="i"></param>
            /// <param name="currentI"></param>
            /// <param name="content"></param>
            /// <param name="currentBlock"></param>
            protected bool createCalc(int i, int currentI, string content, LogicalBlock currentBlock)
            {
                if (i - 2 - (currentI) + 1 > 0)
                {
                    IncludeBlock block = new CalcBlock(content.Substring(currentI, i - 2 - (currentI) + 1));
                    if (currentBlock != null)
                        currentBlock.add(block);
                    else
                        _blocks.Add(block);
                    return true;

                }
                return false;
            }
            /// <summary>
            /// Only used by parse
            /// </summary>
            /// <param name="i"></param>
            /// <param name="currentI"></param>
            /// <param name="content"></param>
            /// <param name="currentBlock"></param>
            protected LogicalBlock createLogical(int i, int currentI, string content, LogicalBlock currentBlock)
            {
                if (i - 2 - (currentI) + 1 > 0)
                {
                    var lcontent = content.Substring(currentI, i - 2 - (currentI) + 1);

                    //split operator and condition
                    int indexSpace = lcontent.IndexOf(' ');
                    // The tag needs a word and then a space, e.g. "fi " or "else ". A missing
                    // space or a one-character word returns null, which also resets the current
                    // nesting to the top level.
                    if (indexSpace < 2)
                    {
                        return null;
                    }
                    var op = lcontent.Substring(0, indexSpace);
                    lcontent = lcontent.Substring(indexSpace + 1);

                    // "fi" closes the current block. For elif and else this climbs past the owning
                    // if to that if's parent.
                    if (currentBlock != null && currentBlock.isEnding(op))
                    {
                        return currentBlock.ended();
                    }
                    LogicalBlock block = IncludeProvider.LogicalBlock.create(op, lcontent, currentBlock);
                    if (block == null)
                        throw new ParsingException(op,currentI, i, MathParser.ParsingMoment.Operator, ParsingException.ParsingErrorType.UnknowOperator,null);
                    if (currentBlock != null)
                    {
                        // The if or elif that receives the new block decides where it goes; a null
                        // result means an elif or else was not allowed there.
                        block = currentBlock.add(block);
                        if (block == null)
                        {
                            throw new ParsingException(op,currentI, i, MathParser.ParsingMoment.Operator, ParsingException.ParsingErrorType.MissingParameters, null);
                        }
                        return block;
                    }
                    else
                    {
                        _blocks.Add(block);
                        return block;
                    }

                }
                return null;
            }


        }


        /// <summary>
        /// Block holding plain text that is copied as is into the output
        /// </summary>
        public class StringBlock : IncludeBlock
        {
            private string _content;
            public StringBlock(string s)
            {
                _content = s;
            }

            /// <summary>
            /// Just copy content of String in output 
            /// </summary>
            /// <param name="sb"></param>
            /// <param name="context"></param>
            /// <returns>true</returns>
            public bool print(StringBuilder sb, IContext context)
            {
                sb.Append(_content);
                return true;
            }

            public override string ToString() {
                return _content;
            }
        }

        /// <summary>
        /// Block for [% PARAM_NAME %] : it will try find a corresponding value in the context
        /// If present in context, it will write its value otherwise it will check if there is a default value available ([% PARAM_NAME?DEFAULT %])
        /// </summary>
        public class ValueBlock : IncludeBlock
        {

            private string _valueName;
            private string _defaultValue = string.Empty;
            public ValueBlock(string s)
            {
                _valueName = s;
                // The split is at the first "?"; a "?" at position 0 is part of the name, and an
                // empty default means nothing is printed.
                var i = s.IndexOf('?');
                if (i>0)
                {
                    _defaultValue = s.Substring(i + 1);
                    _valueName=s.Substring(0, i);
                }
            }

            /// <summary>
            /// Write the value inside output.
            /// If not present write default value
            /// If no default value return false
            /// </summary>
            /// <param name="sb"></param>
            /// <param name="context"></param>
            /// <returns>true if data has been written, false otherwise</returns>
            public bool print(StringBuilder sb, IContext context)
            {
                if (context.hasValue(_valueName))
                {
                    // Context values are written through their own string conversion, which is
                    // given the context.
                    sb.Append(context.getValue(_valueName).getStringValue(context));
                    return true;
                }
                if (_defaultValue.Length > 0)
                {
                    sb.Append(_defaultValue);
                    return true;
                }
                else
                    return false;
            }

            public override string ToString()
            {
                return "[%" + _valueName + ((_defaultValue.Length > 0) ? ("?" + _defaultValue) : "") + "%]";
            }
        }

        /// <summary>
        /// Class that can handle basic mathematical stuff ([$ expression $]). The expression is evaluated within the context
        /// </summary>
        public class CalcBlock : IncludeBlock
        {
            private string _calcString;
            private MathElement _calc;
            public CalcBlock(string s)
            {
                _calcString = s;
                if (_calcString != null)
                {
                    // The expression is parsed once when the template is loaded and evaluated on
                    // every print.
                    _calc = _parser.parseInfix(_calcString, 0);
                }
            }

            /// <summary>
            /// Write the result of the calculation inside output.
            /// If there is no calculation return false
            /// </summary>
            /// <param name="sb"></param>
            /// <param name="context"></param>
            /// <returns>true if data has been written, false otherwise</returns>
            public bool print(StringBuilder sb, IContext context)
            {
                if (_calc != null)
                {
                    sb.Append(_calc.getStringValue(context));
                    return true;
                }
                else
                    return false;
            }

            public override string ToString()
            {
                return "[$"+_calcString+"$]";
            }
        }


        /// <summary>
        /// If this line corresponds to an inline math if (and so present a condition)
        /// then all following line will be apply as part of the block
        /// until [&amp;fi &amp;] is met
        /// Example : [&amp;if Param1==5&amp;] line1 [&amp;else &amp;] line2 [&amp;fi &amp;] 
        /// </summary>
        public abstract class LogicalBlock : IncludeBlock
        {
            protected LogicalBlock _parent;

            protected List<IncludeBlock> _innerBlocks = new List<IncludeBlock>();
            public static LogicalBlock create(string type, string s, LogicalBlock parent)
            {
                LogicalBlock block = null;
                if (type == IfBlock.TYPE)
                {
                    block = new IfBlock(s, parent);
                }
                else if (type == ElifBlock.TYPE)
                {
                    block = new ElifBlock(s, parent);
                }
                else if (type == ElseBlock.TYPE)
                {
                    block = new ElseBlock(parent);
                }
                return block;
            }

            public LogicalBlock(LogicalBlock parent)
            {
                _parent = parent;
            }

            /// <summary>
            /// Tells whether the given operator closes this block
            /// </summary>
            /// <returns>true if the block is ending</returns>
            public abstract bool isEnding(string s);
            public LogicalBlock parent()
            {
                return _parent;
            }
            /// <summary>
            /// Called when logical if block is closing, request to close block and to return to parent
            /// </summary>
            /// <returns></returns>
            public abstract LogicalBlock ended();
            /// <summary>
            /// Logic_if and all its children must override this method and return the right kind of logical block to create...
            /// LogicIf can be closed by :
            /// - ending actual block (like LogicIf)
            /// - add another block : Elif, Else(...)
            /// - add any other type of bloc if this one  not having been closed yet
            /// </summary>
            /// <param name="b"></param>
            /// <returns></returns>
            public abstract LogicalBlock add(IncludeBlock b);

            /// <summary>
            /// Prints the result of this block if valid and inner blocks
            /// </summary>
            /// <param name="sb"></param>
            /// <param name="context"></param>
            /// <returns></returns>
            public virtual bool print(StringBuilder sb, IContext context)
            {
                bool hasPrinted = false;
                for (int i = 0; i < _innerBlocks.Count; i++)
                {
                    hasPrinted |= _innerBlocks[i].print(sb, context);
                }
                return hasPrinted;
            }
        }



        /// <summary>
        ///  Represents a block base system for all logical block : IfBlock should inherit from it but not Else, ElseIf ...
        /// </summary>
        public abstract class BaseIfBlock : LogicalBlock
        {

            protected string _cond;
            protected MathElement _realCond;

            

            public BaseIfBlock(string cond, LogicalBlock parent) : base(parent)
            {
                _cond = cond;
                if (_cond != null)
                {
                    _realCond = _parser.parseInfix(_cond,0);
                }
            }
            /// <summary>
            /// Ending symbol is : [&amp;fi &amp;]
            /// </summary>
            /// <param name="s"></param>
            /// <returns></returns>
            public override bool isEnding(string s)
            {
                // Only the first word of the tag is compared, so "fi" must be followed by a space
                // inside the tag, as in "[&fi &]".
                return s.Trim().Equals("fi");
            }
            /// <summary>
            /// Get true only if condition is met, hence if block do apply, false otherwise.
            /// </summary>
            /// <param name="context"></param>
            /// <returns></returns>
            public bool test(IContext context)
            {
                if (_realCond == null)
                    return true;
                return _realCond.getBoolValue(context);
            }
        }

        /// <summary>
        ///  Represent a block for Elif corresponding to "[&amp;elif Param1==1&amp;]"
        /// </summary>
        public class ElifBlock : BaseIfBlock
        {
            /// <summary>
            /// Only used for null reference error checking
            /// </summary>
            public static string TYPE = "elif";
            public ElifBlock(string cond, LogicalBlock parent) : base(cond, parent)
            {

            }

            /// <summary>
            /// Elif closing indirectly close the parent block
            /// </summary>
            /// <returns></returns>
            public override LogicalBlock ended()
            {
                // "fi" seen inside an elif closes the owning if, so the stack returns to the if's
                // parent.
                return _parent.parent();
            }
            /// <summary>
            /// Special behavior for those for building, only if and single inner block is accepted
            /// </summary>
            /// <param name="b"></param>
            /// <returns></returns>
            public override LogicalBlock add(IncludeBlock b)
            {
                // An elif or else that follows an elif is attached to the owning if, so the
                // branches stay siblings instead of nesting.
                if (b is ElifBlock)
                {
                    ((ElifBlock)b)._parent = _parent;
                    _parent.add(b); //keep it as one block
                    return (LogicalBlock)b;
                }
                if (b is ElseBlock)
                {
                    b = new ElseBlock(_parent);
                    _parent.add(b); //keep it as one block
                    return (LogicalBlock)b;
                }
                this._innerBlocks.Add(b);
                if (b is LogicalBlock)
                    return (LogicalBlock)b;
                return this;
            }
            /// <summary>
            /// In this case, write only if the condition is met
            /// </summary>
            /// <param name="sb"></param>
            /// <param name="context"></param>
            /// <returns></returns>
            public override bool print(StringBuilder sb, IContext context)
            {
                return test(context) && base.print(sb, context);
            }
            public override string ToString()
            {
                return "[&elif " + _cond + "&]";
            }
        }
        /// <summary>
        ///  Represent a block for Else corresponding to "[&amp;else &amp;]"
        /// </summary>
        public class ElseBlock : LogicalBlock
        {
            public static string TYPE = "else";
            public ElseBlock(LogicalBlock parent) : base(parent)
            {

            }

            /// <summary>
            /// Ending this block indirect ending parent block
            /// </summary>
            /// <returns></returns>
            public override LogicalBlock ended()
            {
                return _parent.parent();
            }
            /// <summary>
            /// Ending symbol is : [&amp;fi &amp;]
            /// </summary>
            /// <param name="s"></param>
            /// <returns></returns>
            public override bool isEnding(string s)
            {
                return s.Trim().Equals("fi");
            }
            /// <summary>
            ///  If nothing else has been called yet, any block will be considered as a child of the if
            /// </summary>
            /// <param name="b"></param>
            /// <returns></returns>
            public override LogicalBlock add(IncludeBlock b)
            {
                if (b is ElifBlock)
                {
                    // No elif or else may follow an else; null makes the caller throw
                    // MissingParameters.
                    return null;
                }
                if (b is ElseBlock)
                {
                    return null;
                }

                this._innerBlocks.Add(b);
                if (b is LogicalBlock)
                    return (LogicalBlock)b;
                return this;
            }
            public override string ToString()
            {
                return "[&else&]" ;
            }
        }

        /// <summary>
        /// Represents a basic LOGIC_IF [&amp;if cond_expression &amp;] ... [&amp;fi &amp;]
        /// This class manages includes writing into output. It takes into account the condition to print or not print the content
        /// 
        /// A logic_If can firstly hold blocks included directly between if declaration and fondingTag fi
        /// --- or 
        /// opposedly it can hold only elif or elses blocks
        /// </summary>
        public class IfBlock : BaseIfBlock
        {
            public static string TYPE = "if";

            /// <summary>
            /// Case where if is closed by else block. When class method add is called "else" block will fell here
            /// </summary>
            private ElseBlock _elseBlock=null;
            /// <summary>
            /// Hold all elses created thanks for logic_ifes optimisation  ( else_if )
            /// </summary>
            private List<ElifBlock> _elseifBlocks = new List<ElifBlock>();

            

            public IfBlock(string cond, LogicalBlock parent) : base(cond, parent)
            {
                
            }


            /// <summary>
            /// Closing an if block returns to its parent
            /// </summary>
            /// <returns></returns>
            public override LogicalBlock ended()
            {
                return _parent;
            }

            /// <summary>
            /// Add a new block to this... If this block is closed (its below or shortly after this block), null is returned
            /// </summary>
            /// <param name="b"></param>
            /// <returns></returns>
            public override LogicalBlock add(IncludeBlock b)
            {
                if (b is ElifBlock)
                {
                    if (_elseBlock != null)
                        return null;
                    _elseifBlocks.Add((ElifBlock)b);
                    return (LogicalBlock)b;
                }
                if (b is ElseBlock)
                {
                    if (_elseBlock != null)
                        return null;
                    _elseBlock = (ElseBlock)b;
                    return (LogicalBlock)b;
                }

                // Plain content after an elif or else has started is rejected here, because it
                // belongs to the current branch block instead.
                if (_elseBlock != null || _elseifBlocks.Count > 0)
                    return null;
                this._innerBlocks.Add(b);
                if (b is LogicalBlock)
                    return (LogicalBlock)b;
                return this;
            }
            /// <summary>
            /// Prints the result of this block depending on the condition
            /// </summary>
            /// <param name="sb"></param>
            /// <param name="context"></param>
            /// <returns></returns>
            public override bool print(StringBuilder sb, IContext context)
            {
                // Only the first branch whose condition is true is printed; later branches are not
                // tested.
                if (test(context))
                    return base.print(sb, context);
                //check if any other elsif
                for (int i = 0; i < _elseifBlocks.Count; i++)
                {
                    if (_elseifBlocks[i].test(context))
                    {
                        return _elseifBlocks[i].print(sb, context);
                    }
                }
                if (_elseBlock != null)
                    return _elseBlock.print(sb, context);
                return false;
            }
            public override string ToString()
            {
                return "[&if " + _cond + "&]";
            }
        }
        #endregion Inner Class
    }
}
