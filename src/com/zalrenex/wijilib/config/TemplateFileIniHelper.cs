/*
 * Matches a configuration INI file against a template INI whose section and key names, values and
 * preceding comments carry formatting, condition and repeat-block markers, and builds new INI
 * content from that same template. Parse must run first: it attaches a TemplateFileUnitInfo tag to
 * every template section and key, and matching, generation and updateConfigInfos all read those
 * tags. Matching runs MatchIni, then MatchSimpleIni, then MatchSimpleIniSection, then
 * MatchSimpleIniKeys, then MatchSimpleIniKey. It captures variables into a dictionary and collects
 * the matched sections and values in a list that removeFileContent can delete. Generation runs
 * getFileContent and getFileContent_Section, writing into a fresh IniParser. Both paths keep
 * per-call numbering state, a dictionary handled through the inherited numbered-name helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using com.zalrenex.wijilib;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
  /// <summary>
  /// _innerFile is always the template; the ConfigIniFile passed to each method is the real file
  /// being matched, updated or merged.
  /// </summary>
  public class TemplateFileIniHelper : TemplateFileHelper
  {
    /// <summary>
    /// Template INI being interpreted. Parse replaces its preceding comments with tags, and
    /// getFileContent and getFileContent_Section overwrite its section names, key names and values
    /// in place whenever formatters apply, so those changes stay on the template after a call.
    /// </summary>
    private ConfigIniFile _innerFile;
    /// <summary>
    /// Stores the template descriptor in the inherited _templateFile, which supplies the renumber
    /// flag and the template name that every log message carries.
    /// </summary>
    public TemplateFileIniHelper(TemplateFile templateFile, ConfigIniFile innerFile)
    {
      _templateFile = templateFile;
      _innerFile = innerFile;
    }

    #region IFileHelper Members

    /// <summary>
    /// Deletes from toUpdate each IniValue in lo by its full name; sections and any other objects
    /// in lo are passed over, so a matched section stays in the file even when its values go. lo
    /// has the shape of the list Match returns, mixing IniSection and IniValue objects, and
    /// toUpdate must be a ConfigIniFile or the cast throws.
    /// </summary>
    public override void removeFileContent(ISimpleDic dic, ConfigFile toUpdate, List<object> lo,IContext context)
    {
      ConfigIniFile commenable = (ConfigIniFile)toUpdate;
      foreach (object o in lo)
      {
        IniValue valueiter = o as IniValue;

        if (valueiter != null)
          commenable.getParser().deleteValue(valueiter.getFullName(), true);
      }
    }

    

    /// <summary>
    /// Lets each formatter attached by Parse add its field descriptions to l: a section's name
    /// formatter, then for each of its keys the name formatter and the value formatter. A section's
    /// _extraFormatter is not consulted, and sections or keys without a TemplateFileUnitInfo tag
    /// add nothing.
    /// </summary>
    public override void updateConfigInfos(System.Collections.Generic.Dictionary<string, IFieldInfo> l, bool forceNew)
    {
      IniSection sectioniter;
      IniValue valueiter;

      foreach (KeyValuePair<string, IniSection> kvpiniiter in _innerFile.getParser().Sections)
      {

        sectioniter = kvpiniiter.Value;
        TemplateFileUnitInfo header = sectioniter.Tag as TemplateFileUnitInfo;
        if (header != null && header._formatter != null)
        {
          header._formatter.updateConfigInfos(l, forceNew, getTemplate());
        }


        foreach (KeyValuePair<string, IniValue> kvp2 in sectioniter.Keys)
        {
          valueiter = kvp2.Value;

          if (valueiter.Tag is TemplateFileUnitInfo && ((TemplateFileUnitInfo)valueiter.Tag)._formatter != null)
          {
            ((TemplateFileUnitInfo)valueiter.Tag)._formatter.updateConfigInfos(l, forceNew, getTemplate());
          }
          if (valueiter.Tag is TemplateFileUnitInfo && ((TemplateFileUnitInfo)valueiter.Tag)._extraFormatter != null)
          {
            ((TemplateFileUnitInfo)valueiter.Tag)._extraFormatter.updateConfigInfos(l, forceNew, getTemplate());
          }
        }

      }
    }

    /// <summary>
    /// Produces the output file as bytes in enc. It optionally seeds the output with the existing
    /// file, emits each template section that passes its condition or block enumerator, optionally
    /// carries over keys the template did not produce, checks the lines and serializes. dic
    /// supplies the values read by formatters and conditions.
    /// </summary>
    public override byte[] getFileContent(ISimpleDic dic, ConfigFile toUpdate, IContext context,Encoding enc)
    {
      try
      {
        // Refreshed from the template on every call, as Match does, before any numbering work
        // starts.
        _useRenumber = _templateFile.getRenumber();
        IniParser ip = new IniParser();

        // In multi mode the existing file's sections and keys are copied in first, so the template
        // output is written on top of them. A section with no keys is recreated empty so it is not
        // lost, and copied values are written uncommented.
        if (getIsMulti() && toUpdate is ConfigIniFile)
        {
          foreach (KeyValuePair<string, IniSection> kvpiniiter in ((ConfigIniFile)toUpdate).getParser().Sections)
          {
            if (kvpiniiter.Value.Keys.Count == 0)
            {
              ip.Sections[kvpiniiter.Key] = new IniSection(ip, kvpiniiter.Value.Name);
              continue;
            }

            foreach (KeyValuePair<string, IniValue> kvpiter in kvpiniiter.Value.Keys)
            {
              System.Diagnostics.Debug.Assert(!kvpiniiter.Value.Name.EndsWith(TemplateReadingInfo.SPECIAL_END));//root section is "theme", and options cannot have "theme" for name
              ip.setValue(kvpiniiter.Value.Name, kvpiter.Value.Name, kvpiter.Value.Value
                , false
                ,false );
            }
          }
        }


        // Numbering state for this call, filled through updateNumberedNameDic: -1 for a section or
        // key left out, otherwise the name it is written under. getNumberedName,
        // getNumberedNameMax and updateValueWithNumberedDic read it back while later sections and
        // values are produced.
        Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic = new Dictionary<string, Dictionary<int, int>>();

        // Non-null only while a repeat-block section is being processed; it is reset after that
        // section's iterations, and the null checks below use it to tell block sections from plain
        // ones.
        TemplateFileUnitInfoEnumerator iteratorForEachBlock = null;

        foreach (KeyValuePair<string, IniSection> kvpiniiter in _innerFile.getParser().Sections)
        {
          // Direct cast: every template section must have been tagged by Parse, or the member
          // access on the next line fails.
          TemplateFileUnitInfo sectioninfo = (TemplateFileUnitInfo)kvpiniiter.Value.Tag;

          // The formatter rewrites the template section's own name from dic, so everything below,
          // including the numbering keys, uses the formatted name.
          if (sectioninfo._formatter != null)
            kvpiniiter.Value.Name = sectioninfo._formatter.Format(dic);

          if (sectioninfo.isBlockStart())
          {
            iteratorForEachBlock = sectioninfo.createEnumerator(dic, context);

            // A null enumerator means the block produces nothing: the section is marked -1 in the
            // numbering state and emits no output.
            if (iteratorForEachBlock == null) // skip this section
            {
              updateNumberedNameDic(kvpiniiter.Value.Name, regroupNumberedNamesDic, -1);
              continue;
            }
          }

          if (sectioninfo._condition != null)
          {
            if (!sectioninfo.isConditionOk(dic, context))
            {
              updateNumberedNameDic(kvpiniiter.Value.Name, regroupNumberedNamesDic, -1);
              continue;
            }
            else
            {
              // For a kept conditioned section the renumbered name is looked up. A result that
              // ends with getRenumberSymbol() is not used, and the section's own name is recorded
              // instead.
              string forceSectionName = getNumberedName(kvpiniiter.Value.Name, regroupNumberedNamesDic, true);
              if (forceSectionName.EndsWith(getRenumberSymbol()))
                forceSectionName = kvpiniiter.Value.Name;
              updateNumberedNameDic(kvpiniiter.Value.Name, regroupNumberedNamesDic, forceSectionName);
            }
          }
          else if (iteratorForEachBlock == null) // default if regex is not specified is equals
          {
            // Plain sections with no condition and no block are recorded as mapping to their own
            // name.
            updateNumberedNameDic(kvpiniiter.Value.Name, regroupNumberedNamesDic, kvpiniiter.Value.Name);
          }
          string forcedNameLog = kvpiniiter.Value.Name;

          int innerBlockDeclaration2 = -1;

          if (iteratorForEachBlock == null)
          {
            string sectionName = getNumberedName(kvpiniiter.Value.Name, regroupNumberedNamesDic, true);
            getFileContent_Section(dic, context, ip, regroupNumberedNamesDic, kvpiniiter, sectionName); // translate one section from templateFile
          }
          else
          {
            string masterSectionName = kvpiniiter.Value.Name;
            // Counts the iterations of the block so the first one can be told apart from the rest.
            innerBlockDeclaration2 = 0;
            while (iteratorForEachBlock.next())
            {
              // From the second iteration on, cleanNumberedNameDic runs for this section name
              // before the next copy is written; the first iteration keeps whatever the condition
              // handling above recorded.
              if (innerBlockDeclaration2 > 0)
                cleanNumberedNameDic(kvpiniiter.Value.Name, regroupNumberedNamesDic, true);

              if (sectioninfo._formatter != null)
              {
                // With a name formatter, each iteration gets its section name by formatting dic
                // again.
                kvpiniiter.Value.Name = sectioninfo._formatter.Format(dic);
                forcedNameLog = kvpiniiter.Value.Name;
              }
              else
              {
                // Without a formatter each copy is numbered: trailing digits are stripped from the
                // master name and '.' plus one more than getNumberedNameMax is appended. With
                // master name "slot12" and a maximum of 4, the copy becomes "slot.5". The stripped
                // name stays in masterSectionName for later iterations, and the new name is
                // recorded as mapping to itself.
                int newNumber = getNumberedNameMax(masterSectionName + getRenumberSymbol(), regroupNumberedNamesDic);
                int intPos = masterSectionName.Length - 1;
                while ((masterSectionName[intPos] >= '0') && (masterSectionName[intPos] <= '9')) intPos--;
                if (intPos + 1 < masterSectionName.Length)
                  masterSectionName = masterSectionName.Substring(0, intPos + 1);

                forcedNameLog = masterSectionName + string.Format(".{0}", newNumber + 1);
                updateNumberedNameDic(forcedNameLog, regroupNumberedNamesDic, forcedNameLog);
              }

              getFileContent_Section(dic, context, ip, regroupNumberedNamesDic, kvpiniiter, forcedNameLog);  // translate one section from templateFile

              innerBlockDeclaration2++;
            }
            // Cleared so the next template section is not handled as part of this block.
            iteratorForEachBlock = null;
          }
        }

        // Part mode: keys of the existing file that the generated content lacks are carried over
        // with their value and commented flag. Existing sections and keys whose tag has a
        // condition that getBoolValue reports false are not carried over, untagged ones are, and
        // existing sections without keys add nothing here.
        if (toUpdate != null && toUpdate is ConfigIniFile && getIsPart())
        {
          ConfigIniFile source = (ConfigIniFile)toUpdate;
          foreach (IniSection section in source.getParser().Sections.Values)
          {
            string contition  = null;
            TemplateFileUnitInfo sectioninfo = section.Tag as TemplateFileUnitInfo;
            if ((sectioninfo != null && (contition = (sectioninfo._condition)) != null)
              && !getBoolValue(dic, contition, context)
              ) //condition not ok -> skip this section
              continue;

            foreach (IniValue valueiter in section.Keys.Values)
            {
              TemplateFileUnitInfo keyinfo = valueiter.Tag as TemplateFileUnitInfo;
              if ((keyinfo != null && (contition = (keyinfo._condition)) != null)
                && !getBoolValue(dic, contition, context)
                ) //condition not ok -> skip this key
                continue;


              // A null from ip.getValue means the template did not produce this key; a key the
              // template did write keeps the template's value.
              if (ip.getValue(section.Name, valueiter.Name) == null)//not defined in templateFile
              {
                ip.setValue(section.Name, valueiter.Name, valueiter.Value, valueiter.Commented, false); // put the original
              }
            }
          }
        }


        // resultContent is only scanned for line problems by testStringFile, which just logs; the
        // returned bytes come from serializing ip again.
        string resultContent = ip.ToString();

        testStringFile(resultContent, dic, context);

        return StringUtilities.string2Bytes(ip.ToString(), enc);
      }
      catch (Exception)
      {
        // A failure while building the content goes to the caller: an empty content would be
        // written as the file.
        throw;
      }
    }

    /// <summary>
    /// Scans generated text and logs, without changing it, three cases: a '\r' right after another
    /// '\r', a '\n' not preceded by '\r', and every character past the 128th on a line. A
    /// 130-character line therefore logs twice, at counts 129 and 130. line counts '\n' characters
    /// from 0, so a lone '\r' does not advance it.
    /// </summary>
    public void testStringFile(String content, ISimpleDic dic, IContext c)
    {
      // True only when the previous character was '\r'; a '\n' or any other character resets it.
      bool printedCRLine = false;
      int line = 0;
      int charCountInLineIter = 0;

      for (int i = 0; i < content.Length; i++)
      {
        if (content[i] == '\r')
        {
          if (printedCRLine)
            TemplateFileHelper.LOG.TraceInformation("File {0} line {1} char {2}: need clean '\\r'", _innerFile.getPath(), dic.get("quickId"), line, _templateFile.getTemplate().name());
          printedCRLine = true;
        }
        else if (content[i] == '\n')
        {

          if (!printedCRLine)
            TemplateFileHelper.LOG.TraceInformation("File {0} line {1} char {2}: incomplete CR '\\r'", _innerFile.getPath(), dic.get("quickId"), line, _templateFile.getTemplate().name());



          printedCRLine = false;
          line++;
          charCountInLineIter = 0;
        }
        else
        {
          charCountInLineIter++;
          if (charCountInLineIter > 128)
            TemplateFileHelper.LOG.TraceInformation("File {0} line {1} char {2} idx {3}: too long inside {4}", _innerFile.getPath(), dic.get("quickId"), line ,charCountInLineIter, _templateFile.getTemplate().name());
          printedCRLine = false;
        }
      }
    }

    /// <summary>
    /// Checks numbering in a parsed file and logs problems without changing anything.
    /// getNumberedName splits a name into a base and a number, or returns null for names it does
    /// not treat as numbered. For each base the first number seen must be 0, and each later one
    /// must be exactly one above the one seen just before. The sequence 0, 1, 3 logs 3 as not
    /// consecutive with 1, and 0, 0 logs a duplicate. Section names are checked across the whole
    /// file; key names are checked within each section, using a fresh dictionary per section.
    /// </summary>
    public void testNumberedFile(IniParser ip, ISimpleDic dic, IContext c)
    {
      
      Dictionary<string, int> regroupNumberedNamesDic = new Dictionary<string, int>();

      foreach (KeyValuePair<string, IniSection> kvpiter in ip.Sections)
      {
        Doublet<string, int> numberedNamesParts = getNumberedName(kvpiter.Key);

        if (numberedNamesParts != null)
        {
          if (!regroupNumberedNamesDic.ContainsKey(numberedNamesParts.Key))
          {
            if (numberedNamesParts.Value < 0)
              TemplateFileHelper.LOG.TraceInformation("File {0}, '{1}'.'{2}' value {3}, start of numbering must be 0 : {4}", _innerFile.getPath(), dic.get("quickId"), numberedNamesParts.Key, numberedNamesParts.Value, _templateFile.getTemplate().name());
            if (numberedNamesParts.Value > 0)
              TemplateFileHelper.LOG.TraceInformation("File {0}, '{1}'.'{2}' value {3}, start of numbering missing at 0 : {4}", _innerFile.getPath(), dic.get("quickId"), numberedNamesParts.Key, numberedNamesParts.Value, _templateFile.getTemplate().name());
          }
          else if (regroupNumberedNamesDic[numberedNamesParts.Key] == numberedNamesParts.Value)
          {
            TemplateFileHelper.LOG.TraceInformation("File {0}, '{1}'.'{2}' value {3}, duplicate : {4}", _innerFile.getPath(), dic.get("quickId"), numberedNamesParts.Key, numberedNamesParts.Value, _templateFile.getTemplate().name());
          }
          else if (regroupNumberedNamesDic[numberedNamesParts.Key] != numberedNamesParts.Value - 1)
          {
            TemplateFileHelper.LOG.TraceInformation("File {0}, '{1}'.'{2}' values {3} and {4} are not consecutive : {5}", _innerFile.getPath(), dic.get("quickId"), numberedNamesParts.Key, regroupNumberedNamesDic[numberedNamesParts.Key], numberedNamesParts.Value, _templateFile.getTemplate().name());
          }

          // The last number seen, not the highest, is what the next entry with the same base is
          // compared with, so the results follow the parser's iteration order.
          regroupNumberedNamesDic[numberedNamesParts.Key] = numberedNamesParts.Value;

          // Two groups of bases also have upper bounds: layer.layer.% is logged above 15, while
          // values.block_id.% and values.slot.% are logged above 7.
          if (numberedNamesParts.Key == "layer.layer.%")
          {
            if (numberedNamesParts.Value > 15)
              TemplateFileHelper.LOG.TraceInformation("File {0}, '{1}'.'{2}' out of range [0~15], value {3}, inside {4}", _innerFile.getPath(), dic.get("quickId"), numberedNamesParts.Key, numberedNamesParts.Value, _templateFile.getTemplate().name());
          }

          if (numberedNamesParts.Key == "values.block_id.%" || numberedNamesParts.Key == "values.slot.%")
          {
            if (numberedNamesParts.Value > 7)
              TemplateFileHelper.LOG.TraceInformation("File {0}, '{1}'.'{2}' out of range [0~15], value {3}, inside {4}", _innerFile.getPath(), dic.get("quickId"), numberedNamesParts.Key, numberedNamesParts.Value, _templateFile.getTemplate().name());
          }
        }

        // Section names ending in "^^" or containing "^%^" or "^#^" are logged too.
        if (kvpiter.Key.EndsWith("^^") || kvpiter.Key.Contains("^%^") || kvpiter.Key.Contains("^#^"))
          TemplateFileHelper.LOG.TraceInformation("File {0}, '{1}'.'{2}' value {3}, start of numbering must be 0 : {4}", _innerFile.getPath(), dic.get("quickId"), kvpiter.Key, kvpiter, _templateFile.getTemplate().name());
               

        Dictionary<string, int> regroupNumberedNamesSectionDic = new Dictionary<string, int>();
          
        foreach (KeyValuePair<string, IniValue> valueiter in kvpiter.Value.Keys)
        {
          numberedNamesParts = getNumberedName(valueiter.Key);
          
          if (numberedNamesParts != null)
          {
             if (!regroupNumberedNamesSectionDic.ContainsKey(numberedNamesParts.Key))
             {
               if (numberedNamesParts.Value < 0)
                 TemplateFileHelper.LOG.TraceInformation("File {0}, '{1}' '{4}'.'{2}' value {3}, start of numbering must be 0 : {5}", _innerFile.getPath(), dic.get("quickId"), numberedNamesParts.Key, numberedNamesParts.Value, kvpiter.Key, _templateFile.getTemplate().name());
               if (numberedNamesParts.Value > 0)
                 TemplateFileHelper.LOG.TraceInformation("File {0}, '{1}' '{4}'.'{2}' value {3}, start of numbering missing at 0 : {5}", _innerFile.getPath(), dic.get("quickId"), numberedNamesParts.Key, numberedNamesParts.Value, kvpiter.Key, _templateFile.getTemplate().name());
             }
             else if (regroupNumberedNamesSectionDic[numberedNamesParts.Key] == numberedNamesParts.Value)
             {
               TemplateFileHelper.LOG.TraceInformation("File {0}, '{1}' '{4}'.'{2}' value {3}, duplicate : {5}", _innerFile.getPath(), dic.get("quickId"), numberedNamesParts.Key, numberedNamesParts.Value, kvpiter.Key, _templateFile.getTemplate().name());
             }
             else if (regroupNumberedNamesSectionDic[numberedNamesParts.Key] != numberedNamesParts.Value - 1)
             {
               TemplateFileHelper.LOG.TraceInformation("File {0}, '{1}' '{5}'.'{2}' values {3} and {4} are not consecutive : {6}", _innerFile.getPath(), dic.get("quickId"), numberedNamesParts.Key, regroupNumberedNamesSectionDic[numberedNamesParts.Key], numberedNamesParts.Value, kvpiter.Key, _templateFile.getTemplate().name());
             }

             regroupNumberedNamesSectionDic[numberedNamesParts.Key] = numberedNamesParts.Value;
          }

          if (kvpiter.Key.EndsWith("^^") || kvpiter.Key.Contains("^%^") || kvpiter.Key.Contains("^#^"))
            TemplateFileHelper.LOG.TraceInformation("File {0}, '{1}' '{4}'.'{2}' value {3}, start of numbering must be 0 : {5}", _innerFile.getPath(), dic.get("quickId"), valueiter.Key, valueiter.Key, kvpiter.Key, _templateFile.getTemplate().name());
        

          // Empty or whitespace-only values are logged only for paths starting with "wiji/",
          // compared case-insensitively, and not for paths ending in gui.ini or summary.ini.
          if (valueiter.Value.Value == null || valueiter.Value.Value.Trim().Length == 0)
          {
            if (_innerFile.getPath().StartsWith("wiji/", StringComparison.OrdinalIgnoreCase))
            {
              if (!_innerFile.getPath().EndsWith("gui.ini") && !_innerFile.getPath().EndsWith("summary.ini"))
                TemplateFileHelper.LOG.TraceInformation("File {0}, '{1}' '{2}.{3}' Value cannot be null : {3}.{4}", _innerFile.getPath(), dic.get("quickId"), valueiter.Key, valueiter.Key, kvpiter.Key, _templateFile.getTemplate().name());
            }
          }
        }

      }

    }

    /// <summary>
    /// Writes the keys of one template section into ip under outSectionName, applying each key's
    /// formatters, conditions and repeat blocks and rewriting numbered references inside values.
    /// Numbering entries for keys are recorded under the template section name plus '.' plus the
    /// key name, the same form MatchSimpleIniKey uses.
    /// </summary>
    private void getFileContent_Section(ISimpleDic dic, IContext context, IniParser ip
      , Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic
      , KeyValuePair<string, IniSection> kvpiniiter
      , string outSectionName)
    {
      try
      {

        if (kvpiniiter.Value.Keys.Count == 0) // this section have no key definition, but it exist because it were defined by file update after described in configFile. We must memorize this section declaration.
        {
          // The Sections dictionary key is lower-cased, while the IniSection itself keeps
          // outSectionName with its original case.
          IniSection section = new IniSection(ip, outSectionName);
          ip.Sections[outSectionName.ToLower()] = section;
          return;
        }

        IniValue valueiter;

        TemplateFileUnitInfoEnumerator iteratorForEachBlock = null;
        // Keys are walked by index because a block reads ahead from valueIdx with GetByIndex.
        for (int valueIdx = 0; valueIdx < kvpiniiter.Value.Keys.Count; valueIdx++)
        {
          // A key that fails is logged and left out; the keys after it are still written.
          try {
          KeyValuePair<string, IniValue> kvp2 = kvpiniiter.Value.Keys.GetByIndex(valueIdx);
          valueiter = kvp2.Value;
          // Holds the current key's tag, cast directly, so every key must have been tagged by
          // Parse.
          TemplateFileUnitInfo sectioninfo = (TemplateFileUnitInfo)valueiter.Tag;

          if (sectioninfo._formatter != null)
            valueiter.Name = sectioninfo._formatter.Format(dic);

          if (sectioninfo.isBlockStart())
          {
            iteratorForEachBlock = sectioninfo.createEnumerator(dic, context);

            // A block-start key with a null enumerator is marked -1 and nothing is written for it.
            if (iteratorForEachBlock == null) // skip this section
            {
              updateNumberedNameDic(kvpiniiter.Value.Name + "." + valueiter.Name, regroupNumberedNamesDic, -1);
              continue;
            }
          }

          if (sectioninfo._condition != null)
          {
            // The condition is checked here only for keys outside a block; a block-start key that
            // got an enumerator skips this check.
            if (iteratorForEachBlock == null)
            {
              if (!sectioninfo.isConditionOk(dic, context))
              {
                updateNumberedNameDic(kvpiniiter.Value.Name + "." + valueiter.Name, regroupNumberedNamesDic, -1);

                continue;
              }
              else
              {
                // Same rule as for sections: a renumbered name ending with getRenumberSymbol() is
                // replaced by the plain section.key name before it is recorded.
                string forceName = getNumberedName(kvpiniiter.Value.Name + "." + valueiter.Name, regroupNumberedNamesDic, true);
                if (forceName.EndsWith(getRenumberSymbol()))
                  forceName = kvpiniiter.Value.Name + "." + valueiter.Name;
                updateNumberedNameDic(kvpiniiter.Value.Name + "." + valueiter.Name, regroupNumberedNamesDic, forceName);
              }
            }
          }

          if (iteratorForEachBlock != null)
          {
            // On each iteration, keys are read forward from valueIdx as long as their _blockFirst
            // is this block's start tag, beginning with the start key itself. The first key with
            // another _blockFirst ends the iteration, and the same run of keys is read again on
            // the next iteration.
            while (iteratorForEachBlock.next())
            {
              int countConsumedKeys = 0;
              while ((valueIdx + countConsumedKeys) < kvpiniiter.Value.Keys.Count)
              {
                kvp2 = kvpiniiter.Value.Keys.GetByIndex(valueIdx + countConsumedKeys);
                valueiter = kvp2.Value;
                string forcedNameLog = kvpiniiter.Value.Name + "." + valueiter.Name;
                string forcedName = null;
                TemplateFileUnitInfo keyinfo = (TemplateFileUnitInfo)valueiter.Tag;

                if (keyinfo._blockFirst != sectioninfo)
                  break;

                if (keyinfo._condition != null)
                {
                  // A block key whose condition fails is marked -1 and left out of this iteration
                  // only; it is tested again on the next one.
                  if (!keyinfo.isConditionOk(dic, context))
                  {
                    updateNumberedNameDic(kvpiniiter.Value.Name + "." + valueiter.Name, regroupNumberedNamesDic, -1);

                    countConsumedKeys++;
                    continue;
                  }
                  else
                  {
                    string forceName = getNumberedName(kvpiniiter.Value.Name + "." + valueiter.Name, regroupNumberedNamesDic, true);
                    if (forceName.EndsWith(getRenumberSymbol()))
                      forceName = kvpiniiter.Value.Name + "." + valueiter.Name;
                    updateNumberedNameDic(kvpiniiter.Value.Name + "." + valueiter.Name, regroupNumberedNamesDic, forceName);
                  }
                }

                if (keyinfo._formatter != null)
                {
                  valueiter.Name = keyinfo._formatter.Format(dic);
                  forcedName = valueiter.Name;
                }
                else
                {
                  // Unformatted block keys are numbered the same way as block sections: trailing
                  // digits are stripped from section.key and '.' plus one more than
                  // getNumberedNameMax is appended. For example, "main.color2" with a maximum of 0
                  // becomes "main.color.1".
                  int newNumber = getNumberedNameMax(forcedNameLog + getRenumberSymbol(), regroupNumberedNamesDic);
                  int intPos = forcedNameLog.Length - 1;
                  while ((forcedNameLog[intPos] >= '0') && (forcedNameLog[intPos] <= '9')) intPos--;
                  if (intPos + 1 < forcedNameLog.Length)
                    forcedNameLog = forcedNameLog.Substring(0, intPos + 1);

                  forcedName = forcedNameLog + string.Format(".{0}", newNumber + 1);
                  updateNumberedNameDic(forcedName, regroupNumberedNamesDic, forcedName);

                }
                // _extraFormatter replaces the value from dic before the numbered references in it
                // are rewritten.
                if (keyinfo._extraFormatter != null)
                {
                  valueiter.Value = keyinfo._extraFormatter.Format(dic);
                }

                string updatedValue = updateValueWithNumberedDic(valueiter.Value, kvpiniiter.Value.Name, regroupNumberedNamesDic, false); // Update value depending on <key>.<num>

                // A null from updateValueWithNumberedDic is reported as an unknown numbered
                // reference, and the key is left out with an error that carries its template line.
                // The written key name is forcedName after its first ':'. Without a ':', IndexOf
                // gives -1 and the whole name is used.
                if (updatedValue != null)
                  ip.setValue(outSectionName, forcedName.Substring(forcedName.IndexOf(':') + 1), updatedValue, false, false);
                else
                  TemplateReadingInfo.AddError("Name:"+getTemplate().name()+" Filename:"+getPath()+"."+ kvpiniiter.Value.Name +"."+ valueiter.Name, getPath(), "Unknown reference to numbered value " + kvpiniiter.Value.Name + "." + valueiter.Name + " in :" + valueiter.Value, valueiter.OriginalLine, 0, null);

                ++countConsumedKeys;
              }
            }

            // Cleared so the next key is handled as a plain key unless it opens a block itself.
            iteratorForEachBlock = null;
          }
          else
          {
            // Outside blocks the value is rewritten before this key's own numbering entry is
            // recorded, so it is resolved only against entries recorded for earlier keys and
            // sections.
            string forcedName = getNumberedName(kvpiniiter.Value.Name + "." + valueiter.Name, regroupNumberedNamesDic, true);
            if (sectioninfo._extraFormatter != null)
            {
              valueiter.Value = sectioninfo._extraFormatter.Format(dic);
            }
            string updatedValue = updateValueWithNumberedDic(valueiter.Value, kvpiniiter.Value.Name, regroupNumberedNamesDic, false); // Update value depending on <key>.<num>

            updateNumberedNameDic(kvpiniiter.Value.Name + "." + valueiter.Name, regroupNumberedNamesDic, forcedName);

            if (updatedValue != null)
              ip.setValue(outSectionName, forcedName.Substring(forcedName.IndexOf(':') + 1), updatedValue, false, false);
            else
              TemplateReadingInfo.AddError("Name:" + getTemplate().name() + " Filename:" + getPath() + "." + kvpiniiter.Value.Name + "." + valueiter.Name, getPath(), "Unknown reference to numbered value " + kvpiniiter.Value.Name +"."+ valueiter.Name +" in :" + valueiter.Value, valueiter.OriginalLine, 0, null);
          }
          } catch (Exception e) {
            // The error records the key index and message only; the enumerator is dropped so a
            // failure inside a block does not carry over to the next key.
            TemplateReadingInfo.AddError("Name:" + getTemplate().name() + " Filename:" + getPath() + "." + kvpiniiter.Value.Name, getPath(), "Key " + valueIdx + " not written: " + e.Message, 0, 0, e);
            iteratorForEachBlock = null;
          }

        }
      }
      catch (Exception e)
      {

      }
    }

    /// <summary>
    /// Matches file against the template using a fresh dictionary, and copies the captured values
    /// into dic only when the match succeeds, so a failed match leaves dic untouched. Returns the
    /// matched sections and values, or null.
    /// </summary>
    public override List<object> Match(ConfigFile file, ISimpleDic dic, bool exactMatch, IContext context)
    {
      _useRenumber = _templateFile.getRenumber();
      SimpleDicImpl dic_all = new SimpleDicImpl();
      List<object> listobj = MatchIni((ConfigIniFile)file, dic_all, exactMatch);
      if (listobj != null)
        dic_all.copyTo(dic);
      return listobj;
    }

    private bool MatchSimpleIniKey(string templateSectionName,
      KeyValuePair<string, IniValue> templateKey, IniSection section, ISimpleDic dic, bool exactMatch, List<object> lo,
        Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic)
    {
      // The name the template key is expected under after renumbering. The lookup uses only the
      // part after the first ':', while forcedKey keeps the full name for messages.
      string key = getNumberedName(templateSectionName + "." + templateKey.Value.Name, regroupNumberedNamesDic);
      string forcedKey = key;

      Queue<IniValue> queueAlternatives = null;

      if (key != null)
      {
        int indexOf = key.IndexOf(':');
        if (indexOf >= 0)
          key = key.Substring(indexOf + 1);
      }

      IniValue sectionvalue = section.getValue(key);

      TemplateFileUnitInfo headerinfo = templateKey.Value.Tag as TemplateFileUnitInfo;

      // With a name formatter the direct lookup is discarded. Each key of the section whose name
      // UnFormat accepts, and that lo does not already hold, becomes a candidate: the first one is
      // tried and the rest are queued as alternatives.
      if (headerinfo != null && headerinfo._formatter != null)
      {
        sectionvalue = null;
        queueAlternatives = new Queue<IniValue>();
        foreach (KeyValuePair<string, IniValue> kvpiter in section.Keys)
        {
          if (headerinfo._formatter.UnFormat(dic, kvpiter.Value.Name))
          {
            if (lo.Contains(kvpiter.Value))
              continue;
            
            if (sectionvalue == null)
              sectionvalue = kvpiter.Value;
            else
              queueAlternatives.Enqueue(kvpiter.Value);
          }
        }
      }


      while (true)
      {
        string conditionKeyName = null;

        // For a conditioned key, dic gets 1.0 when a candidate exists and 0.0 otherwise. A missing
        // conditioned key counts as a match, and its numbering entry is invalidated.
        if (headerinfo != null && (conditionKeyName  = headerinfo._condition) != null)
        {
          dic[conditionKeyName] = (sectionvalue == null) ? 0.0 : 1.0;

          if (sectionvalue == null)//yes the condition is false. The key not exist -> no error Return OK to try another value with same key name 
          {
            TemplateReadingInfo.AddVerbose(TemplateReadingInfo.SWITCH_KEY+getTemplate().name() + TemplateReadingInfo.MIDDLE_KEY
              + getPath() + "." + templateSectionName+"."+forcedKey
              , getPath(), String.Format("Name:{0} File:{1}.[{2}] - Key not match - but condition is false so it is not an error", getTemplate().name(), getPath(), forcedKey), templateKey.Value.OriginalLine, 0);

            ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, String.Format("Name:{0} File:{1}.[{2}] - Key not match - but condition is false so it is not an error", getTemplate().name(), getPath(), forcedKey));
            invalidateNumberedNameDic(templateSectionName+"."+templateKey.Value.Name, regroupNumberedNamesDic, true);
            return true; 
          }
        }

        if (sectionvalue == null) // -> really not exist, this is an error
        {
          TemplateReadingInfo.AddWarning(TemplateReadingInfo.SWITCH_KEY + getTemplate().name() + TemplateReadingInfo.MIDDLE_KEY
          + getPath() + "." + templateSectionName + "." + forcedKey
          , getPath(), String.Format("Name:{0} File:{1}.[{2}] - Key definition must exist but not found.", getTemplate().name(), getPath(), forcedKey));

          ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, String.Format("Name:{0} File:{1}.[{2}] - Key definition must exist but not found.", getTemplate().name(), getPath(), forcedKey));
          return false;
        }
        bool bAllIsWell = true;


        // The file's value goes through updateValueWithNumberedDic in matching mode, with the last
        // argument true, before any comparison.
        string correctedEntry = updateValueWithNumberedDic(sectionvalue.Value, templateSectionName, regroupNumberedNamesDic, true);

        // Without a value formatter the comparison is exact string equality with the template
        // value. With one, UnFormat must accept the value: when the file line has a trailing
        // comment, value plus comment is tried first and the bare value second, matching Parse,
        // which built the template's value pattern from Value plus CommentAfter.
        if (headerinfo == null || headerinfo._extraFormatter == null)
        {
          if (correctedEntry != templateKey.Value.Value)
          {
            TemplateReadingInfo.AddWarning(TemplateReadingInfo.SWITCH_KEY + getTemplate().name() + TemplateReadingInfo.MIDDLE_KEY
          + getPath() + "." + templateSectionName + "." + forcedKey
          , getPath(), String.Format("Name:{0} File:{1}.[{2}] - Value [{3}] not match with TemplateFile [{4}]", getTemplate().name(), getPath(), forcedKey,correctedEntry, templateKey.Value.Value), templateKey.Value.OriginalLine, 0);

            ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, String.Format("Name:{0} File:{1}.[{2}] - Value [{3}] not match with TemplateFile [{4}]", getTemplate().name(), getPath(), forcedKey, correctedEntry, templateKey.Value.Value));

            bAllIsWell = false;
          }
        }
        else
        {
          if (String.IsNullOrEmpty(sectionvalue.CommentAfter))
          {
            if (!headerinfo._extraFormatter.UnFormat(dic, correctedEntry))
            {
              TemplateReadingInfo.AddWarning(TemplateReadingInfo.SWITCH_KEY + getTemplate().name() + TemplateReadingInfo.MIDDLE_KEY
            + getPath() + "." + templateSectionName + "." + forcedKey
            , getPath(), String.Format("Name:{0} File:{1}.[{2}] - Value [{3}] not match with TemplateFile [{4}]", getTemplate().name(), getPath(), forcedKey, correctedEntry, templateKey.Value.Value + templateKey.Value.CommentAfter), templateKey.Value.OriginalLine, 0);

              ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, String.Format("Name:{0} File:{1}.[{2}] - Value [{3}] not match with TemplateFile [{4}]", getTemplate().name(), getPath(), forcedKey, correctedEntry, templateKey.Value.Value + templateKey.Value.CommentAfter));
              bAllIsWell = false;
            }
          }
          else
          {
            if (!headerinfo._extraFormatter.UnFormat(dic, updateValueWithNumberedDic(sectionvalue.Value + sectionvalue.CommentAfter, templateSectionName, regroupNumberedNamesDic, true))
              && !headerinfo._extraFormatter.UnFormat(dic, correctedEntry) )
            {
              TemplateReadingInfo.AddWarning(TemplateReadingInfo.SWITCH_KEY + getTemplate().name() + TemplateReadingInfo.MIDDLE_KEY
              + getPath() + "." + templateSectionName + "." + forcedKey
              , getPath(), String.Format("Name:{0} File:{1}.[{2}] - Value [{3}] not match with TemplateFile [{4}]", getTemplate().name(), getPath(), forcedKey, correctedEntry, templateKey.Value.Value + templateKey.Value.CommentAfter), templateKey.Value.OriginalLine, 0);

              ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, String.Format("Name:{0} File:{1}.[{2}] - Value [{3}] not match with TemplateFile [{4}]", getTemplate().name(), getPath(), forcedKey, correctedEntry, templateKey.Value.Value + templateKey.Value.CommentAfter));
              bAllIsWell = false;
            }  
          }
        }

        // On success the value is added to lo, which keeps later formatter scans from taking it
        // again, and the template name is recorded against section plus '.' plus key.
        if (bAllIsWell)
        {
          lo.Add(sectionvalue);
          updateNumberedNameDic(templateSectionName + "." + templateKey.Value.Name, regroupNumberedNamesDic, templateSectionName + "." + key);

          return true;
        }

        //error about value -> this is not the good section -> go to alternative : version without number 
        removeNumberedNameDic(templateSectionName + "." + templateKey.Value.Name, regroupNumberedNamesDic, true, true);



        // Each alternative has UnFormat run again on its name, so dic holds the captures of the
        // candidate now being checked.
        if (queueAlternatives != null && queueAlternatives.Count > 0)
        {
          sectionvalue = queueAlternatives.Dequeue();
          if (sectionvalue != null)
          {
            if (headerinfo != null)
            {
              if (headerinfo._formatter != null)
                headerinfo._formatter.UnFormat(dic, sectionvalue.Name);
            }
          }
        }
        else
        {
          return false;
        }
      }

    }

    /// <summary>
    /// Matches each key of a template section against a file section. Keys whose names end with the
    /// parser's DuplicatePostfix are used only as fallbacks: when key K fails, K+suffix, then
    /// K+suffix+suffix and so on are tried until one matches or no such template key exists. Each
    /// key's captures go into dic_key, which is cleared between attempts, and then into dic_all;
    /// dic receives them only if at least one key actually matched.
    /// </summary>
    private bool MatchSimpleIniKeys(string templateSectionName, IniSection templatesection, IniSection section, ISimpleDic dic, bool exactMatch,List<object> lo
      , Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic)
    {
      SimpleDicImpl dic_all = new SimpleDicImpl();
      SimpleDicImpl dic_key = new SimpleDicImpl();

      String suffix = templatesection.Parser.DuplicatePostfix;
      bool hasMatchedKey = false;

      foreach (KeyValuePair<string, IniValue> vp in templatesection.Keys)
      {
        if ((suffix != null) && (vp.Key.EndsWith(suffix)))
          continue; // Don't read the combined params section

        {
          bool keyValid = false;
          dic_key.Clear();

          if (!MatchSimpleIniKey(templateSectionName, vp, section, dic_key, exactMatch, lo, regroupNumberedNamesDic))
          {
            if (suffix != null)
            {
              string newKey = vp.Key + suffix;
              while (true)
              {
                bool foundSectionWithSuffix = false;
                foreach (KeyValuePair<string, IniValue> v in templatesection.Keys)
                {
                  if (v.Key == newKey)
                  {
                    foundSectionWithSuffix = true;
                    dic_key.Clear();

                    keyValid = MatchSimpleIniKey(templateSectionName, v, section, dic_key, exactMatch, lo, regroupNumberedNamesDic);

                    string msg = string.Format("Name:{0} File:{1} - Suffix section [{2}] checking validity - Result = {3}", getTemplate().name(), getPath(), vp.Value.Section.Name + "." + newKey, keyValid);
                    TemplateReadingInfo.AddVerbose(TemplateReadingInfo.SWITCH_KEY + getTemplate().name() + TemplateReadingInfo.MIDDLE_KEY + getPath() + "." + vp.Value.Section.Name + "." + newKey,
                      getPath(), msg, vp.Value.OriginalLine, 0);

                    ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);

                    break;
                  }
                }

                if (!foundSectionWithSuffix)
                  break;

                if (keyValid)
                {
                  hasMatchedKey = true;
                  break;
                }

                dic_key.Clear();

                newKey += suffix;
              }
            }

            // A key still unmatched but carrying a condition is accepted, with that condition set
            // to false; if its name is numbered, its numbering entry is marked -1. Any other
            // unmatched key fails the whole section.
            if (!keyValid)
            {
              dic_key.Clear();
              TemplateFileUnitInfo header = vp.Value.Tag as TemplateFileUnitInfo;
              String conditionKeyName;

              if (header != null && (conditionKeyName = header._condition) != null)
              {
                dic_key[conditionKeyName] = false;

                if ((getNumberedName(templateSectionName + "." + vp.Value.Name) != null))
                {
                  string msg = string.Format("Name:{0} File:{1} - Key {2} not exist, but condition is false so it is not an error", getTemplate().name(), getPath(), vp.Value.Section.Name + "." + vp.Key);
                  TemplateReadingInfo.AddVerbose(TemplateReadingInfo.SWITCH_KEY + getTemplate().name() + TemplateReadingInfo.MIDDLE_KEY + getPath() + "." + vp.Value.Section.Name + "." + vp.Key,
                      getPath(), msg, vp.Value.OriginalLine, 0);

                  ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);



                  updateNumberedNameDic(templateSectionName + "." + vp.Value.Name, regroupNumberedNamesDic, -1);
                }

                keyValid = true;
              }
            }
            if (!keyValid)
            {
              string msg = string.Format("Name:{0} File:{1}.[{2}] - Key {2} not exist, but definition must found.", getTemplate().name(), getPath(), vp.Value.Section.Name + "." + vp.Key);
              TemplateReadingInfo.AddWarning(TemplateReadingInfo.SWITCH_KEY + getTemplate().name() + TemplateReadingInfo.MIDDLE_KEY + getPath() + "." + vp.Value.Section.Name + "." + vp.Key,
                getPath(), msg, vp.Value.OriginalLine, 0);

              ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, msg);

              return false;
            }
          }
          else
          {
            hasMatchedKey = true;
          }
          if (dic_key.count() > 0)
            dic_key.copyTo(dic_all);
        }
      }

      if (dic_all.count() > 0 && (hasMatchedKey || templatesection.Keys.Count == 0))
        dic_all.copyTo(dic);

      return true;
    }

    /// <summary>
    /// Finds the file section for one template section and matches its keys. Without a name
    /// formatter the section is looked up by its renumbered name. With one, each file section whose
    /// name UnFormat accepts, and that lo does not hold, becomes a candidate: the first is tried
    /// and the rest are queued. On success the template name is recorded against the actual section
    /// name and the section is added to lo.
    /// </summary>
    private bool MatchSimpleIniSection(KeyValuePair<string, IniSection> templateSection, ConfigIniFile file, ISimpleDic dic, bool exactMatch, List<object> lo, Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic)
    {
      IniSection section = null;

      TemplateFileUnitInfo header = templateSection.Value.Tag as TemplateFileUnitInfo;

      Queue<IniSection> queueAlternatives = null; 

      Doublet<string, int> namesplit = getNumberedName(templateSection.Value.Name);
      if (header != null && header._formatter!= null)
      {
        queueAlternatives = new Queue<IniSection>();
        foreach (KeyValuePair<string, IniSection> kvpiter in file.getParser().Sections)
        {
          {
            if (header._formatter.UnFormat(dic, kvpiter.Value.Name))
            {
              if (lo.Contains(kvpiter.Value))
                continue;
              
              if (section == null)
                section = kvpiter.Value;
              else
                queueAlternatives.Enqueue(kvpiter.Value);
            }
          }
        }
        // UnFormat has just run on every candidate, so it runs again on the first one to leave dic
        // holding that candidate's captures.
        if (section != null && queueAlternatives.Count > 0)
          header._formatter.UnFormat(dic, section.Name);
      }
      else
      {
        section = file.getParser().getSection(getNumberedName(templateSection.Value.Name, regroupNumberedNamesDic, true));
      }

      while (true)
      {
        string conditionKeyName = null;

        // With renumbering on, when the renumbered name is not in the file, the template's literal
        // name is tried. It is accepted only if the renumbered number is lower than the template's
        // and no section exists for any number from the renumbered one up to, but not including,
        // the template's; each number in that range through the template's is then recorded as
        // mapping to itself. With a renumbered number of 1 and a template number of 3, sections 1
        // and 2 must be absent, and 1, 2 and 3 are recorded.
        if (section == null && _useRenumber && templateSection.Value.Name != getNumberedName(templateSection.Value.Name, regroupNumberedNamesDic, true))
        {
          section = file.getParser().getSection(templateSection.Value.Name);
          if (section != null)
          {
            Doublet<string, int> sectionSplit = getNumberedName(getNumberedName(templateSection.Value.Name, regroupNumberedNamesDic, true));
            Doublet<string, int> originSplit = getNumberedName(templateSection.Value.Name);

            if (sectionSplit.Value < originSplit.Value)
            {
              bool freeSectionName = true;
              for (int idx = sectionSplit.Value; idx < originSplit.Value && freeSectionName; idx++)
              {
                if (file.getParser().getSection(sectionSplit.Key + idx.ToString()) != null)
                   freeSectionName = false;
              }
              if (freeSectionName)
              {
                for (int idx = sectionSplit.Value; idx <= originSplit.Value; idx++)
                {
                  updateNumberedNameDic(sectionSplit.Key + idx.ToString(), regroupNumberedNamesDic, sectionSplit.Key + idx.ToString());
                }
                string msg = string.Format("Name:{0} File:{1} - Section [{2}] not exist, using [{3}] with lower number", getTemplate().name(), getPath(), originSplit.Key + sectionSplit.Value.ToString(), templateSection.Key);
                TemplateReadingInfo.AddWarning(TemplateReadingInfo.SWITCH_SECTION + getTemplate().name() + TemplateReadingInfo.MIDDLE_SECTION + getPath() + "." + templateSection.Key,
                                   getPath(), msg, templateSection.Value.OriginalLine, 0);

                ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);
              }
              else
              {
                section = null;
              }
            }
            else
            {
              section = null;
            }
          }
        }

        // A conditioned section gets 1.0 or 0.0 in dic according to whether a section was found. A
        // missing conditioned section is a success, and its numbering entry is invalidated.
        if ((header != null) && ((conditionKeyName = header._condition) != null))
        {
          dic[conditionKeyName] = (section == null) ? 0.0 : 1.0;

          if (section == null)
          {
            string msg = string.Format("Name:{0} File:{1} - Section [{2}] not exist, but condition is false so it is not an error", getTemplate().name(), getPath(), templateSection.Key);
            TemplateReadingInfo.AddVerbose(TemplateReadingInfo.SWITCH_SECTION + getTemplate().name() + TemplateReadingInfo.MIDDLE_SECTION + getPath() + "." + templateSection.Key,
                    getPath(), msg, templateSection.Value.OriginalLine, 0);

            ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);

            invalidateNumberedNameDic(templateSection.Value.Name, regroupNumberedNamesDic, true);

            return true;
          }
        }

        if (section == null)//section not exist in file : error
        {
          string msg = string.Format("Name:{0} File:{1} - Section [{2}] not exist, and this is an error", getTemplate().name(), getPath(), templateSection.Key);
          TemplateReadingInfo.AddWarning(TemplateReadingInfo.SWITCH_SECTION + getTemplate().name() + TemplateReadingInfo.MIDDLE_SECTION + getPath() + "." + templateSection.Key,
            getPath(), msg, templateSection.Value.OriginalLine, 0);

          ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);

          return false;
        }

        // begLog marks lo's length so that a conditioned, numbered section counts as matched only
        // when its keys added something to lo. Otherwise matching moves on to the next candidate.
        int begLog = lo.Count;
        if (MatchSimpleIniKeys(templateSection.Key, templateSection.Value, section, dic, exactMatch, lo, regroupNumberedNamesDic)
          && (begLog != lo.Count || conditionKeyName == null || namesplit == null))
          break;

        // On failure the condition is reset to 0.0, and removeNumberedNameDic and
        // cleanNumberedNameDic run for the section name and for the prefix section name plus '.',
        // before the next queued candidate is tried.
        if (conditionKeyName != null)
          dic[conditionKeyName] = 0.0;

        removeNumberedNameDic(templateSection.Value.Name, regroupNumberedNamesDic, true, true);
        cleanNumberedNameDic(templateSection.Value.Name + ".", regroupNumberedNamesDic, true);
        
        if (queueAlternatives != null && queueAlternatives.Count > 0)
        {
          section = queueAlternatives.Dequeue();
          if (section != null) 
          {
            if (header != null)
            {
              if (header._formatter != null)
                header._formatter.UnFormat(dic, section.Name);
            }
          }
        }
        else
        {
          return false;
        }


      }


      updateNumberedNameDic(templateSection.Value.Name, regroupNumberedNamesDic, section.Name);

      lo.Add(section);     

      return true;
    }

    /// <summary>
    /// Matches each template section against file, in template order. Captures from all sections
    /// gather in mainDic, a duplicate of dic, and are copied back only when every section matched
    /// or was excused by its condition. The numbering state starts empty for each call, so in multi
    /// mode each pass is numbered on its own.
    /// </summary>
    private bool MatchSimpleIni(ConfigIniFile file, ISimpleDic dic, bool exactMatch,List<Object> lo)
    {
      ISimpleDic mainDic = dic.duplicate();

      SimpleDicImpl dic_section = new SimpleDicImpl();

      string suffix = _innerFile.getParser().DuplicatePostfix;

      Dictionary<string, Dictionary<int, int>> regroupNumberedNamesDic = new Dictionary<string, Dictionary<int, int>>();

      foreach (KeyValuePair<string, IniSection> templateSection in _innerFile.getParser().Sections)
      {
        // Log length before this section, passed to each GroupFrom call below as the start of the
        // entries this section produced.
        int sectionLogCount = TemplateReadingInfo.LIST.Count;

        // Sections named with the suffix are used only as fallbacks for their base section,
        // through the loop below.
        if (suffix != null && templateSection.Key.EndsWith(suffix)) continue; // Don't read the combined sections
        bool sectionValid = false;

        if (!MatchSimpleIniSection(templateSection, file, dic_section, exactMatch, lo, regroupNumberedNamesDic))
        {            
          dic_section.Clear();
          if (suffix != null)
          {
            string completeSectionName = templateSection.Key + suffix;
            while (true)
            {
              bool sectionFound = false;
              foreach (KeyValuePair<string, IniSection> templateSectionAgain in _innerFile.getParser().Sections)
              {
                if (templateSectionAgain.Key == completeSectionName) // Check for full declaration in templates
                {
                  sectionFound = true;
                  // If the base section's numbered name ends with TemplateReadingInfo.SPECIAL_END,
                  // its entry is removed before the suffixed variant is tried.
                  if (getNumberedName(templateSection.Key, regroupNumberedNamesDic).EndsWith(TemplateReadingInfo.SPECIAL_END))
                    removeNumberedNameDic(templateSection.Key, regroupNumberedNamesDic, true, false);

                  sectionValid = MatchSimpleIniSection(templateSectionAgain, file, dic_section, exactMatch, lo, regroupNumberedNamesDic);

                  string msg = string.Format("Name:{0} File:{1} - Suffix section [{2}] checking validity - Result = {3}", getTemplate().name(), getPath(), completeSectionName, sectionValid);
                  TemplateReadingInfo.AddVerbose(TemplateReadingInfo.SWITCH_SECTION + getTemplate().name() + TemplateReadingInfo.MIDDLE_SECTION + getPath() + "." + templateSection.Key,
                      getPath(), msg, templateSection.Value.OriginalLine, 0);

                  ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);

                  break;
                }
              }

              if (!sectionFound)
                break;

              if (sectionValid)
                break;

              dic_section.Clear();
              completeSectionName += suffix;
            }
          }
          if (!sectionValid)
          {
            TemplateFileUnitInfo header = templateSection.Value.Tag as TemplateFileUnitInfo;

            // An unmatched conditioned section is excused: it is logged as verbose, marked -1 if
            // its name is numbered, and adds nothing to mainDic.
            if (header != null && header._condition != null)
            {
              if ((getNumberedName(templateSection.Value.Name) != null))
              {
                string msg = string.Format("Name:{0} File:{1} - Section [{2}] not exist, but condition is false so it is not an error", getTemplate().name(), getPath(), templateSection.Key);
                TemplateReadingInfo.AddVerbose(TemplateReadingInfo.SWITCH_SECTION + getTemplate().name() + TemplateReadingInfo.MIDDLE_SECTION + getPath() + "." + templateSection.Key,
                  getPath(), msg, templateSection.Value.OriginalLine, 0);

                ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);

                updateNumberedNameDic(templateSection.Value.Name, regroupNumberedNamesDic, -1);

              }

              TemplateReadingInfo.GroupFrom(sectionLogCount, 0 ,TemplateReadingInfo.AddVerbose(TemplateReadingInfo.SWITCH_SECTION+getTemplate().name() + TemplateReadingInfo.MIDDLE_SECTION
                + getPath()+"."+templateSection.Key
                , getPath(), String.Format("Name:{0} File:{1} - Section [{2}] not exist, but condition is false so it is not an error", getTemplate().name(), getPath(), templateSection.Key), templateSection.Value.OriginalLine, 0));
              continue;
            }

            if (!sectionValid)
            {
              TemplateReadingInfo.GroupFrom(sectionLogCount, 0, TemplateReadingInfo.AddError(TemplateReadingInfo.SWITCH_SECTION + getTemplate().name() + TemplateReadingInfo.MIDDLE_SECTION
              + getPath() + "." + templateSection.Key
              , getPath(), String.Format("Name:{0} File:{1} - Section [{2}] not exist, and this is an error", getTemplate().name(), getPath(), templateSection.Key), templateSection.Value.OriginalLine, 0, null));

              ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("Name:{0} File:{1} - Section [{2}] not exist, and this is an error", getTemplate().name(), getPath(), templateSection.Key));

              return false;
            }
          }
        }

        if (dic_section.count() > 0)
          dic_section.copyTo(mainDic);

        TemplateReadingInfo.GroupFrom(sectionLogCount, 0, TemplateReadingInfo.AddVerbose(TemplateReadingInfo.SWITCH_SECTION + getTemplate().name() + TemplateReadingInfo.MIDDLE_SECTION
            + getPath() + "." + templateSection.Key
            , getPath(), String.Format("Name:{0} File:{1} - Section [{2}] compared ok", getTemplate().name(), getPath(), templateSection.Key), templateSection.Value.OriginalLine, 0));
      }

      if (mainDic.count() > 0)
        mainDic.copyTo(dic);

      return true;
    }

    /// <summary>
    /// In single mode there is one pass, and the result is null on failure. In multi mode, passes
    /// repeat with a fresh dictionary each and share lo, so formatter scans skip what earlier
    /// passes took. The first pass must succeed or the result is null, and the loop stops at the
    /// first failing pass or at the first later pass that adds nothing to lo. Captures of pass idx
    /// are stored as sPrefixedKey + idx + '.' + name, so pass 2's "color" becomes sPrefixedKey +
    /// "2.color".
    /// </summary>
    protected List<object> MatchIni(ConfigIniFile file, ISimpleDic dic, bool exactMatch)
    {
      List<object> listObj = new List<object>();

      if (getIsMulti() == false)
      {
        if (MatchSimpleIni(file, dic, exactMatch, listObj) == false)
          return null;
        return listObj;
      }

      for (int idx = 0; ; idx++)
      {
        SimpleDicImpl dic_line = new SimpleDicImpl();

        int countBefore = listObj.Count;
        bool res = MatchSimpleIni(file, dic_line, exactMatch, listObj);

        if (!res)
        {
          if (idx == 0)
            return null;
          break;
        }

        if (idx > 0 && listObj.Count == countBefore)
          break;

        foreach (string k in dic_line.keys())
          dic[TemplateFileHelper.sPrefixedKey + idx.ToString() + '.' + k] = dic_line.get(k);
      }

      return listObj;
    }

    #endregion


    /// <summary>
    /// Tags each template section and key with a TemplateFileUnitInfo built from its name, its
    /// value plus trailing comment, and its preceding comment lines, then clears those preceding
    /// comments. A key whose tag has _blockNum above -1 opens a block and becomes blockMaster for
    /// itself and the keys after it; -2 closes the block, and each key is given the current
    /// blockMaster through updateBlock. blockMaster is reset for each section, so blocks stay
    /// within a section, while currentBlockNum keeps counting across sections.
    /// </summary>
    public override bool Parse()
    {
      int currentBlockNum = 0;

      TemplateFileUnitInfo blockMaster = null;

      foreach(KeyValuePair<string, IniSection> sectioniter in _innerFile.getParser().Sections)
      {
        TemplateFileUnitInfo tfui = new TemplateFileUnitInfo(_templateFile);

        // Sections are parsed with no value and block number 0.
        _hasFormatting = _hasFormatting | AddParseInfos(tfui, sectioniter.Value.Name, null,  sectioniter.Value.CommentBefore, 0);
        sectioniter.Value.CommentBefore = string.Empty;

        sectioniter.Value.Tag = tfui;

        blockMaster = null;

        foreach (KeyValuePair<string, IniValue> keyIter in sectioniter.Value.Keys)
        {
          tfui = new TemplateFileUnitInfo(_templateFile);
   
          _hasFormatting = _hasFormatting | AddParseInfos(tfui, keyIter.Value.Name, keyIter.Value.Value + keyIter.Value.CommentAfter, keyIter.Value.CommentBefore, currentBlockNum);
          
          if (tfui._blockNum > -1)
          {
            currentBlockNum++;
            blockMaster = tfui;
          }
          else if (tfui._blockNum == -2)
          {
            blockMaster = null;
          }
          tfui.updateBlock(blockMaster, false);

          keyIter.Value.CommentBefore = string.Empty;

          // Each key forces the result to true, so Parse returns true for any template with at
          // least one key.
          _hasFormatting = true; // meaning each key has a tag

          keyIter.Value.Tag = tfui;
        }

        
      }
      return _hasFormatting;
    }

    /// <summary>
    /// Feeds tfui from one template entry. Each comment line, after the whole comment is trimmed
    /// and split on StringUtilities.CRLN, that starts with TemplateFile.BEGIN_WITH_REGEXP once
    /// trimmed sets a block condition from the line minus its first two characters, numbered
    /// nextBlock. Then the name is set as a format with false and the value with true, and
    /// tfui.isActive() is returned.
    /// </summary>
    public bool AddParseInfos(TemplateFileUnitInfo tfui, string key, string value, string comment, int nextBlock)
    {
      if (!string.IsNullOrEmpty(comment))
      {
        string[] words = comment.Trim().Split(StringUtilities.CRLN);
        for (int i = 0; i < words.Length; i++)
        {
          string s = words[i];
          if (s.Trim().StartsWith(TemplateFile.BEGIN_WITH_REGEXP))
          {
            tfui.setBlockCond(s.Substring(2), nextBlock);
          }
        }
      }

      tfui.setFormat(key, false);

      tfui.setFormat(value, true);

      return tfui.isActive();
    }

  }
}
