/*
 * Common base for file-fetching parameters. By default it maps to GetFileAction and exposes the
 * file name list that subclasses fill in their constructors.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions {

    public abstract class GetFileBase : BaseActionParameters {

        override public Type getActionType() {
            return typeof(GetFileAction);
        }

        override public IExtendedAction getNewAction() {
            return new GetFileAction();
        }

        protected string[] _filenames;

        public string[] getFileNames() {
            return _filenames;
        }
    }
}
