/*
 * Describes one data reference written as "datatype:channel:name". The datatype and the channel
 * are each either an integer or "$" followed by the name of a context variable that is read when
 * the value is needed. parseDataInfos splits a comma list into entries. The getters resolve any
 * link through an IContext. getTranslatedList builds display labels and adds the channel only
 * where it is needed to tell entries apart.
 */
using com.zalrenex.parser;
using com.zalrenex.units;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace com.zalrenex.wijilib.config
{
    public class DataInfos : IDataInfos
    {

        /// <summary>
        /// Name of the context variable that supplies the datatype; when it is non-null, _datatype
        /// is ignored.
        /// </summary>
        private string _dataTypeString;
        /// <summary>
        /// -1 means the datatype was not a plain integer.
        /// </summary>
        private int _datatype = -1;
        private string _channelString;
        /// <summary>
        /// -1 means no channel or a channel taken from _channelString.
        /// </summary>
        private int _channel = -1;
        private string _name;

        /// <summary>
        /// Returns null for a null or empty string. Empty items, as in "1:0,,2:0", still give an
        /// entry, with datatype and channel -1.
        /// </summary>
        public static DataInfos[] parseDataInfos(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string[] ss  = value.Split(',');
                DataInfos[] res = new DataInfos[ss.Length];
                for (int i = 0; i < ss.Length; i++)
                {
                    res[i] = parseOneDataInfo(ss[i]);
                }
                return res;
            }
            return null;
        }

        /// <summary>
        /// Example: "$dt:3:temp" gives datatype link "dt", datatype -1, channel 3 and name "temp".
        /// "5" gives datatype 5, channel -1 and no name. A lone "$" is neither a number nor a link
        /// and leaves the datatype at -1. The local datatype variable is reused for parsing the
        /// channel.
        /// </summary>
        public static DataInfos parseOneDataInfo(string value)
        {
            int datatype;
            var di = new DataInfos();
            var ss = value.Split(':');
            if (!int.TryParse(ss[0], out datatype))
            {
                datatype = -1;
            }
            di._datatype = datatype;
            // The "$" form is tried only when the integer parse failed, and it needs at least one
            // character after the '$'.
            if (datatype < 0 && ss[0].Length > 1 && ss[0][0] == '$')
            {
                di._dataTypeString = ss[0].Substring(1);
            }
            if (ss.Length < 2 || !int.TryParse(ss[1], out datatype))
            {
                datatype = -1;
            }

            if (datatype < 0 && ss.Length > 1 && ss[1].Length > 1 && ss[1][0] == '$')
            {
                di._channelString = ss[1].Substring(1);
            }
            
            // When the channel is a link, this stores -1; the real value is read from the context
            // in getChannel.
            di._channel = datatype;

            if (ss.Length > 2)
            {
                di._name = ss[2];
            }
            return di;
        }

        public DataInfos()
        {
        }

        /// <summary>
        /// A link takes precedence. The context value is read as a double and cast to int, which
        /// truncates toward zero.
        /// </summary>
        public int getDatatype(IContext context)
        {
            if(_dataTypeString!=null)
            {
                return (int)context.getValue(_dataTypeString).getDoubleValue(context);
            }
            return _datatype;
        }

        /// <summary>
        /// Returns the names of the context variables this entry depends on, datatype first, or
        /// null when both parts are literal.
        /// </summary>
        public string[] getLinks()
        {
            if(_dataTypeString != null)
            {
                if(_channelString!=null)
                {
                    return new string[] { _dataTypeString,_channelString };
                }
                else
                {
                    return new string[] { _dataTypeString };
                }
            }
            else if(_channelString != null)
            {
                return new string[] { _channelString };
            }
            return null;
        }

        public int getChannel(IContext context)
        {
            if (_channelString != null)
            {
                return (int)context.getValue(_channelString).getDoubleValue(context);
            }
            return _channel;
        }

        public string getName(IContext context)
        {
            return _name;
        }

        /// <summary>
        /// When alwaysShowChannel is false, a first pass counts how many entries resolve to each
        /// datatype. An entry then shows its channel only if its datatype occurs more than once.
        /// Example: datatypes [1, 1, 2] give labels with a channel for the first two and none for
        /// the third. Each value is the context-resolved ToString(context).
        /// </summary>
        public static List<TranslatedValue<string>> getTranslatedList(IDataInfos[] dataInfos, bool alwaysShowChannel, IContext context, IBlockInfo template, CultureInfo culture)
        {
            var translations = new List<TranslatedValue<string>>();
            if (dataInfos != null)
            {
                if (dataInfos.Length > 0)
                {
                    Dictionary<int, int> uniqDts = null;
                    if (!alwaysShowChannel)
                    {
                        uniqDts = new Dictionary<int, int>();
                        for (int i = 0; i < dataInfos.Length; i++)
                        {
                            var v = 0;
                            var dt = dataInfos[i].getDatatype(context);
                            if (!uniqDts.TryGetValue(dt, out v))
                            {
                                v = 0;
                            }
                            uniqDts[dt] = v + 1;
                        }
                    }
                    for (int i = 0; i < dataInfos.Length; i++)
                    {
                        // Starts at 1 so that, when no counts are made, alwaysShowChannel alone
                        // decides whether the channel is shown.
                        var typeCount = 1;
                        if (uniqDts!=null)
                        {
                            var dt = dataInfos[i].getDatatype(context);
                            if (!uniqDts.TryGetValue(dt, out typeCount))
                            {
                                typeCount = 0;
                            }
                        }
                        var tv = new TranslatedValue<string>(dataInfos[i].ToString(context));
                        tv.Translation = dataInfos[i].getTranslation(context, alwaysShowChannel||typeCount>1, template, culture);
                        translations.Add(tv);
                    }
                }
                
            }
            return translations;
        }

        /// <summary>
        /// Builds the label as the datatype translation, then " (channel)" when channel is true and
        /// the resolved channel is 0 or more, then " [name]" translated through template when one
        /// is given.
        /// </summary>
        public string getTranslation(IContext context, bool channel, IBlockInfo template, CultureInfo culture)
        {
            var dt = getDatatype(context);

            var res = "";
            // get dt translation
            res += DataTypeManager.Instance.getTranslation(DataTypeManager.getDT(dt), culture);

            // get channel if relevant
            if (channel)
            {
                if (getChannel(context) >= 0)
                {
                    res += " (" + getChannel(context).ToString() + ")";
                }
            }

            // get name
            if (_name != null)
            {
                if (template != null)
                {
                    res += " [" + template.getTranslation(_name, _name, culture) + "]";
                }
                else
                {
                    res += " [" + _name + "]";
                }
            }
            return res;
        }

        /// <summary>
        /// Writes the unresolved form back in parse syntax: links keep their '$', and unset numbers
        /// become empty. Example: datatype 5 with no channel gives "5:".
        /// </summary>
        public override string ToString()
        {
            return (_dataTypeString==null?(_datatype<0?"":_datatype.ToString()):"$"+_dataTypeString)+
                ":" + (_channelString != null ? "$"+_channelString : (_channel >= 0 ? _channel.ToString() : "")) +
                 (string.IsNullOrEmpty(_name) ? "" : ":" + _name);
        }

        /// <summary>
        /// Resolves links through the context. Unset parts print as -1, so the output is "5:-1"
        /// where ToString() gives "5:".
        /// </summary>
        public string ToString(IContext context)
        {
            return (getDatatype(context)).ToString() +
                ":" + getChannel(context).ToString() +
                 (string.IsNullOrEmpty(_name) ? "" : ":" + _name);
        }
    }
}
