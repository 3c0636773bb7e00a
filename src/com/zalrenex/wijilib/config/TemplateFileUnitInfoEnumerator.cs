namespace com.zalrenex.wijilib.config
{
    public class TemplateFileUnitInfoEnumerator 
    {

        public int k = 0;
        public int k1 = 0;
        public string[][] _values;
        public com.zalrenex.ISimpleDic _dic = null;
        public TemplateFileUnitInfo _unitInfo = null;
        public TemplateFileUnitInfoEnumerator(TemplateFileUnitInfo unitInfo, com.zalrenex.ISimpleDic dic, com.zalrenex.parser.IContext context)
        {
            _values = unitInfo.getBlockFieldValues(dic, context);
            _dic = dic;
            _unitInfo = unitInfo;
            k = k1 = 0;
        }

        public bool next()
        {
            // An empty second array ends the walk at once, even with outer values left.
            if (k < _values[0].Length && k1 < _values[1].Length)
            {
                // The outer value is written only when a new outer row starts, and then stays in
                // the lookup for all its inner steps.
                if (k1 == 0) {
                    _unitInfo.updateBlockDic(true, _values[0], _dic, k);
                }

                if (_unitInfo._blockField2 != null)
                {
                    _unitInfo.updateBlockDic(false, _values[1], _dic, k1);
                }

                // Advancing the inner index first makes the pairs run row by row: with 2 outer and
                // 3 inner values, next() returns true six times, (0,0),(0,1),(0,2),(1,0),…
                k1++;
                if (k1 >= _values[1].Length)
                {
                    k++;
                    k1 = 0;
                }

                return true;
            }

            _unitInfo.removeBlockDic(true, _dic);
            _unitInfo.removeBlockDic(false, _dic);
            return false;
        }
    }
}
