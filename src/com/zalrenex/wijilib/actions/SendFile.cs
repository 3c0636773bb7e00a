/*
 * Parameter objects for actions that push files to a device. BaseSendFile keeps parallel arrays of
 * file names and contents, plus an optional command array, and stores the contents as
 * MemoryStreams that ByteContents converts to and from byte arrays. Subclasses fill these arrays
 * in their constructors. SendInfoFile and SendFirmwareFile each hold one file under a name given
 * by j.ax, SendFile holds files the caller names, and SetBridgeBoxParams moves one file to the end
 * and adds reboot and zip flags. UpdateFirmwareIfNeeded only carries a verify flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions
{
    public abstract class BaseSendFile : BaseActionParameters
    {
        public override Type getActionType()
        {
            return typeof(SendFileAction);
        }

        /// <summary>
        /// Index i of _fileNames pairs with index i of _contents. _commands is not indexed with
        /// them and stays null unless the SendFile or SetBridgeBoxParams constructors set it.
        /// </summary>
        protected string[] _fileNames;
        protected System.IO.MemoryStream[] _contents;
        protected string[] _commands;

        internal System.IO.Stream[] getContents()
        {
            return _contents;
        }
        public virtual string[] getFileNames()
        {
            return _fileNames;
        }
        public virtual string[] getCommands()
        {
            return _commands;
        }
        public override IExtendedAction getNewAction()
        {
            return new SendFileAction();
        }

        public byte[][] ByteContents
        {
            get
            {
                // Each read builds a new outer array. ToArray copies a stream's whole buffer
                // regardless of its position, null entries stay null, and null contents give null.
                if (_contents != null)
                {
                    byte[][] ret = new byte[_contents.Length][];
                    for (int i = 0; i < ret.Length; i++)
                        if (_contents[i] != null)
                            ret[i] = _contents[i].ToArray();
                    return ret;
                }
                else
                    return null;
            }
            protected set
            {
                // Each MemoryStream built over an existing array shares that array rather than
                // copying it and cannot grow, so later changes to the caller's array show through;
                // null entries and a null array are kept as null.
                if (value != null)
                {
                    this._contents = new System.IO.MemoryStream[value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (value[i] != null)
                            _contents[i] = new System.IO.MemoryStream(value[i]);
                        else
                            _contents[i] = null;
                    }
                }
                else
                    _contents = null;
            }
        }

        protected BaseSendFile()
        {
        }

    }
    public class SendInfoFile : BaseSendFile
    {

        public SendInfoFile(byte[] content) : base()
        {
            
            // One file named by j.ax(50128) whose content is the given bytes.
            this._fileNames = new string[] { j.ax(50128) };
            this.ByteContents = new byte[][] { content };
        }

    }
    public class SendFirmwareFile : BaseSendFile
    {
        public bool getVerify()
        {
            return _verify;
        }
        private com.zalrenex.binary.FirmwareInfo _firmware;
        private bool _verify;
        public SendFirmwareFile(com.zalrenex.binary.FirmwareInfo fi, bool verify) : base()
        {
            _verify = verify;
            _firmware = fi;
            // The FirmwareInfo is kept for getFirmwareInfo, while its content is read here once,
            // through GetFirmwareContent, into the single file entry.
            _fileNames = new string[] { j.ax(50133) };
            this.ByteContents = new byte[][] { fi.GetFirmwareContent() };
            setRetreiveState(true);
        }
        public com.zalrenex.binary.FirmwareInfo getFirmwareInfo()
        {
            return _firmware;
        }
    }
    public class UpdateFirmwareIfNeeded : BaseActionParameters
    {
        public bool getVerify()
        {
            return _verify;
        }
        private bool _verify;
        public UpdateFirmwareIfNeeded(bool verify) : base()
        {
            _verify = verify;
        }
        public override Type getActionType()
        {
            return typeof(impl.UpdateFirmwareIfNeededAction);
        }
        public override IExtendedAction getNewAction()
        {
            return new impl.UpdateFirmwareIfNeededAction();
        }
        /// <summary>
        /// Shared instances: instance passes verify as true, fast passes it as false.
        /// </summary>
        public static UpdateFirmwareIfNeeded instance = new UpdateFirmwareIfNeeded(true);
        public static UpdateFirmwareIfNeeded fast = new UpdateFirmwareIfNeeded(false);
    }
    public class SetBridgeBoxParams : BaseSendFile
    {
        public override Type getActionType()
        {
            return typeof(SetBridgeBoxParamsAction);
        }
        public override IExtendedAction getNewAction()
        {
            return new SetBridgeBoxParamsAction();
        }

        protected bool _needReboot;
        protected bool _createZip;

        public SetBridgeBoxParams(string[] filenames, byte[][] contents, string[] actions,
            bool needReboot, bool createZip)
        {
            // Finds the first name equal to j.ax(50146) and swaps it with the last entry. For
            // example [X, A, B], with X matching, becomes [B, A, X]. Nothing moves when no name
            // matches or the match is already last. The swap writes into the caller's arrays, and
            // contents must be at least as long as filenames.
            int setIndex = -1;
            for (int i = 0; i < filenames.Length && setIndex < 0; i++)
                if (filenames[i].Equals(j.ax(50146)))
                    setIndex = i;
            if (setIndex >= 0 && setIndex < filenames.Length - 1)
            {
                byte[] tmp = contents[setIndex];
                filenames[setIndex] = filenames[filenames.Length - 1];
                contents[setIndex] = contents[filenames.Length - 1];
                filenames[filenames.Length - 1] = j.ax(50146);
                contents[filenames.Length - 1] = tmp;
            }

            this._fileNames = filenames;
            this.ByteContents = contents;
            this._commands = actions;
            this._needReboot = needReboot;
            _createZip = createZip;
            setRetreiveState(true);
        }
        public System.Collections.Generic.List<com.zalrenex.MemoryFile>
            getFiles(string origin = null)
        {
            System.Collections.Generic.List<com.zalrenex.MemoryFile> ret =
                new System.Collections.Generic.List<com.zalrenex.MemoryFile>();
            // Stops at the shorter of the names and contents. ByteContents is read on each pass
            // and rebuilds its copies every time, and origin is passed unchanged to each
            // MemoryFile.
            for (int i = 0; i < _fileNames.Length && i < ByteContents.Length; i++)
                ret.Add(new com.zalrenex.MemoryFile(_fileNames[i], ByteContents[i], origin));
            return ret;
        }

        public bool getNeedReboot()
        {
            return _needReboot;
        }

        public bool getCreateZip()
        {
            return _createZip;
        }
    }
    public class SendFile : BaseSendFile
    {

        public SendFile(string[] filename, byte[][] content) : base()
        {
            this._fileNames = filename;
            this.ByteContents = content;
        }

        public SendFile(string[] filename, byte[][] content, string[] commands) : base()
        {
            this._fileNames = filename;
            this.ByteContents = content;
            this._commands = commands;
        }
        public SendFile(string filename, byte[] content) : base()
        {
            this._fileNames = new string[] { filename };
            this.ByteContents = new byte[][] { content };
        }
        public string FileName
        {
            get
            {
                // Returns the first name, or null when the name array is empty.
                if (_fileNames.Length >= 1)
                    return _fileNames[0];
                else
                    return null;
            }
            set
            {
                // Replaces all names with this single one; the contents are left as they were.
                this._fileNames = new string[] { value };
            }
        }

    }
}
