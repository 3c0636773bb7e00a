/*
 * Parameters for TestHomeRiderAction carrying one flag fixed at construction. The two shared
 * instances cover both values: testInstance has it on and dataInstance has it off. Each
 * getNewAction call creates a new action.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions
{
    public class TestHomeRider : BaseActionParameters {

        protected bool _isTest;

        public static TestHomeRider testInstance = new TestHomeRider(true);
        public static TestHomeRider dataInstance = new TestHomeRider(false);

        public TestHomeRider(bool test) {
            _isTest = test;
        }

        public bool isTest() {
            return _isTest;
        }

        override public Type getActionType() {
            return typeof(TestHomeRiderAction);
        }

        override public IExtendedAction getNewAction() {
            return new TestHomeRiderAction();
        }
    }
}
