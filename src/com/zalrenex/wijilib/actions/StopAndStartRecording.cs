/*
 * GetDatas preset that keeps recording going, with continue, force and delete-data on. It takes a
 * date, a cycle and either an integer or a DateTime start.
 */
using System;
namespace com.zalrenex.wijilib.actions 
{
    public  class StopAndStartRecording : GetDatas
    {
        public StopAndStartRecording(DateTime date, int cycle, int after) : base(date, cycle, after, false, true, true, true) {
        }
        public StopAndStartRecording(DateTime date, int cycle, DateTime beginAt) : base(date, cycle, beginAt, false, true, true, true) { 
        }
    }
}
