/*
 * Parameter type for ReadCurrentDatasAction with no settings. The shared instance can be reused,
 * and each getNewAction call creates a new action.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions 
{
    public class ReadCurrentDatas : BaseActionParameters {

        public static ReadCurrentDatas instance = new ReadCurrentDatas();

        override public Type getActionType() {
            return typeof(ReadCurrentDatasAction);
        }

        override public IExtendedAction getNewAction() {
            return new ReadCurrentDatasAction();
        }        
    }
}
