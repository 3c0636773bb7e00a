namespace com.zalrenex.wijilib
{
    /// <summary>
    /// Told when an asynchronous sensor action has finished.
    /// </summary>
    public interface IActionFinishedReceiver
    {
        void ActionFinished(WijiCom com, BaseSensorActionFinishedEvent ev);
    }
}
