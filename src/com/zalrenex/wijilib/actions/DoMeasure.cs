/*
 * Parameter type for DoMeasureAction with no settings of its own. The shared instance can be
 * reused because nothing in it changes, and each getNewAction call still builds a new action.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions
{
    public class DoMeasure : BaseActionParameters {
        public static readonly DoMeasure instance = new DoMeasure();

        override public Type getActionType() {
            return typeof(DoMeasureAction);
        }

        override public IExtendedAction getNewAction() {
            return new DoMeasureAction();
        }

        public DoMeasure() {
        }      
    }
}
