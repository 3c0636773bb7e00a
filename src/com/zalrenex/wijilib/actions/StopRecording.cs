/*
 * GetDatas preset with only the stop flag set, using the same default base values as GetDatas().
 */
using System;

namespace com.zalrenex.wijilib.actions
{
    public class StopRecording : GetDatas {
        public static StopRecording instance = new StopRecording();

        public StopRecording() : base(DateTime.MinValue, -1, -1,  true, false, false, false){
        }
    }
}
