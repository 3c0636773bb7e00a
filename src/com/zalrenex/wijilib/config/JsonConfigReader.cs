/*
 * Loads and caches board descriptions, state blocks and configuration templates from JSON files
 * under the application data path, and keeps small JSON key-value databases whose edits go to the
 * user directory. One shared instance holds lazily filled fields: each getter calls its Read
 * method with force false, so the first call parses files and later calls return the cached lists.
 * Templates come from a base directory and a user directory, where a user template replaces a base
 * one of the same name and family, and subdirectories holding TemplateVariant.json are read as
 * separate variants. After reading, postReadConfigTemplates binds block overrides to their base
 * blocks, and UpdateChangedConfigs compares file times with stored times so that only changed
 * template directories are reread.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Globalization;

using com.zalrenex;
using com.zalrenex.parser;
using com.zalrenex.resource;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config {
    /// <summary>
    /// Caches live in instance fields while the app databases and their change event are static;
    /// the Read methods build a fresh collection and then assign it to the field, so a parse error
    /// inside one file is logged and the other files still load.
    /// </summary>
    public class JsonConfigReader : IBoardInfosReader
    {
        /// <summary>
        /// Created eagerly with the folder names used under the application data path for base and
        /// user templates; the static helpers reach those paths through this instance.
        /// </summary>
        private static JsonConfigReader _instance = new JsonConfigReader("HardwareConfig", "UserHardwareConfig");
        public static JsonConfigReader Instance { get { return _instance; }  }


        // Private constructor because of the Singleton pattern
        private JsonConfigReader(string dir, string userDir) {
            _dir = dir;
            _userDir = userDir;
        }
        //
        // Protected members
        //
        protected string _dir;
        protected string _userDir;
        /// <summary>
        /// Null until the first ReadBoardsInfos; looked up by board name in getBoardInfo.
        /// </summary>
        protected Dictionary<string, IBoardInfos> _boards;
        /// <summary>
        /// Base (non-variant) templates, null until ReadConfigTemplates; kept sorted with
        /// PHU.TemplateSorter after every change.
        /// </summary>
        protected List<IBlockInfo> _configTemplates;
        /// <summary>
        /// Maps a variant name, the file name of its subdirectory, to that variant's template list;
        /// replaced as a whole by ReadConfigTemplates.
        /// </summary>
        protected Dictionary<string, List<IBlockInfo>> _variantConfigTemplates;
        /// <summary>
        /// State blocks read from StateConfig, null until the first ReadStateInfos.
        /// </summary>
        protected List<IBlockInfo> _stateInfos;


        /// <summary>
        /// Combined anew on each access from the application data path and _dir; ReadConfigTemplate
        /// compares template folders against this string by prefix.
        /// </summary>
        public string TemplatesPath {
            get { return Path.Combine(LocalDirectory.getApplicationDataPath(), _dir); }
        }
        public string UserTemplatesPath {
            get { return Path.Combine(LocalDirectory.getApplicationDataPath(), _userDir); }
        }

        public void ReadBoardsInfos(bool force) {
            ReadBoardsInfos(force, TemplatesPath);
        }

        /// <summary>
        /// Rereads only when forced or never read. BoardTypes.json in the given directory is parsed
        /// into a new dictionary that replaces _boards only after the loop, so readers keep the old
        /// boards until then. A parse error is logged with line and column and whatever the parser
        /// had filled is kept; a missing file throws from File.OpenRead, which sits outside the
        /// try, and leaves _boards unchanged.
        /// </summary>
        public void ReadBoardsInfos(bool force, string directory) {
            if(force || _boards == null) {
                // Read Boards
                Dictionary<string, IBoardInfos> newBoards = new Dictionary<string, IBoardInfos>();
                JsonConfigParser configParser = new JsonConfigParser(newBoards);
                string[] boardFiles = new string[] { Path.Combine(directory, "BoardTypes.json") };
                foreach(string boardFile in boardFiles) {
                    Stream stream = File.OpenRead(boardFile);
                    try {
                        configParser.parse(stream, "BoardTypes");
                    } catch (Exception e) {
                        // The same message goes to TemplateReadingInfo, together with the parser
                        // position, and to the trace output.
                        string rp = e.Message + " : ligne " + configParser.getCurrentLineNumber() +
                            ", colonne " + configParser.getCurrentLinePosition() + " : " + e;
                        TemplateReadingInfo.AddInfo(TraceLevel.Error, "Exception In Parsing",
                                    boardFile, rp, configParser.getCurrentLineNumber(), configParser.getCurrentLinePosition());
                        System.Diagnostics.Trace.TraceError(rp);
                    }
                    // The translations of the same directory become the only resource manager of a
                    // new static BoardInfos.DefaultTranslationManager, so every board shares them;
                    // Clear removes whatever managers the new TranslationManager starts with.
                    SimpleResourceManager globalParserTranslation = SimpleResourceManager.get(
                        "localboardinfostranslations", directory, true);
                    globalParserTranslation.GetString("WijiMail.label");
                    BoardInfos.DefaultTranslationManager = new com.zalrenex.TranslationManager();
                    BoardInfos.DefaultTranslationManager.ResourceManagers.Clear();
                    BoardInfos.DefaultTranslationManager.AddResourceManager(globalParserTranslation);
                }
                _boards = newBoards;
            }
        }

        public void ReadStateInfos(bool force) {
            ReadStateInfos(force, Path.Combine(LocalDirectory.getApplicationDataPath(), "StateConfig"));
        }

        /// <summary>
        /// Each top-level *.json file of the directory becomes one state block. Every block shares
        /// the global translations named localstateinfostranslations and also gets its own
        /// translations named after its file without extension; for example Door.json uses the
        /// resources named Door from the same directory. Missing field settings get defaults, then
        /// postReadStateConfigs finishes the blocks before _stateInfos is replaced.
        /// </summary>
        public void ReadStateInfos(bool force, string directory) {
            if(force || _stateInfos == null) {
                List<IBlockInfo> newStates = new List<IBlockInfo>();
                string[] confdirectories = Directory.GetFiles(
                    directory, "*.json", SearchOption.TopDirectoryOnly);
                #region Read Templates
                SimpleResourceManager globalParserTranslation = SimpleResourceManager.get(
                    "localstateinfostranslations", directory, true);

                JsonTemplateParser parser = new JsonTemplateParser();
                foreach(string confdir in confdirectories) {
                    BlockInfo newblock = new BlockInfo();
                    try {
                        // A parse failure is logged and the block is still added with whatever the
                        // parser filled, so one bad file does not drop the others.
                        parser.parse(File.OpenRead(confdir), newblock, confdir);
                    } catch (Exception e) {
                        string rp = e.Message + " : ligne " + parser.getCurrentLineNumber() +
                            ", colonne " + parser.getCurrentLinePosition() + "/" + e;
                        TemplateReadingInfo.AddInfo(TraceLevel.Error, "Exception In Parsing",
                                    confdir, rp, parser.getCurrentLineNumber(), parser.getCurrentLinePosition());
                        System.Diagnostics.Trace.TraceError(rp);
                    }
                    ResourceManager restTrans = SimpleResourceManager.get(
                        Path.GetFileNameWithoutExtension(confdir), directory, true);
                    newblock.setResourceManager(restTrans);
                    newblock.setGlobalResourceManager(globalParserTranslation);
                    //Validation
                    foreach(FieldInfo finfo in newblock.getFields().Values) {
                        // Defaults fill only what the file left unset: a field without a type
                        // becomes Boolean, and one without a control type becomes a Container
                        // tagged with type bool.
                        if(string.IsNullOrEmpty(finfo.getTypeName()))
                            finfo.setTypeName("Boolean");
                        if(!finfo.has(FView.controlType)) {
                            finfo.set(FView.controlType, "Container");
                            finfo.addTag("type", "bool");
                        }
                        // With no calculated value, the field computes from itself: a field named
                        // open gets the expression (<open>).
                        if(!finfo.has(FBase.calcValue)) {
                            finfo.set(FBase.calcValue, "(<" + finfo.name() + ">)", true, false);
                        }
                        if(!finfo.has(FView.visible)) {
                            finfo.set(FView.visible, true);
                        }
                    }
                    newStates.Add(newblock);
                }
                #endregion
                // Fields and files of each block are updated before the list is published in
                // _stateInfos.
                postReadStateConfigs(newStates);
                _stateInfos = newStates;
            }
        }


        /// <summary>
        /// Returns the newest write time among the top-level *.json files of dir and every file at
        /// any depth under dir/Templates; with times t1 and a later t2 it returns t2. When
        /// TemplateInfos.json or the Templates folder is missing it returns DateTime.MinValue,
        /// which the modification scan treats as not a template folder.
        /// </summary>
        public static DateTime getLastTimeChanged(string dir) {
            DateTime lastDate = DateTime.MinValue;
            string fileIndex = Path.Combine(dir, "TemplateInfos.json");
            string templatesDir = Path.Combine(dir, "Templates");

            if(File.Exists(fileIndex) && Directory.Exists(templatesDir)) {
                // Check the 2 levels of directories
                string[] files = Directory.GetFiles(dir, "*.json", SearchOption.TopDirectoryOnly);
                for(int i = 0; i < files.Length; i++) {
                    DateTime fileChanged = File.GetLastWriteTime(files[i]);
                    if(fileChanged > lastDate) {
                        lastDate = fileChanged;
                    }
                }
                files = Directory.GetFiles(templatesDir, "*", SearchOption.AllDirectories);
                for(int i = 0; i < files.Length; i++) {
                    DateTime fileChanged = File.GetLastWriteTime(files[i]);
                    if(fileChanged > lastDate) {
                        lastDate = fileChanged;
                    }
                }
            }
            return lastDate;
        }
        /// <summary>
        /// Builds one template from a folder: a block under the given parent is stamped with the
        /// folder's newest file time, given its translations and image path, filled from every file
        /// under Templates, then completed by parsing TemplateInfos.json. Returns null when the
        /// index or Templates folder is missing or parsing throws; the parser's return value
        /// replaces the block and, when not null, gets the folder as its directory.
        /// </summary>
        protected static BlockInfo ReadConfigTemplate(string dir, BlockInfo parent, JsonTemplateParser parser,
            ResourceManager globalTranslations, IncludeProvider includeProvider) {
            BlockInfo newblock = null;
            string fileIndex = Path.Combine(dir, "TemplateInfos.json");
            string templatesDir = Path.Combine(dir, "Templates");
            // Fail if there is no TemplateInfos.json or Templates directory
            if(!File.Exists(fileIndex) || !Directory.Exists(templatesDir))
                return null;
            newblock = new BlockInfo(parent);
            // The stored time is what UpdateChangedConfigs later compares with the folder's
            // current newest file time.
            newblock.updateLastFileChanged(getLastTimeChanged(dir));

            SimpleResourceManager restTrans = SimpleResourceManager.get(
                "localinfostranslations", dir, true);
            restTrans.GetString("WijiMail.label");
            newblock.setResourceManager(restTrans);
            newblock.setGlobalResourceManager(globalTranslations);

            // Under the base path the part after TemplatesPath is used; any other folder, such as
            // a user one, uses its last folder name, so UserHardwareConfig/Relay gives Relay and
            // the image path Hardware/Relay/image.png.
            string radioLib = dir.StartsWith(JsonConfigReader.Instance.TemplatesPath) ?
                dir.Substring(Instance.TemplatesPath.Length) : Path.GetFileName(dir);

            // image.png is preferred; image.jpg is used only when no png exists.
            if(File.Exists(Path.Combine(dir, "image.png"))) {
                newblock.setImagePath(("Hardware/" + radioLib + "/image.png"));
            } else if(File.Exists(Path.Combine(dir, "image.jpg"))) {
                newblock.setImagePath(("Hardware/" + radioLib + "/image.jpg"));
            }
            // Every file: the device files the templates stand for keep their own names and carry
            // TemplateFile's suffixes (.ext, .part, ...), never ".json".
            string[] files = Directory.GetFiles(templatesDir, "*", SearchOption.AllDirectories);

            // Each file becomes a TemplateFile; unless marked not to use the template it adds its
            // field information to the block's fields, and every file is added to the block's file
            // list either way.
            for(int i = 0; i < files.Length; i++) {
                string file = files[i];
                TemplateFile tfile = new TemplateFile(newblock, file, includeProvider);
                if(!tfile.getDontUseTemplate()) {
                    tfile.updateConfigInfos(newblock.getFields(), true);
                }
                newblock.getFiles().Add(tfile);
            }
            try {
                // With an include provider the index text comes from treatFile, otherwise the raw
                // file; the folder name plus .json is passed as the source name.
                newblock = parser.parseString(includeProvider == null ? File.ReadAllText(fileIndex) :
                  includeProvider.treatFile(fileIndex), newblock, Path.GetFileName(dir) + ".json");
                if(newblock != null)
                    newblock.setDirectory(dir);
            } catch(Exception e) {
                // On an exception newblock still holds the block built above, whose text leads the
                // message; returning null makes callers skip this folder.
                string rp = newblock + "/" + e.Message + " : ligne " + parser.getCurrentLineNumber() +
                    ", colonne " + parser.getCurrentLinePosition() + "/" + e;
                TemplateReadingInfo.AddInfo(TraceLevel.Error, "Exception In Parsing",
                    fileIndex, rp, parser.getCurrentLineNumber(), parser.getCurrentLinePosition());
                System.Diagnostics.Trace.TraceError(rp);
                return null;
            }

            return newblock;
        }

        public void ReadConfigTemplates(bool force) {
            ReadConfigTemplates(force, TemplatesPath, UserTemplatesPath);
        }
        /// <summary>
        /// Reads one template tree. The !Definitions folder is read first, then every base
        /// subfolder except variant folders, each with its LinkedBlocks from both the base and the
        /// user side; then user subfolders, which replace base templates of the same name and
        /// family. The list is sorted, and templates lacking old cron commands get them from their
        /// old block infos.
        /// </summary>
        protected static List<IBlockInfo> ReadConfigTemplateDirectory(string directory, string userDirectory,
                                                                        List<string> variantSubdirs) {
            List<IBlockInfo> newTemplates = new List<IBlockInfo>();
            JsonTemplateParser parser = new JsonTemplateParser();

            string[] subdirectories = Directory.Exists(directory) ? 
                Directory.GetDirectories(directory, "*", SearchOption.TopDirectoryOnly) : new string[0];
            string[] userDirs;
            string userDir = userDirectory;

            if(Directory.Exists(userDir)) {
                userDirs = Directory.GetDirectories(userDir, "*", SearchOption.TopDirectoryOnly);
            } else {
                userDirs = new string[0];
                userDir = null;
            }
            BlockInfo commonDefinitions = null;
            ResourceManager parentLocalTranslations = null;
            // One include provider, chosen by the base directory, serves every read in this call,
            // user folders included.
            IncludeProvider includeProvider = IncludeProvider.getIncludeProvider(directory);
            
            // A user !Definitions folder wins over the base one. Its block is read with no global
            // translations, and its resource manager becomes the global translations of every
            // other template read here.
            string definitionDir = Path.Combine(userDirectory, "!Definitions");
            if(!Directory.Exists(definitionDir))
                definitionDir = Path.Combine(directory, "!Definitions");
            if(Directory.Exists(definitionDir)) {
                commonDefinitions = ReadConfigTemplate(definitionDir, null, parser, null, includeProvider);
                if(commonDefinitions != null)
                    parentLocalTranslations = commonDefinitions.getResourceManager();
            }

            // Read each sub directory
            foreach(string subdir in subdirectories) {
                // Variant folders are not templates: they are reported through variantSubdirs and
                // skipped; in a variant pass variantSubdirs is null, so they are just skipped.
                if(File.Exists(Path.Combine(subdir, "TemplateVariant.json"))) {
                    if(variantSubdirs != null) {
                        variantSubdirs.Add(subdir);
                    }
                    continue;
                }

                BlockInfo subTemplate;

                // When the definitions came from the base folder they are reused here instead of
                // read twice, and they join the list as a template like the others.
                if(subdir.Equals(definitionDir, StringComparison.OrdinalIgnoreCase)) {
                    subTemplate = commonDefinitions;
                } else {
                    subTemplate = ReadConfigTemplate(subdir, null, parser, parentLocalTranslations, includeProvider);
                }
                if(subTemplate != null) {

                    // A definitions block with NoRenumFileNames passes the setting on to every
                    // template of the tree.
                    if(commonDefinitions != null && commonDefinitions.getNoRenumFileNames()) {
                        subTemplate.setNoRenumFileNames(true);
                    }

                    // Add to list
                    newTemplates.Add(subTemplate);
                    // Read liens
                    if(Directory.Exists(Path.Combine(subdir, "LinkedBlocks"))) {
                        // Linked blocks are read with the template as parent; their results are
                        // not added to newTemplates.
                        foreach(string link in Directory.GetDirectories(
                            Path.Combine(subdir, "LinkedBlocks"), "*", SearchOption.TopDirectoryOnly)) {
                            ReadConfigTemplate(link, subTemplate, parser, parentLocalTranslations, includeProvider);
                        }
                    }

                    // Read the same
                    if(userDir != null) {
                        // A user folder with the same name as the base template may hold more
                        // linked blocks, read as children of the base template too; base Relay
                        // takes links from UserHardwareConfig/Relay/LinkedBlocks.
                        string subLinkDir = Path.Combine(Path.Combine(userDir, Path.GetFileName(subdir)), "LinkedBlocks");
                        if(Directory.Exists(subLinkDir)) {
                            foreach(string link in Directory.GetDirectories(subLinkDir, "*", SearchOption.TopDirectoryOnly)) {
                                ReadConfigTemplate(link, subTemplate, parser, parentLocalTranslations, includeProvider);
                            }
                        }
                    }
                }
            }

            // A user template removes at most the first template with the same name and block
            // family, then is appended; its own LinkedBlocks are read with it as parent.
            foreach(string userdir in userDirs) {
                BlockInfo attemplate = ReadConfigTemplate(userdir, null, parser, parentLocalTranslations, includeProvider);
                if(attemplate != null) {
                    // Replace with user one
                    for(int index = 0; index < newTemplates.Count; index++) {
                        if(newTemplates[index].name() == attemplate.name() &&
                            newTemplates[index].getBlockFamily() == attemplate.getBlockFamily()) {
                            newTemplates.RemoveAt(index);
                            break;
                        }
                    }
                    newTemplates.Add(attemplate);
                    // Read liens
                    if(Directory.Exists(Path.Combine(userdir, "LinkedBlocks"))) {
                        foreach(string link in Directory.GetDirectories(
                            Path.Combine(userdir, "LinkedBlocks"), "*",
                            SearchOption.TopDirectoryOnly)) {
                            ReadConfigTemplate(link, attemplate, parser, parentLocalTranslations, includeProvider);
                        }
                    }
                }
            }

            // Sorting after the replacements puts appended user templates in their sorted place.
            newTemplates.Sort(PHU.TemplateSorter);

            // Add the CronCommands if unknown
            foreach(BlockInfo block in newTemplates) {
                // Collects the distinct, non-empty cron commands of the old block infos that
                // differ from the current one; with current a and old a, b, b and an empty one the
                // result is just b. An empty result leaves the old cron commands null.
                if(block.getOldCronCommands() == null && block.getOldBlocksInfos() != null &&
                    block.getOldBlocksInfos().Count > 0) {
                    // Add all different CronCommands
                    List<string> cronCommands = new List<string>();
                    foreach(IBlockInfo bi in block.getOldBlocksInfos()) {
                        string cmd = bi.getCronCommand();
                        if(!String.IsNullOrEmpty(cmd) && cmd != block.getCronCommand() &&
                            !cronCommands.Contains(cmd)) {
                            cronCommands.Add(cmd);
                        }

                    }
                    if(cronCommands.Count > 0 && block.getOldCronCommands() == null) {
                        block.setOldCronCommands(cronCommands.ToArray());
                    }

                }
            }
            return newTemplates;
        }

        /// <summary>
        /// Same folder scan as ReadConfigTemplateDirectory, but it records each template folder
        /// with its newest file time instead of parsing it; folders whose time is DateTime.MinValue
        /// are left out. The !Definitions folder gets no special case here.
        /// </summary>
        protected static List<KeyValuePair<string, DateTime>>
                ReadConfigTemplateDirectoryModifications(string directory, string userDirectory,
                                                                        List<string> variantSubdirs) {
            List<KeyValuePair<string, DateTime>> newModifications = new List<KeyValuePair<string, DateTime>>();

            string[] subdirectories = Directory.Exists(directory) ?
                Directory.GetDirectories(directory, "*", SearchOption.TopDirectoryOnly) : new string[0];
            string[] userDirs;
            string userDir = userDirectory;

            if(Directory.Exists(userDir)) {
                userDirs = Directory.GetDirectories(userDir, "*", SearchOption.TopDirectoryOnly);
            } else {
                userDirs = new string[0];
                userDir = null;
            }

            // Read each sub directory
            foreach(string subdir in subdirectories) {
                if(File.Exists(Path.Combine(subdir, "TemplateVariant.json"))) {
                    if(variantSubdirs != null) {
                        variantSubdirs.Add(subdir);
                    }
                    continue;
                }
                DateTime subdirDate = getLastTimeChanged(subdir);
                if(subdirDate != DateTime.MinValue) {
                    newModifications.Add(new KeyValuePair<string, DateTime>(subdir, subdirDate));
                }
            }

            foreach(string userdir in userDirs) {
                DateTime userdirDate = getLastTimeChanged(userdir);
                if(userdirDate == DateTime.MinValue) continue;
                newModifications.Add(new KeyValuePair<string, DateTime>(userdir, userdirDate));
            }

            return newModifications;
        }


        /// <summary>
        /// Rereads the given folders into one list, then post-processes them together so overrides
        /// among them and against the existing list are bound in one pass. Returns the number of
        /// templates reread.
        /// </summary>
        public int updateMultiConfigTemplates(string variant, string[] directories,IncludeProvider includeProvider) {
            List<IBlockInfo> baseTemplateList = _configTemplates;
            if(variant != null) {
                if(_variantConfigTemplates != null) {
                    // For an unknown variant TryGetValue sets the list to null, which makes
                    // postReadConfigTemplates skip override binding.
                    _variantConfigTemplates.TryGetValue(variant, out baseTemplateList);
                }
            }

            List<IBlockInfo> lct = new List<IBlockInfo>();

            foreach(string directory in directories) {
                UpdateOneConfigTemplate(variant, directory, lct,includeProvider);
            }

            if(lct.Count > 0)
                postReadConfigTemplates(lct, baseTemplateList);
            return lct.Count;
        }
        /// <summary>
        /// Replaces the loaded template of one folder with a fresh read. With nothing loaded yet it
        /// starts a full load and returns, since that read includes the folder; an unknown variant
        /// does nothing.
        /// </summary>
        public void UpdateOneConfigTemplate(string variant, string directory, List<IBlockInfo> lct,
                                                IncludeProvider includeProvider) {
            List<IBlockInfo> baseTemplateList = _configTemplates;
            if(baseTemplateList == null) {
                ReadConfigTemplates(false);
                return;
            }
            if(variant != null) {
                if(_variantConfigTemplates == null) {
                    return;
                } else {
                    if(!_variantConfigTemplates.TryGetValue(variant, out baseTemplateList))
                        return;
                }
            }

            // Translations and the NoRenumFileNames setting come from the template matched by an
            // empty name, used the way the definitions block is used in a full read.
            IBlockInfo bii = getConfigTemplate("", variant);
            IBlockInfo sameThing = null;
            foreach(IBlockInfo attemplate in baseTemplateList) {
                if(attemplate.getDirectory() == directory) {
                    sameThing = attemplate;
                    break;
                }
            }
            // When no template has this folder, sameThing stays null and Remove changes nothing.
            baseTemplateList.Remove(sameThing);
            BlockInfo subTemplate = ReadConfigTemplate(directory, null, new JsonTemplateParser(),
                bii == null ? null : bii.getResourceManager(), includeProvider);
            if(subTemplate != null) {
                if(bii != null && bii.getNoRenumFileNames()) {
                    subTemplate.setNoRenumFileNames(true);
                }
                // A null lct means a single call, so post-processing runs here; batch callers pass
                // a list and post-process it once themselves.
                bool alone = lct == null;
                if(lct == null)
                    lct = new List<IBlockInfo>();
                // Add to list
                baseTemplateList.Add(subTemplate);
                baseTemplateList.Sort(PHU.TemplateSorter);
                lct.Add(subTemplate);
                if(alone)
                    postReadConfigTemplates(lct, baseTemplateList);
            }
        }
        /// <summary>
        /// Sums the templates reread for the base set and for each loaded variant.
        /// </summary>
        public int UpdateChangedConfigs() {
            int count = 0;
            count += UpdateChangedConfigs(null);
            if(_variantConfigTemplates != null) {
                foreach(string v in _variantConfigTemplates.Keys) {
                    count += UpdateChangedConfigs(v);
                }
            }
            return count;
        }
        /// <summary>
        /// A variant's folders are TemplatesPath/variant and UserTemplatesPath/variant; a variant
        /// not loaded yet counts zero.
        /// </summary>
        public int UpdateChangedConfigs(string variant) {
            string directory = TemplatesPath;
            string userDirectory = UserTemplatesPath;
            List<IBlockInfo> baseTemplateList = _configTemplates;
            if(variant != null) {
                directory = Path.Combine(TemplatesPath, variant);
                userDirectory = Path.Combine(UserTemplatesPath, variant);
                if(_variantConfigTemplates == null)
                    return 0;
                if(!_variantConfigTemplates.TryGetValue(variant, out baseTemplateList))
                    return 0;
            }

            // Read changes in directory
            var dirModifications = ReadConfigTemplateDirectoryModifications(directory, userDirectory, null);
            List<string> dirChangedBeforeList = new List<string>();
            foreach(var dirModif in dirModifications) {
                bool isnew = false;
                // A directory is reread when its newest file is newer than the stored date, or
                // when no loaded template has that directory (new template) and no user template
                // of the same name and family replaces it.
                foreach(IBlockInfo attemplate in baseTemplateList) {
                    if(attemplate.getDirectory() == dirModif.Key) {
                        // With a stored time t1 and a newest file time t2 later than t1, the
                        // folder is reread; equal or older times leave it alone.
                        if(attemplate.getLastFileChanged() < dirModif.Value) {
                            Console.WriteLine("Template modifié : " + dirModif.Key);
                            dirChangedBeforeList.Add(dirModif.Key);
                        }
                        isnew = true;
                        break;
                    }
                }
                // Base template not found
                if(!isnew) {
                    bool overridden = false;
                    // Only base folders are probed, since a base folder's template may already be
                    // loaded from a user folder; user folders without a loaded template always
                    // count as added.
                    if(!dirModif.Key.StartsWith(userDirectory)) {
                        BlockInfo probe = ReadConfigTemplate(dirModif.Key, null, new JsonTemplateParser(), null,
                            IncludeProvider.getIncludeProvider(directory));
                        if(probe != null) {
                            foreach(IBlockInfo bt in baseTemplateList) {
                                if(bt.name() == probe.name() && bt.getBlockFamily() == probe.getBlockFamily()) {
                                    overridden = true;
                                    break;
                                }
                            }
                        }
                    }
                    if(!overridden) {
                        Console.WriteLine("Template ajouté : " + dirModif.Key);
                        dirChangedBeforeList.Add(dirModif.Key);
                    }
                }
            }
            // Every changed folder is reread with the include provider of the (variant) base
            // directory.
            return updateMultiConfigTemplates(variant, dirChangedBeforeList.ToArray(), 
                IncludeProvider.getIncludeProvider(directory));
        }

        /// <summary>
        /// Skips the read when templates are loaded and force is false. Base templates are read and
        /// post-processed against themselves and assigned before any variant, then each variant
        /// folder is read with UserTemplatesPath/variant as its user folder and post-processed on
        /// its own.
        /// </summary>
        public void ReadConfigTemplates(bool force, string directory, string userDirectory) {
            if (!force && _configTemplates != null) return;
            List<string> variantSubdirs = new List<string>();
            _configTemplates = ReadConfigTemplateDirectory(directory, userDirectory, variantSubdirs);
            postReadConfigTemplates(_configTemplates, _configTemplates);
            Dictionary<string, List<IBlockInfo>> variantConfTemplates = new Dictionary<string, List<IBlockInfo>>();
            foreach(string subFolder in variantSubdirs) {
                string variant = Path.GetFileName(subFolder);
                List<IBlockInfo> vTemplates = ReadConfigTemplateDirectory(subFolder,
                                                                        Path.Combine(userDirectory, variant), null);
                // The entry is written even when the variant yields no templates.
                variantConfTemplates[variant] = vTemplates;
                postReadConfigTemplates(vTemplates, vTemplates);
            }
            _variantConfigTemplates = variantConfTemplates;
        }

        /// <summary>
        /// Produces tab-separated rows per template: as many rows as the larger count of Definition
        /// fields and outputType fields. Each row repeats family, name and translated name, then
        /// the row's definition field (name, translated name, type and typedetail tags) or four
        /// empty cells, then the row's output field. With three definitions and one output field
        /// there are three rows, and only the first has output columns; a template with neither
        /// kind gives no row.
        /// </summary>
        public string printTemplates(string variant) {
            CultureInfo lang = System.Threading.Thread.CurrentThread.CurrentUICulture;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach(IBlockInfo bi in getConfigTemplates(variant)) {
                List<IFieldInfo> fields = new List<IFieldInfo>();
                List<IFieldInfo> variableThings = new List<IFieldInfo>();
                int maxThings;
                foreach(IFieldInfo fi in bi.getFields().Values) {
                    switch(fi.getType()) {
                        case ConfigType.Definition:
                            fields.Add(fi);
                            break;
                        case ConfigType.outputType:
                            variableThings.Add(fi);
                            break;
                    }
                }
                maxThings = fields.Count;
                if(variableThings.Count > maxThings)
                    maxThings = variableThings.Count;
                for(int i = 0; i < maxThings; i++) {
                    sb.Append(bi.getBlockFamily()).Append("	").Append(bi.name()).Append(
                        "	").Append(bi.getTranslatedName(lang)).Append("	");
                    if(i < fields.Count) {
                        IFieldInfo fi = fields[i];
                        string type = getTagString("type", fi); ;
                        string typeDetail = getTagString("typedetail", fi); ;
                        sb.Append(fi.name()).Append("	").Append(fi.getTranslatedName(lang)).Append(
                            "	").Append(type).Append("	").Append(typeDetail).Append("	");
                    } else {
                        sb.Append("	").Append("	").Append("	").Append("	");
                    }
                    if(i < variableThings.Count) {
                        IFieldInfo fi = variableThings[i];
                        string defaultValue = getTagString("default", fi); ;
                        string disabled = getTagString("disabled", fi); ;
                        string unit = getTagString("unit", fi); ;
                        // The FBase.dataId value is written as the last column of an output field.
                        object localizedUnit = fi.get(FBase.dataId, null);
                        sb.Append(fi.name()).Append("	").Append(fi.getTranslatedName(lang)).Append(
                            "	").Append(defaultValue).Append("	").Append(disabled).Append("	").Append(
                            unit).Append("	").Append(localizedUnit).Append("	");
                    }
                    sb.AppendLine();
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A missing tag gives an empty string, a plain tag its scalar value as text, and a
        /// calculated tag its math expression.
        /// </summary>
        protected string getTagString(string tagName, IFieldInfo fi) {
            var tag = fi.getTags().find(tagName);
            if(tag == null || !tag.isCalc())
                return tag == null ? "" : tag.getScalarValue().ToString();
            return tag.getMathString();
        }
        protected void postReadStateConfigs(List<IBlockInfo> l) {
            foreach(BlockInfo bi in l) {
                bi.updateFieldsInfos();
                bi.updateFilesInfos();
            }
        }
        /// <summary>
        /// Updates fields and files of each block, collects the overrides of block templates,
        /// indexes blocks by full name and recurses into old block infos. Each override is then
        /// bound to the block with its full name; overrides with no match are logged as internal
        /// errors and left unbound.
        /// </summary>
        protected void postReadConfigTemplates(List<IBlockInfo> l, List<IBlockInfo> baseTemplateList) {
            List<IBlockOverrideInfo> allOverrides = new List<IBlockOverrideInfo>();
            Dictionary<string, BlockInfo> allBlocks = new Dictionary<string, BlockInfo>();
            foreach(BlockInfo bi in l) {
                bi.updateFieldsInfos();
                bi.updateFilesInfos();
                if(bi.isBlockTemplate())
                    allOverrides.AddRange(bi.getContainedBlocksOverrides().Values);

                // A later block with the same full name replaces the earlier entry.
                allBlocks[bi.fullName()] = bi;

                if(bi.getOldBlocksInfos() != null) {
                    postReadConfigTemplates(bi.getOldBlocksInfos(), baseTemplateList);
                }
            }
            if(allOverrides.Count > 0 && baseTemplateList!=null) {
                // Manage new templates as children of older ones
                if(l.Count < baseTemplateList.Count) {
                    foreach(BlockInfo fbi in baseTemplateList) {
                        if(!allBlocks.ContainsKey(fbi.fullName())) {
                            allBlocks[fbi.fullName()] = fbi;
                        }
                    }
                }
                // Bind all unresolved blocks to their single master
                foreach(BlockOverrideInfo bi in allOverrides) {
                    BlockInfo overridedBlock = null;
                    allBlocks.TryGetValue(bi.fullName(), out overridedBlock);
                    if(overridedBlock != null)
                        bi.BaseBlock = overridedBlock;
                    else {
                        string rp = "Erreur Interne de Chargement, la configuration n'a pas été ajoutée" + bi + " : " + bi.fullName();
                        TemplateReadingInfo.AddInfo(TraceLevel.Error, "Internal Error", "", rp);
                        System.Diagnostics.Trace.TraceError(rp);
                    }
                }
            }
        }
        protected void resolveVirtualConfigTemplates() {
        }
        /// <summary>
        /// Loads boards on first use and returns the cached dictionary itself, not a copy.
        /// </summary>
        public Dictionary<string, IBoardInfos> getBoardsInfos() {
            ReadBoardsInfos(false);
            return _boards;
        }

        /// <summary>
        /// Loads state blocks on first use and returns the cached list itself.
        /// </summary>
        public List<IBlockInfo> getStatesInfos() {
            ReadStateInfos(false);
            return _stateInfos;
        }

        /// <summary>
        /// Returns null for an unknown board name.
        /// </summary>
        public IBoardInfos getBoardInfo(string boardName) {
            ReadBoardsInfos(false);
            if(_boards != null && _boards.TryGetValue(boardName, out IBoardInfos bi))
                return bi;
            return null;
        }

        /// <summary>
        /// A null variant gives the base list; any other name reads the dictionary by indexer, so a
        /// name missing from it throws KeyNotFoundException.
        /// </summary>
        public List<IBlockInfo> getConfigTemplates(string templatesVariant) {
            ReadConfigTemplates(false);
            if(templatesVariant == null)
                return _configTemplates;
            return _variantConfigTemplates[templatesVariant];
        }

        /// <summary>
        /// Keeps only the templates whose testForDevice accepts the boards in the context.
        /// </summary>
        public List<IBlockInfo> getConfigTemplates(IContext context, DeviceBoards boards, string templatesVariant) {
            List<IBlockInfo> filteredTemplates = new List<IBlockInfo>();
            foreach(IBlockInfo test in getConfigTemplates(templatesVariant)) {
                if(!test.testForDevice(boards, context))
                    continue;
                filteredTemplates.Add(test);
            }
            return filteredTemplates;
        }
        /// <summary>
        /// Templates with no for expression are kept; the others only when that expression
        /// evaluates to true in the context.
        /// </summary>
        public List<IBlockInfo> getConfigTemplates(IContext context, string templatesVariant) {
            List<IBlockInfo> filteredTemplates = new List<IBlockInfo>();
            foreach(IBlockInfo test in getConfigTemplates(templatesVariant)) {
                MathElement test2 = test.getFor();
                if(test2 != null) {
                    if(!test.getFor().getBoolValue(context)) {
                        continue;
                    }
                }
                filteredTemplates.Add(test);
            }
            return filteredTemplates;
        }


        /// <summary>
        /// A null name returns null; other names are cleaned, stripped of §, and lose one trailing
        /// backslash, then matched by name alone or by family, backslash and name. The first match
        /// in sorted order wins, so Relays\Door\ can find template Door of family Relays when
        /// cleaning leaves that text as it is.
        /// </summary>
        public IBlockInfo getConfigTemplate(string templateName, string templatesVariant) {

            if(!String.IsNullOrEmpty(templateName)) {
                templateName = PHU.cleanDefinitionName(templateName);
            }
            if(templateName == null) {
                return null;
            }
            templateName = templateName.Replace("§", "");
            // Enlever les \ en fin de mots
            if(templateName.EndsWith("\\")) {
                templateName = templateName.Substring(0, templateName.Length - 1);
            }
            // Chercher la configuration dont le nom correspond
            foreach(IBlockInfo cf in getConfigTemplates(templatesVariant)) {
                if(cf.name() == templateName) {
                    return cf;
                }
                else if(cf.getBlockFamily() + "\\" + cf.name() == templateName) {
                    return cf;
                }
            }
            // Pas trouvé
            return null;
        }

        /// <summary>
        /// Raised after a custom entry is written or removed, with the database name as sender and
        /// the changed entries as arguments.
        /// </summary>
        public static event EventHandler<GEventArgs2<string, JObject>> AppDbChanged;
        /// <summary>
        /// Cache of merged databases by name; each write removes its entry so the next getAppDb
        /// reads the files again.
        /// </summary>
        protected static Dictionary<string, JObject> _appDbs = new Dictionary<string, JObject>();
        /// <summary>
        /// Retoune les apps depuis le fichier JSon
        /// </summary>
        /// <param name="dbName">Nom de la base de données, par exemple : "Emails, SMSnumbers, etc..."</param>
        /// <param name="force">Forcer la lecture depuis le fichier</param>
        /// <returns>Objet JSon des valeurs (C'est les mêmmes valeurs que la base si force == false</returns>
        public static JObject getAppDb(string dbName, bool force) {
            // Returns the cached object unless forced, so callers share it and see one another's
            // changes. Otherwise base and user files are merged, and each object entry missing a
            // label gets a base translation, for entry home in Emails keyed Emails.custom:home
            // with home as fallback.
            if(!force) {
                if(_appDbs.TryGetValue(dbName, out JObject jo))
                    return jo;
            }
            JObject dbRet = Instance.readJsonDic(dbName, false);
            foreach(JProperty jp in dbRet.Properties()) {
				if(jp.Value is JObject proval) {
					if(proval.Property("label") == null) {
						proval.Add("label", LocalDirectory
							.getBaseTranslation(dbName+".custom:"+jp.Name,jp.Name,null));
					}
					// Entries without a "value" get their property name as value.
					if(proval.Property("value") == null)
						proval["value"] = jp.Name;
				}
            }
            _appDbs[dbName] = dbRet;
            return dbRet;
        }
        /// <summary>
        /// Retourne l'id et le nom du JSon depuis la <paramref name="value"/> du Json
        /// </summary>
        /// <param name="dbName">Nom de la base de données, par exemple : "Emails, SMSnumbers, etc..."</param>
        /// <param name="value">Valeur recherchée</param>
        /// <returns>L'id et le nom si trouvés sinon null</returns>
        public static Doublet<string, string> findAppIdNameByValue(string dbName, string value) {
            // Returns id and name of the first object entry whose value equals the given text
            // ordinally; an entry whose value cannot be read as a string throws inside the try and
            // is skipped.
            foreach (JProperty jp in getAppDb(dbName, false).Properties()) {
				if(jp.Value is JObject jo) {
					try {
						if(jo.Property("value") != null) {
							if(String.CompareOrdinal(jo.Value<string>("value"),
								value) == 0) {
								return new Doublet<string, string>(jo.Value<string>("id"),
									jo.Value<string>("name"));
							}
						}
					} catch(Exception) {
					}
				}
			}
            return null;
        }
        /// <summary>
        /// Retourne la value du JSon depuis l'id du Json
        /// </summary>
        /// <param name="dbName">Nom de la base de données, par exemple : "Emails, SMSnumbers, etc..."</param>
        /// <param name="id">Id</param>
        /// <returns>La value si trouvée sinon null</returns>
        public static string findAppValue(string dbName, string id) {
            // Returns the value of the first object entry whose id equals the given id ordinally,
            // or null; entries that throw while being read are skipped.
            foreach(JProperty jp in getAppDb(dbName, false).Properties()) {
                if(jp.Value is JObject jo) {
                    try {
                        if(jo.Property("id") != null) {
                            if(string.CompareOrdinal(jo.Value<string>("id"),
                                id) == 0) {
                                return jo.Value<string>("value");
                            }
                        }
                    } catch(Exception ) {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only string-typed id, label and value are taken, any other type counts as null; a
        /// missing value turns the call into a removal, and a null object returns null.
        /// </summary>
        public static JObject setCustomAppDbValue(string dbName, JObject jo) {
			if(jo != null) {
				string id=null,label=null,value=null;
				JProperty jp = jo.Property("id");
                if(jp != null && jp.Value.Type == JTokenType.String)
                    id = jp.Value.ToObject<string>();
				jp = jo.Property("label");
                if(jp != null && jp.Value.Type == JTokenType.String)
                    label = jp.Value.ToObject<string>();
				jp = jo.Property("value");
                if(jp != null && jp.Value.Type == JTokenType.String)
                    value = jp.Value.ToObject<string>();
				return setCustomAppDbValue(dbName, id, label, value);
			}
			return null;
		}

        /// <summary>
        /// A null value removes the entry with that id from the user file and signals it with the
        /// id mapped to null; otherwise the entry is written flagged as modified. Without an id one
        /// is made from the label with spaces replaced by °, followed by a counter until unused:
        /// label My box, with My°box and My°box0 taken, gives My°box1. The result names the id and
        /// the operation.
        /// </summary>
        public static JObject setCustomAppDbValue(string dbName, string id, string label, string value) {
            JObject jret = new JObject();
            if(value == null) {
                JObject userdb = new JObject();
                userdb[id] = null;
                userdb = Instance.writeToJsonDic(dbName, userdb);
                _appDbs.Remove(dbName);
                if(AppDbChanged != null) {
                    JObject ddd = new JObject();
                    ddd[id] = JValue.CreateNull();
                    AppDbChanged(dbName, new GEventArgs2<string,JObject>(dbName,ddd));
                }
                jret["id"] = id;
                jret["operation"] = "remove";
            } else {
                jret["operation"] = "modified";
                JObject jogt = new JObject();
                jogt["modified"] = true;
                jogt["label"] = label;
                jogt["value"] = value;
                if(id==null) {
                    id = label.Replace(" ", "°");
                    string bid = id;
                    int no = 0;
                    // Uniqueness is checked against the merged database, so creating an entry
                    // never takes the id of a base entry.
                    JObject jocheckids = getAppDb(dbName, false);
                    while(jocheckids.Property(id) != null) {
                        id = bid + (no++);
                    }
                    jret["operation"] = "created";
                }
                jret["id"] = id;
                JObject userdb = new JObject();
                jogt["id"] = id;
                userdb[id] = jogt;
                Instance.writeToJsonDic(dbName, userdb);
                _appDbs.Remove(dbName);
                if(AppDbChanged != null) {
                    AppDbChanged(dbName, new GEventArgs2<string, JObject>(dbName,userdb));
                }
            }
           return jret;
        }
        /// <summary>
        /// Reads only the user file, then a null value removes the property and any other value
        /// sets it, and the whole user file is rewritten. Base entries are left alone, so removing
        /// an id that also exists in the base file keeps it visible in merged reads.
        /// </summary>
        public JObject writeToJsonDic(string name, JObject dictoWrite) {
            JObject jo = readJsonDic(name, true);

            foreach ( var val in dictoWrite.Properties()) {
                if(val.Value.Type==JTokenType.Null) {
                    jo.Remove(val.Name);
                } else {
                    jo[val.Name] = val.Value;
                }
            }
            Directory.CreateDirectory(UserTemplatesPath);
            File.WriteAllText(Path.Combine(UserTemplatesPath, name + ".json"), jo.ToString());
            return jo;
        }

        /// <summary>
        /// Reads the base file unless onlyCustom, then lays the user file's top-level properties
        /// over it: base a 1, b 2 and user b 3 give a 1, b 3. A file that fails to read or whose
        /// root is not an object is logged and ignored, and with nothing read an empty object is
        /// returned.
        /// </summary>
        public JObject readJsonDic(string name , bool onlyCustom) {
            JObject jo = null;
            try {
                if(File.Exists(Path.Combine(TemplatesPath, name + ".json")) && !onlyCustom) {
                    using(StreamReader sr =
                        File.OpenText(Path.Combine(TemplatesPath, name + ".json"))) {
                        using(JsonTextReader reader = new JsonTextReader(sr)) {
                            jo = (JObject)JToken.ReadFrom(reader);
                        }
                    }
                }
            } catch (Exception e) {
                Trace.TraceError("Impossible de lire la database : " + name + " en READ " + e);
            }
            try {
                if(File.Exists(Path.Combine(UserTemplatesPath, name + ".json"))) {
                    JObject tuo = null;
                    using(StreamReader sr =
                        File.OpenText(Path.Combine(UserTemplatesPath, name + ".json"))) {
                        using(JsonTextReader reader = new JsonTextReader(sr)) {
                            tuo = (JObject)JToken.ReadFrom(reader);
                        }
                    }
                    if(jo == null) jo = tuo;
                    else {
                        if(tuo != null) {
							foreach(JProperty jp in tuo.Properties()) {
                                jo[jp.Name]=jp.Value;
                            }
                        }
                    }
                }
            } catch(Exception e) {
                Trace.TraceError("Impossible de lire la database : " + name + " en USER " + e);
            }
            if(jo == null)
                jo = new JObject();
            return jo;
        }
    }
    
}
