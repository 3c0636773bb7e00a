
/*
 * Holds a comparison operator and a threshold, checks a double against them, builds the opposite
 * test and gives a text form of the condition.
 */
namespace com.zalrenex.binary.export.columns
{
    public class Test
    {
        public enum TestType
        {
            eq,
            gt,
            lt,
            ge,
            le,
            neq,
        }

        /// <summary>
        /// Set by the constructor; the protected parameterless constructor leaves it at eq with a
        /// threshold of 0.
        /// </summary>
        protected TestType _test;
        protected double _testValue;

        protected Test()
        { }

        public Test(TestType testType, double testValue)
        {
            this._test = testType;
            this._testValue = testValue;
        }

        public double getTestValue()
        {
            return _testValue;
        }

        public TestType getTestType()
        {
            return _test;
        }

        /// <summary>
        /// Uses the value as the left operand, so gt with threshold 10 passes 12 and fails 10. A
        /// NaN value fails every type except neq.
        /// </summary>
        public bool test(double value)
        {
            switch (_test)
            {
                case TestType.eq:
                    // eq and neq compare doubles exactly, with no tolerance.
                    return value == _testValue;
                case TestType.gt:
                    return value > _testValue;
                case TestType.lt:
                    return value < _testValue;
                case TestType.ge:
                    return value >= _testValue;
                case TestType.le:
                    return value <= _testValue;
                case TestType.neq:
                    return value != _testValue;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Built lazily by getInverseTest and reused afterwards.
        /// </summary>
        protected Test _inverseTest = null;

        public Test getInverseTest()
        {
            if (_inverseTest == null)
            {
                // neq has no case of its own and keeps this starting eq, so every type maps to its
                // opposite operator with the same threshold.
                TestType rTest = TestType.eq;
                switch (_test)
                {
                    case TestType.eq:
                        rTest = TestType.neq;
                        break;
                    case TestType.gt:
                        rTest = TestType.le;
                        break;
                    case TestType.lt:
                        rTest = TestType.ge;
                        break;
                    case TestType.ge:
                        rTest = TestType.lt;
                        break;
                    case TestType.le:
                        rTest = TestType.gt;
                        break;
                    default:
                        break;
                }
                // The result is cached, so repeated calls return the same instance.
                _inverseTest = new Test(rTest, _testValue);
            }
            return _inverseTest;
        }

        public override string ToString()
        {
            // Each type gets its own prefix before the threshold, and the threshold is formatted
            // with double.ToString() under the current culture.
            switch (_test)
            {
                case TestType.eq:
                    return h.ap(20638) + _testValue.ToString();
                case TestType.gt:
                    return h.ap(20635) + _testValue.ToString();
                case TestType.lt:
                    return h.ap(20633) + _testValue.ToString();
                case TestType.ge:
                    return h.ap(20647) + _testValue.ToString();
                case TestType.le:
                    return h.ap(20644) + _testValue.ToString();
                case TestType.neq:
                    return h.ap(20641) + _testValue.ToString();
                default:
                    return string.Empty;
            }
        }
    }
}
