/*
 * Abstract base for config parsers that walk a Newtonsoft.Json reader one token at a time. Each
 * parse overload builds a JsonTextReader, records the file name, moves to the first token and
 * hands control to the subclass's readRoot. The read helpers share the reader field and its
 * current token: each expects the reader to be positioned on the value it consumes, and leaves it
 * on that value's last token so the caller's loop can continue with the next Read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace com.zalrenex.wijilib.config
  {
  public abstract class BaseJsonParser
    {
    protected JsonReader      reader;
    protected string          _root;
    protected Stack<string>   level = new Stack<string>();
    protected Stack<int>      leveli = new Stack<int>();
    protected string          _currentFileName;
    //存儲當前關鍵字讀到的層次，便於傳遞到下一層

    public int getCurrentLineNumber()
      {
      // Line information exists only on a JsonTextReader, used directly or as the inner reader of
      // a JsonValidatingReader; any other reader reports 0.
      if (reader is JsonTextReader)
        return ((JsonTextReader) reader).LineNumber;
      if (reader is JsonValidatingReader)
        return ((JsonTextReader) ((JsonValidatingReader) reader).Reader).LineNumber;
      return 0;
      }

    public int getCurrentLinePosition()
      {
      if (reader is JsonTextReader)
        return ((JsonTextReader) reader).LinePosition;
      if (reader is JsonValidatingReader)
        return ((JsonTextReader) ((JsonValidatingReader) reader).Reader).LinePosition;
      return 0;
      }

    public object parse(Stream stream, string fileName)
      {
      reader = new JsonTextReader(new StreamReader(stream));
      _currentFileName = fileName;
      // The first Read puts the reader on the root token, for example StartObject, before readRoot
      // starts.
      reader.Read();
      return readRoot(0);
      }

    public object parse(string content, string fileName)
      {
      reader = new JsonTextReader(new StringReader(content));
      _currentFileName = fileName;
      reader.Read();
      return readRoot(0);
      }

    /// <summary>
    /// A single string becomes a one-element array; any token other than a string or an array start
    /// gives null.
    /// </summary>
    public string[] readStringOrList(bool trim = true)
      {
      switch (reader.TokenType)
        {
        case JsonToken.StartArray:
          return readStringList(reader.Depth, trim).ToArray();
        case JsonToken.String:
          return new string[] { readString(trim) };
        }
      return null;
      }

    /// <summary>
    /// depth is the depth of the StartArray token. Items are converted with readString, so numbers
    /// and booleans come back as text.
    /// </summary>
    public List<string> readStringList(int depth, bool trim = true)
      {
      //讀取字符串数组，若其中有空值，则不返回該項
      List<string> list = new List<string>();
      while (reader.Read())
        {
        // Array items sit one level deeper than depth, so getting back to depth means the array
        // has ended.
        if (depth >= reader.Depth)
          break;
        string item = readString(trim);
        if (!string.IsNullOrEmpty(item))
          list.Add(item);
        if (reader.TokenType == JsonToken.EndArray)
          break;
        }
      return list;
      }

    /// <summary>
    /// A lone number becomes a one-element array, truncated toward zero by the int cast, so 3.9
    /// gives [3]. A token that readDouble cannot turn into a number gives an empty array.
    /// </summary>
    public int[] getOneOrMoreInt()
      {
      List<int> list;
      switch (reader.TokenType)
        {
        case JsonToken.StartArray:
          list = readIntList(reader.Depth);
          break;
        default:
          {
          list = new List<int>();
          double dblValue = readDouble();
          if (!double.IsNaN(dblValue))
            list.Add((int) dblValue);
          }
          break;
        }
      if (list != null)
        return list.ToArray();
      return null;
      }

    /// <summary>
    /// Items for which readDouble returns NaN are left out, as are strings and nested containers;
    /// the loop stops on the closing bracket.
    /// </summary>
    public List<int> readIntList(int depth)
      {
      List<int> list = new List<int>();
      while (reader.Read())
        {
        if (depth >= reader.Depth)
          break;
        switch (reader.TokenType)
          {
          case JsonToken.Integer:
          case JsonToken.Boolean:
          case JsonToken.Date:
          case JsonToken.Float:
            double dblValue = readDouble();
            if (!double.IsNaN(dblValue))
              list.Add((int) dblValue);
            break;
          }
        if (reader.TokenType == JsonToken.EndArray)
          break;
        }
      return list;
      }

    /// <summary>
    /// Flattens a JSON object into dotted keys. With an empty baseName,
    /// {"a":{"b":true,"c":["x","y"]}} yields "a.b"→1, "a.c0"→"x" and "a.c1"→"y". The reader must be
    /// on StartObject, and the loop ends when it returns to that depth.
    /// </summary>
    public Dictionary<string, FieldParamInfoObject> readDictionary(string baseName, BaseFieldInfo option)
      {
      int depth = reader.Depth;
      Dictionary<string, FieldParamInfoObject> _fieldIO = new Dictionary<string,FieldParamInfoObject>();
      while (reader.Read() && depth < reader.Depth)
        {
        switch (reader.TokenType)
          {
          case JsonToken.PropertyName:
            string name = readString(true);
            if (!string.IsNullOrEmpty(baseName))
              name = baseName + '.' + name;
            reader.Read();
            switch (reader.TokenType)
              {
              case JsonToken.Boolean:
                _fieldIO.Add(name, new FieldParamInfoObject(option, null, readBoolOrInt() ? 1 : 0));
                break;
              case JsonToken.Integer:
              case JsonToken.Float:
                _fieldIO.Add(name, new FieldParamInfoObject(option, null, readDouble()));
                break;
              case JsonToken.String:
              case JsonToken.Date:
                _fieldIO.Add(name, new FieldParamInfoObject(option, null, readString(true)));
                break;
              case JsonToken.StartArray:
                int index = 0;
                while (reader.Read())
                  {
                  if (reader.TokenType == JsonToken.EndArray)
                    break;
                  // The index is appended with no separator. Dictionary.Add throws
                  // ArgumentException if a key repeats, for example a property "c0" next to an
                  // array "c".
                  _fieldIO.Add(name + index, new FieldParamInfoObject(option, null, readString(true)));
                  index++;
                  }
                break;
              case JsonToken.StartObject:
                // Passing the dotted name as the prefix makes nested keys carry their full path.
                Dictionary<string, FieldParamInfoObject> tmpIO = readDictionary(name, option);
                foreach (KeyValuePair<string, FieldParamInfoObject> io in tmpIO)
                  _fieldIO.Add(io.Key, io.Value);
                break;
              }
            break;
          }
        }
      return _fieldIO;
      }

    /// <summary>
    /// NaN is the "no number" signal that callers test for. Strings, booleans and null all give
    /// NaN.
    /// </summary>
    protected double readDouble()
      {
      switch (reader.TokenType)
        {
        case JsonToken.Float:
          return (double) reader.Value;
        case JsonToken.Integer:
          return (long) reader.Value;
        case JsonToken.Date:
          // Date tokens are turned into a number through ETCU.getEpochFromTime.
          return ETCU.getEpochFromTime((DateTime) reader.Value);
        }
      return double.NaN;
      }

    abstract public object readRoot(int depth);

    /// <summary>
    /// Reads an array of arrays, taking each inner array with readIntList and dropping empty ones,
    /// so [[1,2],[],[3]] gives {{1,2},{3}}.
    /// </summary>
    protected int[][] readIntArray()
      {
      List<int[]> list = new List<int[]>();
      int depth = reader.Depth;
      while (reader.Read())
        {
        if (depth >= reader.Depth)
          break;
        List<int> subList = readIntList(reader.Depth);
        if (subList != null)
          {
          if (subList.Count > 0)
            list.Add(subList.ToArray());
          }
        if (reader.TokenType == JsonToken.EndArray && depth == reader.Depth)
          break;
        }
      return list.ToArray();
      }

    /// <summary>
    /// Floats use the invariant culture, so 1.5 stays "1.5" in every locale. Null and None give
    /// null, and other tokens such as integers use Value.ToString. Trimming applies only to text
    /// that reaches the end of the method.
    /// </summary>
    protected string readString(bool trim = true)
      {
      string value = null;
      switch (reader.TokenType)
        {
        case JsonToken.None:
        case JsonToken.Null:
          return null;
        case JsonToken.Float:
          return ((double) reader.Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
        case JsonToken.Boolean:
          if ((bool)reader.Value==false)
            return "false";
          return "true";
        case JsonToken.Date:
          return ETCU.getEpochFromTime((DateTime) reader.Value).ToString();
        case JsonToken.PropertyName:
        case JsonToken.String:
          value = (string) reader.Value;
          break;
        default:
          if (reader.Value != null)
            value = reader.Value.ToString();
          break;
        }
      if (value != null && trim)
        return value.Trim();
      return value;
      }

    /// <summary>
    /// Numbers count as true when non-zero, so 0.0 gives false and 2 gives true. Any other token
    /// type throws.
    /// </summary>
    protected bool readBoolOrInt()
      {
      switch (reader.TokenType)
        {
        case JsonToken.Boolean:
          return (bool) reader.Value;
          case JsonToken.Integer:
          return (long) reader.Value != 0;
        case JsonToken.Float:
          return (double) reader.Value != 0.0;
        }
      throw new Exception();
      }
    }
  }
