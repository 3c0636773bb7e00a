/*
 * Holds three timer settings, normal, fast and storage, each with a getter, a setter and a Has
 * check. The Has check counts a value as present only when it is above 1, so 0, 1 and negative
 * values all read as absent. Nothing here limits the values that can be set.
 */
namespace com.zalrenex.wijilib.actions
{
    public class TimerParameters
    {
        /// <summary>
        /// Shared default with all three timers at 0, so every Has check is false. Its setters
        /// change this one shared object for everyone holding the reference.
        /// </summary>
        public static TimerParameters defaultInstance = new TimerParameters();

        private int _normalTimer;
        public int NormalTimer
        {
            get
            {
                return _normalTimer;
            }
            set
            {
                this._normalTimer = value;
            }
        }

        public bool HasNormalTimer()
        {
            return _normalTimer > 1;
        }


        private int _fastTimer;

        public int FastTimer
        {
            get
            {
                return _fastTimer;
            }
            set
            {
                this._fastTimer = value;
            }
        }

        public bool HasFastTimer()
        {
            return _fastTimer > 1;
        }

        private int _storageTimer;

        public int StorageTimer
        {
            get
            {
                return _storageTimer;
            }
            set
            {
                this._storageTimer = value;
            }
        }

        public bool HasStorageTimer()
        {
            return _storageTimer > 1;
        }

        public TimerParameters()
        {

        }
        public TimerParameters(int normalTimer, int fastTimer, int StorageTimer)
        {
            this._normalTimer = normalTimer;
            this._fastTimer = fastTimer;
            this._storageTimer = StorageTimer;
        }

    }
}
