/*
 * Describes a DeleteFilesAction: which files to remove, whether wildcard deletion applies, whether
 * errors are waited for, and optional data file type information. The presence of that information
 * alone switches DeleteDatas on. All values are fixed in the constructor and only read afterwards
 * through properties.
 */
using System;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions 
{
    public class DeleteFiles : BaseActionParameters
    {

        private bool _isDeleteWildcard;
        private bool _waitErrors;
        private string[] _files;
        private FilesTypeInfos _dataFilesTypeInfos;

        public bool IsDeleteWildcard {
            get { return _isDeleteWildcard; }
        }

        /// <summary>
        /// True exactly when data file type information was given, so passing null turns data
        /// deletion off.
        /// </summary>
        public bool DeleteDatas {
            get { return _dataFilesTypeInfos != null; }
        }

        public string[] FilesToDelete {
            get { return _files; }
        }

        public bool WaitErrors
        {
            get { return _waitErrors; }
        }

        public FilesTypeInfos DataFilesTypeInfos {
            get { return _dataFilesTypeInfos; }
        }

        public DeleteFiles(FilesTypeInfos dataFilesInfos, bool deleteWildcard, bool waitErrors, params string[] files) {
            _isDeleteWildcard = deleteWildcard;
            _waitErrors = waitErrors;
            _dataFilesTypeInfos = dataFilesInfos;
            // The list is cloned so that later changes to the caller's array do not alter it. An
            // explicit null becomes an empty array, so FilesToDelete never returns null.
            if (files != null) {
                _files = (string[])files.Clone();
            }
            else {
                _files = new string[] { };
            }
        }

        override public Type getActionType() {
            return typeof(DeleteFilesAction);
        }

        override public IExtendedAction getNewAction() {
            return new DeleteFilesAction();
        }
    }
}
