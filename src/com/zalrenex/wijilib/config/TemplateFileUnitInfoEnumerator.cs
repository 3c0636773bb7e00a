/*
 * Iterates the cross product of two value arrays fetched once from a TemplateFileUnitInfo, writing
 * the current pair into the shared dictionary on each next() call. The outer value is written only
 * when the inner index is at zero, so it persists across inner steps. Once both arrays are
 * exhausted, next() removes both block entries and returns false.
 */
namespace com.zalrenex.wijilib.config
{
    public class TemplateFileUnitInfoEnumerator 
    {

        public int _outerIndex = 0;
        public int _innerIndex = 0;
        public string[][] _values;
        public com.zalrenex.ISimpleDic _dic = null;
        public TemplateFileUnitInfo _unitInfo = null;
        public TemplateFileUnitInfoEnumerator(TemplateFileUnitInfo unitInfo, com.zalrenex.ISimpleDic dic, com.zalrenex.parser.IContext context)
        {
            _values = unitInfo.getBlockFieldValues(dic, context);
            _dic = dic;
            _unitInfo = unitInfo;
            _outerIndex = _innerIndex = 0;
        }

        public bool next()
        {
            // With 2 outer and 3 inner values, this yields six calls returning true, visiting
            // (0,0),(0,1),(0,2),(1,0),(1,1),(1,2); an empty inner array yields none.
            if (_outerIndex < _values[0].Length && _innerIndex < _values[1].Length)
            {
                if (_innerIndex == 0) {
                    _unitInfo.updateBlockDic(true, _values[0], _dic, _outerIndex);
                }

                if (_unitInfo._blockField2 != null)
                {
                    _unitInfo.updateBlockDic(false, _values[1], _dic, _innerIndex);
                }

                _innerIndex++;
                // After the last inner value, the inner index wraps to zero and the outer index
                // advances.
                if (_innerIndex >= _values[1].Length)
                {
                    _outerIndex++;
                    _innerIndex = 0;
                }

                return true;
            }

            _unitInfo.removeBlockDic(true, _dic);
            _unitInfo.removeBlockDic(false, _dic);
            return false;
        }
    }
}
