// Stand-in for BplusDotNet (BplusTreeBytes): a persistent string-key to byte[] store kept in two files.
//
// The block file holds the values, appended one after the other. The tree file holds a header
// (magic, key length, culture id, committed length of the block file) and the index of the
// committed keys (key, offset and length of the value in the block file); Commit() appends the
// changed values to the block file and then rewrites the tree file. Changes not committed live
// only in memory: reopening gives the state of the last Commit().
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BplusDotNet
{
    public class BplusTreeBytes
    {
        private const string Magic = "AvelourBplusTreeBytes1";

        private readonly string _treeFile;
        private readonly string _blockFile;
        private readonly int _keyLength;
        private readonly int _cultureId;
        private long _blockLength;
        // Committed keys: offset and length of the value in the block file.
        private readonly Dictionary<string, KeyValuePair<long, int>> _index = new Dictionary<string, KeyValuePair<long, int>>(StringComparer.Ordinal);
        // Values set since the last Commit().
        private readonly Dictionary<string, byte[]> _pending = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        private readonly object _lock = new object();

        private BplusTreeBytes(string treeFile, string blockFile, int keyLength, int cultureId)
        {
            _treeFile = treeFile;
            _blockFile = blockFile;
            _keyLength = keyLength;
            _cultureId = cultureId;
        }

        /// <summary>
        /// Creates an empty store in the two files (replacing what they held); keys are at most
        /// keyLength characters.
        /// </summary>
        public static BplusTreeBytes Initialize(string treefileName, string blockfileName, int KeyLength, int CultureId)
        {
            if (KeyLength <= 0)
            {
                throw new ArgumentOutOfRangeException("KeyLength");
            }
            BplusTreeBytes tree = new BplusTreeBytes(treefileName, blockfileName, KeyLength, CultureId);
            File.WriteAllBytes(blockfileName, new byte[0]);
            tree.writeTree();
            return tree;
        }

        /// <summary>
        /// Opens a store made by Initialize with what its last Commit() wrote.
        /// </summary>
        public static BplusTreeBytes ReOpen(string treefileName, string blockfileName)
        {
            using (BinaryReader r = new BinaryReader(File.OpenRead(treefileName), Encoding.UTF8))
            {
                if (r.ReadString() != Magic)
                {
                    throw new IOException("Not a tree file: " + treefileName);
                }
                BplusTreeBytes tree = new BplusTreeBytes(treefileName, blockfileName, r.ReadInt32(), r.ReadInt32());
                tree._blockLength = r.ReadInt64();
                if (new FileInfo(blockfileName).Length < tree._blockLength)
                {
                    throw new IOException("Block file shorter than its tree: " + blockfileName);
                }
                int count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string key = r.ReadString();
                    long offset = r.ReadInt64();
                    int length = r.ReadInt32();
                    tree._index[key] = new KeyValuePair<long, int>(offset, length);
                }
                return tree;
            }
        }

        /// <summary>
        /// The value of the key (committed or not), or defaultValue when the key is not there.
        /// </summary>
        public object Get(string key, object defaultValue)
        {
            lock (_lock)
            {
                byte[] value;
                if (_pending.TryGetValue(key, out value))
                {
                    return value;
                }
                KeyValuePair<long, int> at;
                if (!_index.TryGetValue(key, out at))
                {
                    return defaultValue;
                }
                value = new byte[at.Value];
                using (FileStream f = File.OpenRead(_blockFile))
                {
                    f.Position = at.Key;
                    int done = 0;
                    while (done < value.Length)
                    {
                        int n = f.Read(value, done, value.Length - done);
                        if (n <= 0)
                        {
                            throw new IOException("Block file truncated: " + _blockFile);
                        }
                        done += n;
                    }
                }
                return value;
            }
        }

        public byte[] this[string key]
        {
            set
            {
                if (key == null || value == null)
                {
                    throw new ArgumentNullException(key == null ? "key" : "value");
                }
                if (key.Length > _keyLength)
                {
                    throw new ArgumentException("Key longer than " + _keyLength + " characters: " + key);
                }
                lock (_lock)
                {
                    _pending[key] = (byte[])value.Clone();
                }
            }
        }

        /// <summary>
        /// Writes the values set since the last Commit() to the files.
        /// </summary>
        public void Commit()
        {
            lock (_lock)
            {
                if (_pending.Count == 0)
                {
                    return;
                }
                using (FileStream f = new FileStream(_blockFile, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    // Drops what an interrupted commit may have left after the committed part.
                    f.SetLength(_blockLength);
                    f.Position = _blockLength;
                    foreach (KeyValuePair<string, byte[]> p in _pending)
                    {
                        f.Write(p.Value, 0, p.Value.Length);
                        _index[p.Key] = new KeyValuePair<long, int>(_blockLength, p.Value.Length);
                        _blockLength += p.Value.Length;
                    }
                    f.Flush(true);
                }
                _pending.Clear();
                writeTree();
            }
        }

        /// <summary>
        /// Writes the header and index to a new file that then takes the tree file's place.
        /// </summary>
        private void writeTree()
        {
            string tmp = _treeFile + ".new";
            using (BinaryWriter w = new BinaryWriter(File.Create(tmp), Encoding.UTF8))
            {
                w.Write(Magic);
                w.Write(_keyLength);
                w.Write(_cultureId);
                w.Write(_blockLength);
                w.Write(_index.Count);
                foreach (KeyValuePair<string, KeyValuePair<long, int>> e in _index)
                {
                    w.Write(e.Key);
                    w.Write(e.Value.Key);
                    w.Write(e.Value.Value);
                }
            }
            if (File.Exists(_treeFile))
            {
                File.Delete(_treeFile);
            }
            File.Move(tmp, _treeFile);
        }
    }
}
