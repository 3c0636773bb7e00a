/*
 * Requests one or more files through GetFileAction, optionally deleting them and skipping names
 * that contain any of a set of exclusion substrings. treatExclude runs testExclude over a list of
 * name and number pairs and removes the matches in place.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions {

    public class GetFile : GetFileBase
    {
        /// <summary>
        /// Shared request for a single file whose name and display name both come from j.ax
        /// lookups. The result of setName is cast back to GetFile.
        /// </summary>
        public static GetFile getInfoFile = (GetFile)new GetFile(j.ax(50056), false).setName(j.ax(50061));

        private string[] _excludes;
        private bool _deleteFiles;
        
        public bool getDeleteFiles()
        {
            return _deleteFiles;
        }

		public string[] getExclude()
		{
			return _excludes;
		}

		public bool treatExclude(List<KeyValuePair<string, int>> fileNames)
		{
			if (_excludes != null)
			{
				int size = fileNames.Count;

                // Decrementing i after RemoveAt makes the loop re-check the element that shifted
                // into the freed slot. For example, the names A.LOG and data.bin with the exclude
                // "log" leave only data.bin, and the method returns true.
                for (int i = 0; i < fileNames.Count; i++) {
                    if (testExclude(fileNames[i].Key)) {
                        fileNames.RemoveAt(i--);
                    }
                }

				return size > fileNames.Count;
			}
			return false;
		}

		/// <summary>
		/// Does a case-insensitive substring match against each exclude entry. With a null exclude
		/// list it returns false.
		/// </summary>
		public bool testExclude(string fileName)
		{
			if (_excludes != null)
			{
                foreach (string exclude in _excludes) {
                    if (fileName.IndexOf(exclude, StringComparison.InvariantCultureIgnoreCase) >= 0) {
                        return true;
                    }
                }
			}
            return false;
		}

		public GetFile(string[] filenames, bool deleteFiles)
			: this(filenames, null, deleteFiles)
		{
		}

		public GetFile(string[] filenames, string[] excludeContains, bool deleteFiles)
        {
			_filenames = filenames;
			_deleteFiles = deleteFiles;
			_excludes = excludeContains;
		}

		public GetFile(string filename, bool deleteFiles)
            : this(filename, null, deleteFiles)
		{
		}

		public GetFile(string filename, string[] excludeContains, bool deleteFiles)
	    {
            _filenames = new string[] { filename };
            _deleteFiles = deleteFiles;
            _excludes = excludeContains;
		}
    }
    
}
