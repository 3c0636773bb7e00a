/*
 * Serialises a dictionary to a string and parses it back, and reads field metadata written into
 * the placeholder names of a format. The static getFormatter tries the list formatter first and
 * then the Haack-style formatter. Subclasses fill _matchingDic with each annotated key and its
 * bare field name. updateConfigInfos walks that map, creating or reusing a FieldInfo for each bare
 * name in the caller's dictionary. It then hands each annotated key to updateOneConfigInfo, which
 * turns the annotations into type name, unit, bounds, default, nullable and enumeration settings.
 */
using com.zalrenex.parser;
using System;
using System.Collections.Generic;

namespace com.zalrenex.wijilib.config
{
    public abstract class AdvancedFormatter
    {
        /// <summary>
        /// Maps each key as written in the format, annotations included, to its bare field name. It
        /// stays null in formatters that carry no field metadata, and then updateConfigInfos does
        /// nothing.
        /// </summary>
        protected Dictionary<string, string> _matchingDic;
        public abstract string Format(ISimpleDic dic);
        public abstract bool UnFormat(ISimpleDic dic, string value);
        /// <summary>
        /// Marker characters that start an annotation segment in the short syntax. In
        /// ConfigHaackFormatter the first marker found also ends the bare field name.
        /// </summary>
        protected static readonly char[] configSpecialChars = { '#', '>', '<', '=', '!', '?', '|' };

        public static readonly int TYPE_JSON = 1;
        public static readonly int TYPE_SPECIAL = 2;
        public static readonly int TYPE_NORMAL = 0;

        /// <summary>
        /// Exceptions from either factory are swallowed, so the caller gets null both when no
        /// formatter matches and when building one throws.
        /// </summary>
        public static AdvancedFormatter getFormatter(string value, int type)
        {
            AdvancedFormatter afh = null;
            try
            {
                afh = ConfigListFormatter.getFormatter(value);
                if (afh==null)
                {
                    afh = ConfigHaackFormatter.getFormatter(value, type);
                }
                    
            }
            catch (Exception)
            {
                
            }
            return afh;
        }

        public static AdvancedFormatter getFormatter(string value)
        {
            return getFormatter(value, TYPE_NORMAL);
        }

        /// <summary>
        /// Entries already in l are cast to FieldInfo and updated in place, so l must hold
        /// FieldInfo instances. With forceNew, each bare name gets a fresh FieldInfo bound to
        /// template, replacing any existing entry.
        /// </summary>
        public virtual void updateConfigInfos(Dictionary<string, IFieldInfo> l, bool forceNew, IBlockInfo template)
        {
            if(_matchingDic==null)
            {
                return;
            }
            foreach(var kvp in _matchingDic)
            {
                IFieldInfo vci = null;
                FieldInfo mvci = null;
                if(forceNew || !l.TryGetValue(kvp.Value, out vci))
                {
                    mvci = new FieldInfo(kvp.Value);
                    mvci.setTemplate(template);
                    l[kvp.Value] = mvci;
                }
                // mvci is non-null only when a new entry was created just above; otherwise the
                // existing entry is updated.
                updateOneConfigInfo(mvci == null ? (FieldInfo)vci : mvci, kvp.Key);
            }
        }

        /// <summary>
        /// Two syntaxes are accepted. The positional form "name#type#unit#min#max#default" is used
        /// when the string splits into three or more parts on '#' and the first '#' is not at index
        /// 0. Otherwise the short marker form is used. Example: "speed#double#m/s#0#10#5" gives
        /// type "double", unit "m/s", minimum 0, maximum 10 and default "5".
        /// </summary>
        public void updateOneConfigInfo(FieldInfo vci, string fullNameString)
        {
            bool usingCsv = false;
            // is it typeName#dataType
            var t2pos = fullNameString.IndexOf('#');
            if (t2pos > 0)
            {
                // it is
                var sss = fullNameString.Split('#');
                // A single '#', as in "name#type", gives only two parts and is left to the short
                // syntax, where '#type' sets the type name.
                if (sss.Length > 2)
                {
                    var typeName = sss[1].ToLower().Trim();
                    vci.setTypeName(typeName);
                    usingCsv = true;
                    // first parameter : unit
                    if (sss.Length > 2 && !string.IsNullOrEmpty(sss[2].Trim()))
                    {
                        vci.set(FBase.unit, sss[2].Trim());
                    }

                    // second parameter : domain
                    if (sss.Length > 3)
                    {
                        // Bounds are stored only when the parsed value is not NaN, so an empty
                        // minimum slot such as "a#t#u##10" still allows a maximum of 10.
                        double u = double.NaN;
                        double test = StringUtilities.getDoubleValue(sss[3].Trim());
                        if (sss.Length > 4)
                        {
                            u = StringUtilities.getDoubleValue(sss[4].Trim());
                        }
                        if (!double.IsNaN(test))
                        {
                            vci.set(FBase.minimum, test);
                        }
                        if (!double.IsNaN(u))
                        {
                            vci.set(FBase.maximum, u);
                        }
                        if (sss.Length > 5)
                        {
                            // default value
                            vci.seto(FBase.defaultValue, sss[5].Trim(), false);
                        }
                    }
                }

            }

            // In the short syntax, each marker starts a segment that runs to the next marker or to
            // the end of the string. Example: "level>0<100=50!m" gives minimum 0, maximum 100,
            // default "50" and unit "m". Because the loop requires next > 0, a string that begins
            // with a marker is not parsed at all.
            if (!usingCsv)
            {
                var start = 0;
                var next = fullNameString.IndexOfAny(configSpecialChars, start);
                List<string> nums = null;
                while (next > 0)
                {
                    var nnext = fullNameString.IndexOfAny(configSpecialChars, next + 1);
                    var lenght = 0;
                    // The last segment runs from just after the marker to the end of the string.
                    if (nnext < 0)
                    {
                        lenght = fullNameString.Length - next - 1;
                    }
                    else
                    {
                        lenght = nnext - next - 1;
                    }
                    // Adjacent markers give an empty segment, which is still applied. For example,
                    // "x?" makes the field nullable with an empty null value.
                    if (lenght >= 0)
                    {
                        var toTest = fullNameString.Substring(next + 1, lenght);
                        switch (fullNameString[next])
                        {
                            case '#':
                                vci.setTypeName(toTest);
                                break;
                            case '>':
                                vci.set(FBase.minimum, StringUtilities.getDoubleValue(toTest));
                                break;
                            case '<':
                                vci.set(FBase.maximum, StringUtilities.getDoubleValue(toTest));
                                break;
                            case '=':
                                vci.seto(FBase.defaultValue, toTest, false);
                                break;
                            case '!':
                                vci.set(FBase.unit, toTest.Trim());
                                break;
                            case '?':
                                // '?' marks the field nullable, and the text after it becomes the
                                // value that stands for null.
                                vci.set(FBase.nullable, true);
                                vci.set(FBase.nullValue, toTest);
                                break;
                            // '|' segments are collected in order, so "mode|a|b|c" gives the
                            // enumeration a, b, c.
                            case '|':
                                if (nums == null)
                                {
                                    nums = new List<string>();
                                }
                                nums.Add(toTest);
                                break;
                            default:
                                break;
                        }
                    }
                    next = nnext;
                } // end while

                // The enumeration is set once, after every segment has been read, and only if at
                // least one '|' was seen.
                if (nums != null)
                {
                    vci.set(FBase.enumeration, nums.ToArray(), true, false);
                }
            }
        }
    }
}
