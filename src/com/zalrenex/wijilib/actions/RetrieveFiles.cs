/*
 * Describes a RetrieveFilesAction: file names to fetch, a wildcard flag, a diagnostic flag and
 * optional data file type information. The presence of that information alone turns RetrieveData
 * on. Though it inherits from GetFileBase, it overrides the action type and keeps its own copy of
 * the names in FilesToRetrieve.
 */
using System;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.actions.impl;


namespace com.zalrenex.wijilib.actions
{
    public class RetrieveFiles : GetFileBase {
        
        private bool _isRetrieveWildcard;
        private bool _retrieveDiagnostic;
        private string[] _files;
        private FilesTypeInfos _dataFilesTypeInfos;

        public bool IsRetrieveWildcard
        {
            get { return _isRetrieveWildcard; }
        }

        public bool RetrieveData
        {
            get { return _dataFilesTypeInfos != null; }
        }

        public string[] FilesToRetrieve {
            get { return _files; }
        }

        public FilesTypeInfos DataFilesTypeInfos {
            get { return _dataFilesTypeInfos; }
        }

        public bool RetrieveDiagnostic
        {
            get { return _retrieveDiagnostic; }
        }
				
        public RetrieveFiles(FilesTypeInfos dataFilesInfos, bool retrieveWildcard, bool retrieveDiag, params string[] files) {
            _isRetrieveWildcard = retrieveWildcard;
            _dataFilesTypeInfos = dataFilesInfos;
            _retrieveDiagnostic = retrieveDiag;
            // Cloning keeps the stored list independent of the caller's array. A null argument
            // becomes an empty array, so FilesToRetrieve is never null.
            if (files != null) {
                _files = (string[])files.Clone();
            } else {
                _files = new string[] { };
            }
        }

        override public Type getActionType() {
            return typeof(RetrieveFilesAction);
        }

        override public IExtendedAction getNewAction() {
            return new RetrieveFilesAction();
        }
    }
}
