/*
 * Matches and regenerates line-based shell files against a line template. Parse removes the
 * template's "<<<" condition-block and ">>" loop-block marker lines. It builds one info entry for
 * each remaining line, holding that line's formatter, condition and block number, and stores the
 * array as the template's tag, so entry k describes line k. Match walks a target file forward,
 * pairing template lines in order with later target lines and recording captured variables and
 * condition results. getFileContent renders the template from those values and in part mode
 * appends the target lines that did not match. Without the tag, every line is compared and written
 * as plain text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Shell-file variant of TemplateFileHelper that works line by line, with no tree structure.
    /// </summary>
    public class TemplateFileShellHelper : TemplateFileHelper
    {
        /// <summary>
        /// Template lines; Parse deletes marker lines from this list and leaves the per-line info
        /// array as its tag.
        /// </summary>
        private ConfigShellFile _innerFile;

        /// <summary>
        /// Stores the template in the inherited _templateFile field; Parse must run before the
        /// tag-dependent methods can do more than plain text comparison.
        /// </summary>
        public TemplateFileShellHelper(TemplateFile templateFile, ConfigShellFile innerFile)
        {
            _templateFile = templateFile;
            _innerFile = innerFile;
        }

        /// <summary>
        /// Specific parsing of the file template for SHELL ADD_*_SHELL actions
        /// </summary>
        /// <returns></returns>
        public override bool Parse()
        {
            // Becomes true once any marker line or formatter line is seen; only then is the info
            // array stored.
            bool hasSpecialFormatter = false;

            //for each line, find a "BACKUP" specific extension, and store this info in a different array
            List<TemplateFileUnitInfoWithLine> tfuNew = new List<TemplateFileUnitInfoWithLine>();
            // Entry whose block or condition the next line can join; null when the next line
            // starts fresh.
            TemplateFileUnitInfo tfuPrev = null;
            // Next block number handed to setBlockCond, so each ">>" loop block gets its own
            // number.
            int nblockstart = 0;
            // True between a "<<<cond" line and its closing "<<<" line, so every line in between
            // copies that condition.
            bool blockCond = false;
            // Paths built on these placeholders ask AdvancedFormatter for its special formatter
            // type instead of the normal one.
            int specialFormatter = AdvancedFormatter.TYPE_NORMAL;
            if (_templateFile.getPath().Contains("%WEIDU_GAME") || _templateFile.getPath().Contains("%MOD_FOLDER") || _templateFile.getPath().Contains("%WEIDU_LANGUAGE"))
            {
                specialFormatter = AdvancedFormatter.TYPE_SPECIAL;
            }

            // Marker lines are removed in place and i is decremented, so each surviving line k
            // lines up with tfuNew[k]. For example, the template lines "<<<c", "a", "<<<" and "b"
            // leave ["a","b"] with two entries, where "a" carries condition c and "b" has none.
            for (int i = 0; i < _innerFile.getLines().Count; i++)
            {
                TemplateFileUnitInfoWithLine tfui = new TemplateFileUnitInfoWithLine();
                // Lines starting with "<<<" open or close a condition block; the marker's own
                // entry is never added to tfuNew and only carries the condition forward.
                if (_innerFile.getLines()[i].StartsWith("<<<"))
                {
                    string s = _innerFile.getLines()[i];
                    // A bare "<<<" closes the block, so lines after it stop inheriting the
                    // condition.
                    if (s == "<<<") //end of block
                    {
                        tfuPrev = null;
                        _innerFile.getLines().RemoveAt(i);
                        i--;
                        blockCond = false;

                        continue;
                    }
                    else if (s.Length > 3)
                    {
                        // The text after "<<<" is the condition name that Match later sets true or
                        // false in the dictionary.
                        string cond = s.Substring(3);
                        //we want to have a condition that applies to all lines and this info must not go to any real
                        //element of the file (we are not using the "Condition" property of tfui).
                        tfui._condition = cond;
                        tfui._blockNum = -1;
                        tfui._blockFirst = null;
                        tfuPrev = tfui;

                        _innerFile.getLines().RemoveAt(i);
                        i--; //we just removed a whole line
                        blockCond = true;
                        hasSpecialFormatter = true;

                        continue;
                    }
                }
                else if (_innerFile.getLines()[i].StartsWith(">>"))
                {
                    // Lines starting with ">>" describe a loop block; setBlockCond receives the
                    // rest of the line and the next free block number.
                    string cond = _innerFile.getLines()[i].Substring(2);
                    if (tfui.setBlockCond(cond, nblockstart))
                    {
                        tfui._blockFirst = null;
                        // The counter advances only when a real block number was assigned.
                        if (tfui._blockNum > -1)
                        {
                            nblockstart++;
                        }
                    }

                    tfuPrev = tfui;

                    _innerFile.getLines().RemoveAt(i);
                    i--; //we just removed a whole line
                    hasSpecialFormatter = true;
                    
                    continue;
                }

                // A formatter is returned only for lines holding placeholders; other lines keep a
                // null formatter and are compared literally.
                tfui._formatter = AdvancedFormatter.getFormatter(_innerFile.getLines()[i], specialFormatter);
                if (tfui._formatter != null)
                {
                    hasSpecialFormatter = true;
                }

                // Inside a "<<<" block the line takes the block's condition and stays out of
                // loop-block grouping.
                if (blockCond && tfuPrev != null)
                {
                    tfui._condition = tfuPrev._condition;
                    tfui._blockNum = -1;
                    tfui._blockFirst = null;
                }

                // Outside a condition block, updateBlock decides whether this line continues
                // tfuPrev's loop block; if it does not, the chain is reset.
                if (!blockCond && tfui.updateBlock(tfuPrev, true)) //condition is to differentiate lines from all in the same block and lines of new block
                {
                    if (tfuPrev._blockFirst == null)
                        tfui._blockFirst = tfui;
                    tfuPrev = tfui;
                }
                else if (!blockCond)
                {
                    tfuPrev = null;
                }

                // Records the line's index after the earlier marker lines were removed.
                tfui._line = i;
                tfuNew.Add(tfui);
            }
            // When nothing special was found the tag is left unset, and the other methods fall
            // back to plain text.
            if (hasSpecialFormatter)
            {
                _innerFile.setTag(tfuNew.ToArray());
                _hasFormatting = true;
            }

            // Returns the inherited flag, which may already have been set before this call.
            return _hasFormatting;
        }

        /// <summary>
        /// Takes the strings Match returned and removes them from the target; List.Remove drops
        /// only the first equal line for each string, and non-string entries are skipped.
        /// </summary>
        public override void removeFileContent(ISimpleDic dic, ConfigFile toUpdate, List<object> lo, IContext context)
        {
            ConfigShellFile xu = (ConfigShellFile)toUpdate;
            foreach (object o in lo)
            {
                string s = o as string;
                if (s != null)
                {
                    xu.getLines().Remove(s);
                }
            }
        }

        /// <summary>
        /// Template lines are matched in order, each against the first later target line that fits,
        /// so matches never go backwards. A non-empty line without a match is allowed only if it
        /// has a condition, which is then recorded as false, or if its formatter accepts an empty
        /// string; otherwise the pass fails. Returns the matched target lines, or null on failure.
        /// </summary>
        public override List<object> Match(ConfigFile file, ISimpleDic dic, bool exactMatch, IContext context)
        {
            List<object> ret = new List<object>();

            // Collects captured values; these are copied into dic only when the method returns
            // normally.
            SimpleDicImpl local = new SimpleDicImpl();

            ConfigShellFile cs = (ConfigShellFile)file;

            {
                TemplateFileUnitInfoWithLine[] tabTFUwithLine = (TemplateFileUnitInfoWithLine[])_innerFile.getTag();

                // In single mode this is the same object as local, so captures land there
                // directly.
                SimpleDicImpl useToDoDic = local;

                ConfigShellFile cs2 = cs;

                // Index of the last target line consumed; the next search starts one line after
                // it.
                int linenum = -1; //initialisation
                // Pass counter in multi mode, used as the key prefix for that pass's captured
                // values.
                int localnum = 0;
                // Index of the template line that made the last pass fail, used in the log
                // messages.
                int j = 0;
                for (; ; )
                {
                    // Lets the end of the pass tell whether this pass consumed any target line.
                    int passStart = linenum;
                    if (getIsMulti())
                    {
                        //because matching is reinitialized here even if isMulti (as the common matching values are obtained..through these 
                        //common stored matching values, and the changes for the current regular expression matching are stored
                        //separately)
                        useToDoDic = new SimpleDicImpl();
                    }

                    for (int i = 0; i < _innerFile.getLines().Count; i++)
                    {
                        //we are not going to partially match a modded file line with a template file line
                        bool bMatched = false;
                        for (int i2 = linenum + 1; i2 < cs2.getLines().Count; i2++) //we do not want to go back in the file to match an element
                        {
                            // A formatter line matches when UnFormat can parse the target line,
                            // and it stores the values it extracts in useToDoDic.
                            if (tabTFUwithLine != null && tabTFUwithLine[i] != null && tabTFUwithLine[i]._formatter != null)
                            {
                                bMatched = tabTFUwithLine[i]._formatter.UnFormat(useToDoDic, cs2.getLines()[i2]);
                            }
                            else //does line match?
                            {
                                bMatched = _innerFile.getLines()[i] == cs2.getLines()[i2];
                            }
                            if (bMatched)
                            {
                                string msg = string.Format("File to match with [{0}] check line [{1}] - items are matching", getExtraInfos().getTemplate().name(), _innerFile.getPath(), _innerFile.getLines()[i]);
                                TemplateReadingInfo.AddVerbose("SHELL FILE [" + getExtraInfos().getTemplate().name() + "] - [" + _innerFile.getPath(), _innerFile.getPath(), msg, i, 0);
                                ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);
                                //we do not want to include variables in condition management
                                if (tabTFUwithLine != null && tabTFUwithLine[i] != null && tabTFUwithLine[i]._condition != null)
                                {
                                    // A matched conditioned line marks its condition true, which
                                    // getFileContent later tests through isConditionOk.
                                    useToDoDic[tabTFUwithLine[i]._condition] = true;
                                }
                                linenum = i2;
                                ret.Add(cs2.getLines()[i2]);
                                break;
                            }
                        }
                        //if not matched AND the line is not empty
                        if (!bMatched && !string.IsNullOrEmpty(_innerFile.getLines()[i]))
                        {
                            //check if the no matching is due to a condition
                            if (tabTFUwithLine != null && tabTFUwithLine[i] != null && tabTFUwithLine[i]._condition != null)
                            {
                                string msg = string.Format("File to match with [{0}] check line [{1}] - items are not matching (the concerned line has a condition)", getExtraInfos().getTemplate().name(), _innerFile.getPath(), _innerFile.getLines()[i]);
                                TemplateReadingInfo.AddVerbose("SHELL FILE [" + getExtraInfos().getTemplate().name() + "] - [" + _innerFile.getPath(), _innerFile.getPath(), msg, i, 0);
                                ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);
                                //we do not want to include variables in condition management
                                useToDoDic[tabTFUwithLine[i]._condition] = false;
                            }
                            else if (tabTFUwithLine != null && tabTFUwithLine[i] != null && tabTFUwithLine[i]._formatter != null && tabTFUwithLine[i]._formatter.UnFormat(useToDoDic, string.Empty))
                            {
                                string msg = string.Format("File to match with [{0}] check line [{1}] - items are not matching (the concerned line is a formatter but its not found)", getExtraInfos().getTemplate().name(), _innerFile.getPath(), _innerFile.getLines()[i]);
                                TemplateReadingInfo.AddVerbose("SHELL FILE [" + getExtraInfos().getTemplate().name() + "] - [" + _innerFile.getPath(), _innerFile.getPath(), msg, i, 0);
                                ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);
                            }
                            else
                            {//too bad...
                                // A required line is missing; linenum is reset so the code after
                                // the loop treats this pass as failed.
                                j = i;
                                linenum = -1; //modified file is not matched anymore
                                break;
                            }
                        }
                    }
                    // In single mode, a linenum below zero means a failed pass or nothing matched.
                    if (!getIsMulti() && linenum < 0)
                    {
                        //not a match, but may be perfect match if no condition...
                        bool bNoCond = true;
                        int x;
                        // bNoCond stays true only if every entry has a non-empty condition, or if
                        // there is no info array at all.
                        for (x = 0; tabTFUwithLine != null && x < tabTFUwithLine.Length; x++)
                        {
                            if (tabTFUwithLine[x] == null || string.IsNullOrEmpty(tabTFUwithLine[x]._condition))
                            {
                                bNoCond = false;
                                break;
                            }
                        }
                        if (!bNoCond)
                        {
                            // Some line was required, so the target does not fit and null is
                            // returned.
                            string msg = string.Format("File does not match expected values for [{0}] - Line [{1}] items are not matching (but there is a condition attached, may be a perfect match...)", getExtraInfos().getTemplate().name(), _innerFile.getPath(), j);
                            TemplateReadingInfo.AddWarning("SHELL FILE [" + getExtraInfos().getTemplate().name() + "] - [" + _innerFile.getPath(), _innerFile.getPath(), msg, j, 0);
                            ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, msg);
                            return null;
                        }
                        else
                        {
                            // Every template line was conditional, so the lines already matched
                            // are returned.
                            string msg = string.Format("File matches for [{0}] - Line [{1}] items match", getExtraInfos().getTemplate().name(), _innerFile.getPath(), j);
                            TemplateReadingInfo.AddVerbose("SHELL FILE [" + getExtraInfos().getTemplate().name() + "] - [" + _innerFile.getPath(), _innerFile.getPath(), msg, j, 0);
                            ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);
                            return ret;
                        }
                    }
                    else if (getIsMulti())
                    {
                        // In multi mode the first pass must match, otherwise the whole match is
                        // null.
                        if (linenum < 0 && localnum == 0)
                        {
                            string msg = string.Format("File does not match expected values for [{0}] - Line [{1}], expected position is local to regular expression (empty here)...", getExtraInfos().getTemplate().name(), _innerFile.getPath(), j);
                            TemplateReadingInfo.AddWarning("SHELL FILE [" + getExtraInfos().getTemplate().name() + "] - [" + _innerFile.getPath(), _innerFile.getPath(), msg, j, 0);
                            ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, msg);
                            return null;
                        }
                        else if (linenum >= 0 && linenum != passStart)
                        {
                            // Each successful pass adds its values under a pass prefix. For
                            // template ["a","b"] and target ["x","a","y","b","a","b"], pass 0 ends
                            // at index 3 and writes keys under "_0_". Pass 1 ends at index 5 and
                            // uses "_1_". Pass 2 fails and the loop ends.
                            useToDoDic.copyTo(local, "_" + localnum.ToString() + "_");
                        }
                        else
                        {
                            // This ends the loop after a failed later pass, or after a pass that
                            // consumed nothing, which would otherwise repeat forever.
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                    localnum++;
                }
            }
            if (ret != null)
            {
                //we add all the data for the more specific files 
                local.copyTo(dic);
            }
            return ret;
        }

        /// <summary>
        /// Lets each formatter register its fields in l; nothing happens when Parse stored no info
        /// array.
        /// </summary>
        public override void updateConfigInfos(Dictionary<string, IFieldInfo> l, bool forceNew)
        {
            TemplateFileUnitInfoWithLine[] infos = _innerFile.getTag() as TemplateFileUnitInfoWithLine[];
            if (infos != null)
            {
                {
                    TemplateFileUnitInfoWithLine[] tabTFUwithLine = (TemplateFileUnitInfoWithLine[])_innerFile.getTag();
                    for (int i = 0; i < tabTFUwithLine.Length; i++)
                    {
                        if (tabTFUwithLine[i]._formatter != null)
                        {
                            tabTFUwithLine[i]._formatter.updateConfigInfos(l, forceNew, getTemplate());
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns null when the line's condition fails, so the line is dropped. Formatter lines
        /// are rendered from dic, and all other lines come back unchanged.
        /// </summary>
        private string getFileContentLine(TemplateFileUnitInfoWithLine lineInfo, ISimpleDic dic, IContext context, string content)
        {
            for (; ;)
            {
                if (lineInfo == null || lineInfo.isConditionOk(dic, context))
                {
                    break;
                }
                return null;
            }
            if (lineInfo != null && lineInfo._formatter != null)
            {
                return lineInfo._formatter.Format(dic);
            }

            return content;
        }

        /// <summary>
        /// Builds the output lines, joins them with ConfigShellFile.EOLN_MARK plus one trailing
        /// mark, and encodes the result with enc.
        /// </summary>
        public override byte[] getFileContent(ISimpleDic dic, ConfigFile toUpdate, IContext context, Encoding enc)
        {
            List<string> newContent = new List<string>();
            // In multi mode the existing lines are kept and the rendered template is appended
            // after them.
            bool bTestPart = getIsMulti();
            for (; ; )
            {
                if (bTestPart)
                {
                    ConfigShellFile confIn = toUpdate as ConfigShellFile;
                    if (confIn != null)
                    {
                        foreach (string l in ((ConfigShellFile)toUpdate).getLines())
                        {
                            newContent.Add(l);
                        }
                    }
                }

                {
                    TemplateFileUnitInfoWithLine[] tabTFUwithLine = (TemplateFileUnitInfoWithLine[])_innerFile.getTag();

                    for (int i = 0; i < _innerFile.getLines().Count; i++)
                    {
                        // At a loop-block start, the enumerator repeats every following line with
                        // the same block number once for each iteration.
                        if (tabTFUwithLine != null && tabTFUwithLine[i].isBlockStart())
                        {
                            //multiple lines with a loop
                            //get the info for all the parts of the block
                            int blocklines = 0;
                            TemplateFileUnitInfoEnumerator tfuie = tabTFUwithLine[i].createEnumerator(dic, context);
                            if (tfuie != null)
                            {
                                while (tfuie.next())
                                {
                                    blocklines = 0;
                                    while (i + blocklines < tabTFUwithLine.Length && tabTFUwithLine[i + blocklines]._blockNum == tabTFUwithLine[i]._blockNum)
                                    {
                                        string newLine = getFileContentLine((tabTFUwithLine != null) ? tabTFUwithLine[i + blocklines] : null, dic, context, _innerFile.getLines()[i + blocklines]);
                                        if (newLine != null)
                                        {
                                            _innerFile.getLines()[i + blocklines] = newLine;
                                            newContent.Add(newLine);
                                        }

                                        blocklines++;
                                    }
                                }
                            }
                            // If the enumerator was null or gave no iterations, the block lines
                            // are only counted so they are skipped.
                            if (blocklines == 0)
                            {
                                //count the lines
                                while (i + blocklines < tabTFUwithLine.Length && tabTFUwithLine[i + blocklines]._blockNum == tabTFUwithLine[i]._blockNum)
                                {
                                    blocklines++;
                                }
                            }
                            // Moves past the block; for a three-line block at index 4, i becomes
                            // 6, and the loop increment then moves it to 7.
                            i += blocklines - 1; //anyway removing one line because i is reincremented in the next "for" loop
                        }
                        else
                        {
                            string newLine = getFileContentLine((tabTFUwithLine != null) ? tabTFUwithLine[i] : null, dic, context, _innerFile.getLines()[i]);
                            if (newLine != null)
                            {
                                _innerFile.getLines()[i] = newLine;
                                newContent.Add(newLine);
                            }
                        }
                    }
                }
                // In part mode the existing file is matched against this template, and its lines
                // that are not in the match result are appended after the rendered template.
                if (toUpdate != null && toUpdate is ConfigShellFile && getIsPart())
                {
                    ConfigShellFile confOut = (ConfigShellFile)toUpdate;
                    //what stored in confOut is the ADD_STATE_FILE part, and what is contained in _content iss the ADD_SHELL_CODE part
                    SimpleDicImpl useTestDic = new SimpleDicImpl();
                    List<object> matchingLo = Match(toUpdate, useTestDic, false, context);
                    //logically if the file is not in the file to update, then the Load function was not called,
                    //so the default content must now be part of the file content...
                    //We add the old content of the ADD_STATE_FILE WITHOUT including the matching elements... in microsoft C++, removing
                    //elements from enumerator is complex, thus this test : matchingLo.Count < confOut.getLines.Count
                    {
                        // Lines are compared as text, so any line equal to a matched one is left
                        // out too; if every line matched, nothing is appended.
                        if (matchingLo != null && matchingLo.Count < confOut.getLines().Count)
                        {
                            foreach (string line in confOut.getLines())
                            {
                                if (!matchingLo.Contains(line))
                                {
                                    newContent.Add(line);
                                }
                            }
                        }
                        else if (matchingLo == null && confOut.getLines() != null)
                        {
                            //if no match, we include the old content of the ADD_STATE_FILE
                            foreach (string line in confOut.getLines())
                            {
                                newContent.Add(line);
                            }
                        }
                    }
                }
                break;
            }
            // An empty output still produces one end-of-line mark.
            return StringUtilities.string2Bytes(string.Join(ConfigShellFile.EOLN_MARK, newContent.ToArray()) + ConfigShellFile.EOLN_MARK, enc);
        }
    }



}
