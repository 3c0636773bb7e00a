/*
 * Parameter object for the Activate4DI action with no data of its own: getActionType reports
 * Activate4DIAction, and getNewAction builds a new Activate4DIAction on each call.
 */
using System;
using com.zalrenex.wijilib.actions.impl;
using com.zalrenex.binary;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib;

namespace com.zalrenex.wijilib.actions
{
    public class Activate4DI : BaseActionParameters
    {
        public override Type getActionType()
        {
            return typeof(Activate4DIAction);
        }
        public Activate4DI()
        {

        }
        public override IExtendedAction getNewAction()
        {
            return new Activate4DIAction();
        }
    }
}
