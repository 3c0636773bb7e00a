/*
 * Contract for a port that must be initialized before it can send.
 */
namespace com.zalrenex.comport
{
    public interface IAdvancedCom
    {
        void initCom();
        bool CanSendDatas { get; }
        int TimeBeforeInit();
        void UpdateTimeBeforeInit();
    }
}
