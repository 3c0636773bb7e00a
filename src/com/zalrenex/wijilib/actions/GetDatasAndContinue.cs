/*
 * Preset GetDatas that leaves recording running, continues it and deletes data. The date-taking
 * constructor also turns force recording on, and instanceSetDate uses that constructor with
 * DateTime.MaxValue.
 */
using System;

namespace com.zalrenex.wijilib.actions
{
    public  class GetDatasAndContinue : GetDatas
    {
        public static GetDatasAndContinue instance = new GetDatasAndContinue();
        public static GetDatasAndContinue instanceSetDate = new GetDatasAndContinue(DateTime.MaxValue);

        public GetDatasAndContinue() : base(DateTime.MinValue, -1, -1, false, true, false, true) {
        }

        public GetDatasAndContinue(DateTime date) : base(date, -1, -1, false, true, true, true) {
        }
    }
}
