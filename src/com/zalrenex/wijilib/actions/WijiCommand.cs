/*
 * Describes one command to send: either a raw string, or a Commands value with arguments, along
 * with its timeout, retry count, wait between retries, wait-sharp flag, expected responses, and
 * write-on-wait and auto-CR flags. The shorter constructors chain down to full constructors that
 * set every field. They default the timeout and retries to -1, the wait between retries to 0, the
 * expected responses to null and the flags to true. getWijiCommands parses a multi-line script
 * into a list of these, and cloneWithNewCommand reuses one command's settings for new text. The
 * fields have no setters, but the arrays are returned as they are stored.
 */
using System;
using System.Collections.Generic;
using com.zalrenex;
using com.zalrenex.wijilib.Languages;

namespace com.zalrenex.wijilib.actions
{
    public struct WijiCommand
    {
        private object _command;
        public object Command { get { return _command; } }

        private object[] _arguments;
        public object[] Arguments { get { return _arguments; } }


        private int _timeout;
        public int Timeout { get { return _timeout; } }

        private int _retries;
        public int Retries { get { return _retries; } }

        private int _waitBetweenRetries;
        public int WaitBetweenRetries { get { return _waitBetweenRetries; } }

        private bool _waitSharp;
        public bool WaitSharp { get { return _waitSharp; } }

        private string[] _waitedResponses;
        public string[] WaitedResponses { get { return _waitedResponses; } }

        private bool _writeOnWait;
        public bool WriteOnWait { get { return _writeOnWait; } }

        private bool _autoAddCr;
        public bool AutoAddCr { get { return _autoAddCr; } }

        /// <summary>
        /// Plain string command: timeout and retries -1, wait between retries 0, waitSharp,
        /// writeOnWait and autoAddCr all true, and no expected responses.
        /// </summary>
        public WijiCommand(string command) : this(command, -1, true, null)
        {
        }
        public WijiCommand(string command, int timeout, bool waitsharp, string[] waitedResponses = null) : this(command, timeout, -1, 0, waitsharp, waitedResponses)
        {
        }
        public WijiCommand(string command, int timeout, int retries, int waitBetweenRetries, bool waitsharp, string[] waitedResponses) : this(command, timeout, retries, waitBetweenRetries, waitsharp, true, true, waitedResponses)
        {
        }
        public WijiCommand(string command, int timeout, int retries, int waitBetweenRetries, bool waitsharp, bool writeOnWait, bool autoAddCr, string[] waitedResponses)
        {
            _command = command;
            _timeout = timeout;
            _retries = retries;
            _waitBetweenRetries = waitBetweenRetries;
            _waitSharp = waitsharp;
            // A string command never carries arguments.
            _arguments = null;
            _waitedResponses = waitedResponses;
            _writeOnWait = writeOnWait;
            _autoAddCr = autoAddCr;
        }

        public WijiCommand(Commands command) : this(command, -1, true)
        {
        }
        public WijiCommand(Commands command, object argument) : this(command, argument, -1, -1, 0, true, null)
        {
        }
        public WijiCommand(Commands command, object[] arguments) : this(command, arguments, -1, true, null)
        {
        }
        /// <summary>
        /// The null argument binds to the object[] overload, which is more specific than object, so
        /// this path ends in the constructor that stores null arguments directly.
        /// </summary>
        public WijiCommand(Commands command, int timeout, bool waitsharp) : this(command, null, timeout, -1, 0, waitsharp, null)
        {

        }
        public WijiCommand(Commands command, object[] arguments, int timeout, bool waitsharp, string[] waitedResponses) : this(command, arguments, timeout, -1, 0, waitsharp, waitedResponses)
        {
        }
        public WijiCommand(Commands command, object[] arguments, int timeout, int retries, int waitBetweenRetries, bool waitsharp, string[] waitedResponses) : this(command, arguments, timeout, retries, waitBetweenRetries, waitsharp, true, true, waitedResponses)
        {
        }

        public WijiCommand(Commands command, object[] arguments, int timeout, int retries, int waitBetweenRetries, bool waitsharp, bool writeOnWait, bool autoAddCr, string[] waitedResponses)
        {
            _command = command;
            _arguments = arguments;
            _timeout = timeout;
            _retries = retries;
            _waitBetweenRetries = waitBetweenRetries;
            _waitSharp = waitsharp;
            _waitedResponses = waitedResponses;
            _writeOnWait = writeOnWait;
            _autoAddCr = autoAddCr;
        }

        public WijiCommand(Commands command, object argument, int timeout, bool waitsharp, string[] waitedResponses = null) : this(command, argument, timeout, -1, 0, waitsharp, waitedResponses)
        {
        }

        public WijiCommand(Commands command, object argument, int timeout, int retries, int waitBetweenRetries, bool waitsharp, string[] waitedResponses) : this(command, argument, timeout, retries, waitBetweenRetries, waitsharp, true, true, waitedResponses)
        {
        }

        public WijiCommand(Commands command, object argument, int timeout, int retries, int waitBetweenRetries, bool waitsharp, bool writeOnWait, bool autoAddCr, string[] waitedResponses)
        {
            _command = command;
            // An array argument becomes the argument list itself through a cast to object[], so
            // value-type arrays such as int[] throw InvalidCastException. Any other non-null value
            // is wrapped in a one-element array, and null leaves no arguments.
            if ((argument != null) && argument.GetType().IsArray)
                _arguments = (object[])argument;
            else if (argument != null)
                _arguments = new object[] { argument };
            else
                _arguments = null;

            _timeout = timeout;
            _waitSharp = waitsharp;
            _retries = retries;
            _waitBetweenRetries = waitBetweenRetries;
            _waitedResponses = waitedResponses;
            _writeOnWait = writeOnWait;
            _autoAddCr = autoAddCr;
        }

        public static List<WijiCommand> getWijiCommands(string commands)
        {
            // Defaults: waitSharp true, retries -1, timeout -1, wait between retries 0.
            return getWijiCommands(commands, true, -1, -1, 0);

        }
        public static List<WijiCommand> getWijiCommands(string commands, bool defaultWaitSharp, int defaultRetries, int defaultTimeout, int defaultWaitBetweenRetries)
        {
            List<WijiCommand> cmds = new List<WijiCommand>();
            // StringSplitOptions.None keeps empty lines, which then add no command but do clear
            // pending continuation text.
            string[] Lines = commands.Split(Utilities.ENDLINESTRINGS, StringSplitOptions.None);
            string currentLine = String.Empty;
            foreach (string line in Lines)
            {
                // A line of two or more characters that ends in a backslash continues onto the
                // next line: the backslash is dropped, j.ax(50110) is appended, and the text waits
                // in currentLine. A line made of just one backslash is not treated as a
                // continuation.
                if (line.Length > 1 && line[line.Length - 1] == '\\')
                    currentLine += line.Substring(0, line.Length - 1) + j.ax(50110);
                else
                {
                    // The line goes through getStandardEscapedString before it is split on ';'.
                    // Part 0 is the command and the later parts are options. A line with no ';'
                    // takes the simple branch and gets all the constructor defaults, not the
                    // method's defaults.
                    string[] splitedCommands = com.zalrenex.StringUtilities.getStandardEscapedString(line).Split(';');
                    if (splitedCommands.Length > 1)
                    {
                        bool waitSharp = defaultWaitSharp;
                        int retries = defaultRetries;
                        int timeout = defaultTimeout;
                        int waitBetweenRetries = defaultWaitBetweenRetries;

                        string[] waitedResponses = null;
                        bool is4DIProtocol = false;
                        bool writeOnWait = true;
                        bool autoAddCr = true;
                        // Options are trimmed, and one-character options are ignored.
                        // Multi-character options are matched against j.ax values. r, b or w
                        // followed by a digit hands the text after the letter to getIntValue for
                        // retries, wait between retries or timeout, falling back to -1, 0 or -1 on
                        // null. For example, 'X;r3;w500' sends '3' and '500' for retries and
                        // timeout.
                        for (int index = 1; index < splitedCommands.Length; index++)
                        {
                            string type = splitedCommands[index].Trim();
                            if (type.Length > 0)
                            {
                                if (type.Length > 1)
                                {
                                    if (type == j.ax(50108))
                                        waitSharp = false;
                                    else if (type == j.ax(50115))
                                        waitSharp = false;
                                    else if (type == j.ax(50118))
                                        waitSharp = true;
                                    else if (type == j.ax(50117))
                                        is4DIProtocol = true;
                                    else if (type == j.ax(50120))
                                        writeOnWait = false;
                                    else if (type == j.ax(50124))
                                        autoAddCr = false;
                                    else if (type.Length > 1 && type[0] == 'r' && Char.IsDigit(type, 1))
                                        retries = com.zalrenex.StringUtilities.getIntValue(type, 1, type.Length) ?? -1;
                                    else if (type.Length > 1 && type[0] == 'b' && Char.IsDigit(type, 1))
                                        waitBetweenRetries = com.zalrenex.StringUtilities.getIntValue(type, 1, type.Length) ?? 0;
                                    else if (type.Length > 1 && type[0] == 'w' && Char.IsDigit(type, 1))
                                        timeout = com.zalrenex.StringUtilities.getIntValue(type, 1, type.Length) ?? -1;
                                }
                            }
                            else if (index + 1 < splitedCommands.Length)
                            {
                                // An empty option part starts the expected responses: every later
                                // part, untrimmed, becomes one response and option parsing stops.
                                // For example, 'X;w100;;OK;ERROR' gives timeout 100 and the
                                // responses OK and ERROR. A trailing empty part, as in 'X;', adds
                                // no responses.
                                waitedResponses = new string[splitedCommands.Length - index - 1];
                                Array.Copy(splitedCommands, index + 1, waitedResponses, 0, waitedResponses.Length);
                                break;
                            }

                        }

                        // Pending continuation text is escaped on its own and placed in front of
                        // the trimmed command, whereas the no-option branch escapes the joined
                        // text in one piece.
                        string cmd = splitedCommands[0].Trim();
                        if (currentLine.Length > 0)
                            cmd = com.zalrenex.StringUtilities.getStandardEscapedString(currentLine) + cmd;

                        // When the j.ax(50117) option is present, the command text is discarded
                        // and a null command is stored with the parsed options.
                        if (is4DIProtocol)
                        {
                            cmd = null;
                        }

                        cmds.Add(new WijiCommand(cmd, timeout, retries, waitBetweenRetries, waitSharp, writeOnWait, autoAddCr, waitedResponses));
                    }
                    else if (line.Trim().Length > 0)
                        cmds.Add(new WijiCommand(com.zalrenex.StringUtilities.getStandardEscapedString(currentLine + line.Trim())));
                    // Reset after every line that is not a continuation, blank ones included, so
                    // continuation text joins only the next line, and a following blank line drops
                    // it.
                    currentLine = String.Empty;
                }
            }

            // Continuation text still pending when the input ends is not emitted.
            return cmds;
        }

        public WijiCommand cloneWithNewCommand(string command)
        {
            // Keeps every setting except Arguments, because the string constructor sets them to
            // null.
            return new WijiCommand(command, this.Timeout, this.Retries, this.WaitBetweenRetries, this.WaitSharp, this.WriteOnWait, this.AutoAddCr, this.WaitedResponses);
        }




    }

}
