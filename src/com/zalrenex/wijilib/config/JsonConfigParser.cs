/*
 * Parses a board description JSON document into board objects stored in the dictionary handed to
 * the constructor, which readRoot clears and refills. readRoot finds the top-level boards or
 * peripherals section and the inputs section, and hands them to readBoards and readInOuts. Each
 * nested reader walks the shared JSON reader token by token and tracks depth to know where its
 * value ends. Peripherals are joined to their I/O entries by lower-cased name only after the whole
 * root has been read, so the order of the sections in the file does not matter. The _root field
 * holds the section name while a section is read, and prefixes the names of the I/O entries
 * created in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib.config;
using Newtonsoft.Json;
using System.Diagnostics;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config
{
    public class JsonConfigParser : BaseJsonParser
    {
        /// <summary>
        /// This is the caller's own dictionary object; readRoot fills it in place and also returns
        /// it.
        /// </summary>
        protected Dictionary<String, IBoardInfos> _boards;

        public JsonConfigParser(Dictionary<String, IBoardInfos> boards)
        {
            _boards = boards;
        }

        /// <summary>
        /// Reads tokens while they stay deeper than depth, and only inspects property names while
        /// _root is null or empty. Returns the cleared, empty dictionary if either the boards
        /// section or the inputs section is absent.
        /// </summary>
        public override Object readRoot(int depth)
        {
            Dictionary<String, IBoardInfos> result = _boards;
            List<BoardInfos> readedBoards = null;
            Dictionary<String, IInOutInfos> readedInOuts = null;

            result.Clear();

            // recherche les root Boards possibles
            int rDepth = depth;
            while (reader.Read() && rDepth < reader.Depth)
            {

                if (reader.TokenType == JsonToken.PropertyName && String.IsNullOrEmpty(_root))
                {
                    String readed = (String)reader.Value;

                    if (readed.Equals(BoardInfoReader.XL_BOARDS) || readed.Equals(BoardInfoReader.XL_PERIPHS))
                    {
                        _root = readed != null ? readed : "";
                        // Moves onto the section's opening token. readBoards then reads while
                        // tokens are at least one level deeper than it, so it stops at the
                        // section's closing token.
                        reader.Read();
                        readedBoards = readBoards(reader.Depth + 1);
                        _root = "";

                    }
                    else if (readed.Equals(BoardInfoReader.XL_DEFAULT_FPS))
                    {
                        // Steps onto the value so that the loop's next Read moves past it; at root
                        // level this value is not stored.
                        reader.Read();
                    }
                    else if (readed.Equals(BoardInfoReader.XL_INPUTS))
                    {
                        _root = readed != null ? readed : "";
                        reader.Read();
                        readedInOuts = readInOuts(reader.Depth + 1);
                        _root = "";
                    }
                }
            }

            if (readedInOuts == null || readedBoards == null) return result;

            foreach (BoardInfos board in readedBoards)
            {
                IBoardPeriph[] perifs = board.getPeripherals();
                // A peripheral is joined to the I/O entry whose key equals its lower-cased name,
                // matching the lower-cased keys built by readInOuts.
                for (int p = 0; p < perifs.Length; p++)
                {
                    IInOutInfos io = null;
                    if (readedInOuts.TryGetValue(perifs[p].name().ToLower(), out io))
                    {
                        ((BoardPeriph)perifs[p]).setInOut(io);
                    }
                }
                // A later board with the same name replaces an earlier one.
                _boards[board.name()] = board;
            }

            return result;
        }

        /// <summary>
        /// Each property at this level starts a new board named by the property. Its value may be
        /// an object of board settings, an array of peripherals, or a single scalar peripheral,
        /// which is kept only when its name is non-empty.
        /// </summary>
        public List<BoardInfos> readBoards(int depth)
        {
            List<BoardInfos> result = new List<BoardInfos>();
            while (reader.Read() && depth <= reader.Depth)
            {

                if (reader.TokenType == JsonToken.PropertyName)
                {
                    BoardInfos newBoard = new BoardInfos((String)reader.Value);
                    result.Add(newBoard);
                    reader.Read();
                    if (reader.TokenType == JsonToken.StartObject)
                    {
                        readBoardInfos(newBoard);
                        continue;
                    }

                    if (reader.TokenType == JsonToken.StartArray)        // read Periph list
                    {
                        newBoard.setPeripherals(readBoardPeriphList().ToArray());
                        continue;
                    }

                    List<BoardPeriph> periphs = new List<BoardPeriph>();
                    BoardPeriph p = readBoardPeriph();
                    if (p != null && !String.IsNullOrEmpty(p.fullName()))
                    {
                        periphs.Add(p);
                    }
                    newBoard.setPeripherals(periphs.ToArray());
                }
            }
            return result;
        }

        /// <summary>
        /// Starts on an array's opening token and parses each element with readBoardPeriph until
        /// the reader returns to the array's depth. Elements are added even when they carry no
        /// name.
        /// </summary>
        public List<BoardPeriph> readBoardPeriphList()
        {
            List<BoardPeriph> result = new List<BoardPeriph>();
            int rDepth = reader.Depth;

            while (reader.Read() && reader.Depth > rDepth)
            {
                BoardPeriph newPeriph = readBoardPeriph();
                result.Add(newPeriph);
            }

            return result;
        }

        /// <summary>
        /// Accepts either a bare string, which becomes the full name, or an object whose name and
        /// id properties are matched without regard to case. For an object, the StartObject token
        /// raises rDepth by one, so the loop runs over its properties and ends on the closing
        /// token, leaving the reader there for the caller's next Read. The id defaults to -1, and a
        /// fractional number is truncated, so 3.7 gives 3.
        /// </summary>
        public BoardPeriph readBoardPeriph()
        {
            int rDepth = reader.Depth;
            String fullName = null;
            int pId = -1;
            while (reader.Depth >= rDepth)
            {
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    String att = readString(true);
                    if (String.Compare(att, BoardInfoReader.XL_NAME, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        reader.Read();
                        fullName = readString(true);
                    }
                    else if (String.Compare(att, BoardInfoReader.XL_ID, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        reader.Read();
                        pId = (int)readDouble();
                    }
                }
                else if (reader.TokenType == JsonToken.StartObject)
                {
                    rDepth++;
                }
                else
                {
                    // Any other token, such as a bare string element, is taken as the name and
                    // ends the read without advancing the reader.
                    fullName = readString(true);
                    break;
                }
                reader.Read();
            }

            BoardPeriph bp = new BoardPeriph(fullName, pId);
            return bp;
        }

        /// <summary>
        /// Follows the same pattern as readBoardPeriphList, with one readDaughterBoard per array
        /// element.
        /// </summary>
        public List<BoardDaughterInfos> readDaughterBoardList()
        {
            List<BoardDaughterInfos> result = new List<BoardDaughterInfos>();
            int rDepth = reader.Depth;

            while (reader.Read() && reader.Depth > rDepth)
            {
                BoardDaughterInfos newBoard = readDaughterBoard();
                result.Add(newBoard);
            }
            return result;
        }

        /// <summary>
        /// Only the interrupts property is recorded, and getOneOrMoreInt reads it as one integer or
        /// several. Raising rDepth on StartObject keeps the loop inside the object until its
        /// closing token.
        /// </summary>
        public BoardDaughterInfos readDaughterBoard()
        {

            int rDepth = reader.Depth;
            BoardDaughterInfos bdi = new BoardDaughterInfos();
            while (reader.Depth >= rDepth)
            {
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    String att = readString(true);
                    if (String.Compare(att, BoardInfoReader.XL_TOKEN_INTERRUPTS, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        reader.Read();
                        bdi.setAvailableInterrupts(getOneOrMoreInt());
                    }
                }
                else
                {
                    if (reader.TokenType == JsonToken.StartObject)
                    {
                        rDepth++;
                    }
                }
                reader.Read();
            }


            return bdi;
        }

        /// <summary>
        /// Entered on the board object's opening token, which raises rDepth, and reads its
        /// properties until the matching closing token. Property names are matched without regard
        /// to case. Peripherals may be an array or a single entry, and a single entry without a
        /// name leaves the board with an empty peripheral array.
        /// </summary>
        public BoardInfos readBoardInfos(BoardInfos bi)
        {
            int rDepth = reader.Depth;
            while (reader.Depth >= rDepth)
            {
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    String att = readString(true);

                    // The value under this key is stored as the board's default mask.
                    if (String.Compare(att, BoardInfoReader.XL_DEFAULT_FPS, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        reader.Read();
                        int off = (int)readDouble();
                        bi.setDefaultMask(off);
                    }
                    else if (String.Compare(att, BoardInfoReader.XL_FIRMWARE, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        reader.Read();
                        String firmNum = readString(true);
                        bi.setFirmwareSpecific(firmNum);
                    }
                    else if (String.Compare(att, BoardInfoReader.XL_PERIPHS, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        reader.Read();
                        if (reader.TokenType == JsonToken.StartArray)        // read Periph list
                        {
                            bi.setPeripherals(readBoardPeriphList().ToArray());
                        }
                        else
                        {
                            List<BoardPeriph> periphs = new List<BoardPeriph>();
                            BoardPeriph p = readBoardPeriph();
                            if (p != null && !String.IsNullOrEmpty(p.fullName()))
                            {
                                periphs.Add(p);
                            }
                            bi.setPeripherals(periphs.ToArray());
                        }
                    }
                    else if (String.Compare(att, BoardInfoReader.XL_DAUGHTER, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        reader.Read();
                        bi.setDaughterBoardsInfos(readDaughterBoardList().ToArray());
                    }
                }
                else
                {
                    if (reader.TokenType == JsonToken.StartObject)
                    {
                        rDepth++;
                    }
                }
                reader.Read();
            }

            return bi;
        }

        /// <summary>
        /// Each property at this level defines one I/O, keyed by its lower-cased name. A repeated
        /// name is reported through Trace, and the later definition replaces the earlier one. An
        /// array value lists the names of linked I/Os; an object value holds the I/O settings and
        /// may also record links; other values create no entry. The I/O name is prefixed with the
        /// current section, so with _root "A" and key "Temp" it is "A.Temp".
        /// </summary>
        public Dictionary<String, IInOutInfos> readInOuts(int depth)
        {
            Dictionary<String, List<String>> links = new Dictionary<string, List<string>>();
            Dictionary<String, IInOutInfos> result = new Dictionary<String, IInOutInfos>();
            while (reader.Read() && depth <= reader.Depth)
            {
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    InOutInfos newIo = null;
                    String iName = readString(true);
                    if (result.ContainsKey(iName.ToLower()))
                    {
                        Trace.TraceError("Error! Another entry named '{0}' already exist at line {1}.{2} in file '{3}'", iName, getCurrentLineNumber(), getCurrentLinePosition(), _currentFileName);
                    }

                    reader.Read();
                    if (reader.TokenType == JsonToken.StartArray)
                    {
                        // Link names are only collected here. They are resolved after the whole
                        // section is read, so an I/O may link to one defined later.
                        links[iName.ToLower()] = readStringList(depth, true);
                        newIo = new InOutInfos(_root + "." + iName);
                    }
                    else if (reader.TokenType == JsonToken.StartObject)
                    {
                        newIo = new InOutInfos(_root + "." + iName);
                        readInOutConfig(reader.Depth, newIo, links);
                    }
                    if (newIo != null)
                    {
                        result[iName.ToLower()] = newIo;
                    }
                }
            }

            // Link les io ensemble
            foreach (KeyValuePair<String, List<String>> kv in links)
            {
                // Link names are matched case-insensitively against the parsed entries. A missing
                // name is reported and dropped, so the link array holds only the names found, in
                // their listed order.
                List<IInOutInfos> ioList = new List<IInOutInfos>();
                foreach (String s in kv.Value)
                {
                    IInOutInfos io;
                    String name = s.ToLower();
                    if (result.TryGetValue(name, out io))
                    {
                        ioList.Add(io);
                    }
                    else
                    {
                        Trace.TraceError("I/O named '{0}' not found. Link with '{1}' impossible in {2}", s, kv.Key, _currentFileName);
                    }
                }
                ((InOutInfos)result[kv.Key]).setLinks(ioList.ToArray());
            }

            return result;
        }

        /// <summary>
        /// Reads the settings of one I/O object, starting on its opening token at depth and
        /// stopping when the reader leaves the object. Keys are lower-cased before matching. After
        /// each key the reader is moved onto its value, which the matching setter reads; numbers
        /// are read as doubles and truncated to int. Unknown keys are reported as warnings.
        /// </summary>
        public void readInOutConfig(int depth, InOutInfos io, Dictionary<String, List<String>> inoutLinks)
        {
            // when reading inside a \device, store links afterwards
            while (reader.Read() && depth < reader.Depth)
            {
                if (reader.TokenType != JsonToken.PropertyName) continue;


                String ioType = readString(true).ToLower();
                reader.Read();

                switch (ioType)
                {
                    case "period":
                        List<int> pData;
                        // A period may be a single number or an array; a single value that reads
                        // as NaN gives an empty id array.
                        if (reader.TokenType == JsonToken.StartArray)
                        {
                            pData = readIntList(reader.Depth);
                        }
                        else
                        {
                            pData = new List<int>();
                            double rData = readDouble();
                            if (!double.IsNaN(rData))
                            {
                                pData.Add((int)rData);
                            }
                        }
                        io.setDataIds(pData.ToArray());
                        continue;

                    case "data":
                    case "data_out":
                        // Both keys store the I/O's link names under its lower-cased name for
                        // readInOuts to resolve, so when both appear the later one wins. Values
                        // that are neither a string nor an array are ignored.
                        if (reader.TokenType == JsonToken.StartArray)
                        {
                            inoutLinks[io.name().ToLower()] = readStringList(depth, true);
                        }
                        else if (reader.TokenType == JsonToken.String)   // not a array, only one common
                        {
                            List<String> oneString = new List<string>();
                            oneString.Add(readString(true));
                            inoutLinks[io.name().ToLower()] = oneString;
                        }
                        continue;
                    case "level":
                        io.setAdvancedLevel((int)readDouble());
                        continue;
                    case "needtoenable":
                        io.setNeedToEnable(readBoolOrInt());
                        continue;
                    case "extern":                      // used for extern capabilities
                        io.setIsExtern(readBoolOrInt());
                        continue;
                    case "conf_default":
                        io.setDefaultConfigFile(readString(true));
                        continue;
                    case "conf_force":
                        io.setForcedConfigFile(readString(true));
                        continue;
                    case "conf_template":
                        io.setTemplateConfigFile(readString(true));
                        continue;
                    case "unique":
                        io.setUnique(readString(true));
                        continue;
                    case "out_cmd":
                        io.setPeriphCommand(readString(true));
                        continue;
                    case "us_hertz":
                        io.setUsHertz((int)readDouble());
                        continue;
                    case "us_power":
                        io.setUsPowerValues(readIntArray());
                        continue;
                    case "us_maxvolt":
                        io.setUsMaxVolt((int)readDouble());
                        continue;
                    case "us_minvolt":
                        io.setUsMinVolt((int)readDouble());
                        continue;
                    default:
                        Trace.TraceWarning("Trap unknown parameter '{0}' at {1}.{2} in file {3}", ioType, getCurrentLineNumber(), getCurrentLinePosition(), _currentFileName);
                        continue;
                }
            }
        }

    }
}
