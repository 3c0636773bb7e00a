using System;
using System.Collections.Generic;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions
{
    /// <summary>
    /// Base class for action parameters.
    /// </summary>
    public abstract class BaseActionParameters : IActionParameters
    {
        /// <summary>
        /// Specifies the action's new object type
        /// </summary>
        public abstract IExtendedAction getNewAction();

        /// <summary>
        /// Subclasses override this to report the concrete action type they create.
        /// </summary>
        public virtual Type getActionType() => typeof(BaseAction);

      
        protected TimerParameters _timerParameters;
        public TimerParameters TimerParameters
        {
            // An unset timer falls back to the shared default instance, so the getter never
            // returns null while that default exists.
            get => _timerParameters ?? TimerParameters.defaultInstance; set => _timerParameters = value;
        }


        protected object _tag;
        public object getTag() => _tag;

        /// <summary>
        /// Returns this, so calls can be chained; CompositeActionParameters overrides it to pass
        /// the tag down.
        /// </summary>
        public virtual IActionParameters setTag(object tag)
        {
            _tag = tag;
            return this;
        }

        string _name;
        /// <summary>
        /// With no name set, the runtime class name is used.
        /// </summary>
        public string getName() => _name is null ? GetType().Name : _name;
        public IActionParameters setName(string name)
        {
            _name = name;
            return this;
        }
        protected bool _updateState;

        public bool getRetreiveState() { return _updateState; }
        public void setRetreiveState(bool updateState) { _updateState = updateState; }
    }

    /// <summary>
    /// This action submits a list of commands to the device.
    /// </summary>
    public class DoProcess : BaseActionParameters
    {
        /// <summary>
        /// Submits a list of commands to the device. just passes the DoProcessInfo object to DoAction via parms.
        /// </summary>
        /// <param name="commands">A list of commands that are sent to the device. the KeyValuePair are : 
        /// - Key is the message id or a message group id onto which to map the command. if zero, the interaction will not be mapped.
        /// - Value is a Key/Value Pair array where the key is the datatype and the value is the value to send 
        /// to the device.</param>
        /// /// <param name="dtTranslations">A Key/Value Pair array where the key is the datatype and the value is the hex datatype to send
        /// to the device instead.</param>
        public DoProcess(KeyValuePair<string, KeyValuePair<int, byte>[]>[] commands, Dictionary<string, string> dtTranslations)
        {
            // The translation table is optional; the other constructor leaves it null, and
            // getDtTranslations then returns null.
            _commands = commands;
            _dtTranslations = dtTranslations;
        }
        public DoProcess(KeyValuePair<string, KeyValuePair<int, byte>[]>[] commands)
        {
            _commands = commands;
        }

        public override Type getActionType()
        {
            return typeof(DoProcessAction);
        }

        KeyValuePair<string, KeyValuePair<int, byte>[]>[] _commands;
        Dictionary<string, string> _dtTranslations;
        public Dictionary<string, string> getDtTranslations() { return _dtTranslations; }

        public override IExtendedAction getNewAction()
        {
            return new DoProcessAction();
        }

        public KeyValuePair<string, KeyValuePair<int, byte>[]>[] getCommands()
        {
            return _commands;
        }
    }

    /// <summary>
    /// This action activates, deactives or changes the password.
    /// </summary>
    public class PasswordAction : BaseActionParameters
    {
        /// <summary>
        /// password operations.
        /// </summary>
        public enum PasswordOperation
        {
            Activate,   // activate password
            Deactivate,  // deactivate password
            Change,   // change password and activate it
        }

        /// <summary>
        /// Change device's password
        /// </summary>
        /// <param name="operation">Type of operation : Activate, Deactivate, Change</param>
        /// <param name="password">password operation is Activate or Change; else it can be null.</param>
        public PasswordAction(PasswordOperation operation, string password=null)
        {
            Operation = operation;
            Password = password;
        }


        /// <summary>
        /// Gets the requested operation.
        /// </summary>
        /// <returns>The requested operation.</returns>
        public PasswordOperation Operation { get; }

        /// <summary>
        /// Gets the password operation.
        /// </summary>
        /// <returns>The password operation is this.Operation is Activate or Change..</returns>
        public string Password { get; }


        public enum PasswordActionResult
        {
            SUCCESS,
            ERROR
        };
        public override Type getActionType() => typeof(PasswordActionImpl);
        public override IExtendedAction getNewAction() => new PasswordActionImpl();
    }

    /// <summary>
    /// An action for certificate operation
    /// </summary>
    public class CertificateAction : BaseActionParameters
    {
        /// <summary>
        /// Rt, It and Ct lists pick which certificate slot an operation targets; CleanAll and
        /// VerifyAll act on all of them.
        /// </summary>
        public enum CertificateOperation
        {
            CleanAll,
            CleanRtList,
            CleanItList,
            CleanCtList,
            LoadRtList,
            LoadItList,
            LoadCtList,
            GetCertificateInfo,
            VerifyAll,
            VerifyRtList,
            VerifyItList,
            VerifyCtList,
            CreateKey,
            CheckKey,
            ExportCsr,
            DeleteCertificate,
            SetAuto
        }

        /// <summary>
        /// CA certificat operation.
        /// </summary>
        /// <param name="operation">Type of operation (see CertificateOperation).</param>
        /// <param name="filePath">File to use for LoadRtList, LoadItList and LoadCtList, or where ExportCsr saves; else it can be null.</param>
        public CertificateAction(CertificateOperation operation, string filePath=null)
        {
            Operation = operation;
            FilePath = filePath;
        }

        /// <summary>
        /// Gets the requested operation.
        /// </summary>
        /// <returns>The requested operation.</returns>
        public CertificateOperation Operation { get; }
        
        /// <summary>
        /// Gets the Path of the certificate operation.
        /// </summary>
        /// <returns>The Path if this.Operation is in {LoadRtList,LoadItList,LoadCtList,ExportCsr}.</returns>
        public string FilePath { get; }

        public enum CertificateActionResult
        {
            OK,
            ERROR
        };
        public override Type getActionType() => typeof(CertificateActionImpl);
        public override IExtendedAction getNewAction() => new CertificateActionImpl();
    }

    /// <summary>
    /// This action just inits Vars and checks that the number of hardware crons is greater than required.
    /// </summary>
    public class InitVar : BaseActionParameters
    {
        protected int[] _activeCrons;
        protected int[] _inactiveCrons;
        protected static readonly int[] emptyTab = new int[0];

        public override Type getActionType()
        {
            return typeof(InitVarAction);
        }
        public override IExtendedAction getNewAction()
        {
            return new InitVarAction();
        }

        public InitVar(int[] activeCrons, int[] inactiveCrons)
        {
            // A null array becomes a shared empty array, so both getters never return null;
            // callers must not write into that shared array.
            _activeCrons = activeCrons ?? (_activeCrons =  emptyTab);
            _inactiveCrons = inactiveCrons ?? (_inactiveCrons = emptyTab);
        }
        public int[] getActiveCrons()
        {
            return _activeCrons;
        }
        public int[] getInactiveCrons()
        {
            return _inactiveCrons;
        }
    }

    /// <summary>
    /// Numeric settings are held as double even where they stand for whole numbers such as the
    /// slave id and address.
    /// </summary>
    public class ModbusReadActionParameters : BaseActionParameters
    {
        // types_str = ["U8","U16","S16","U32","S32","Float","Str"]
        public string Type { get; }
        // rlt = ["Big endian", "Little endian", "Big endian byte swap", "Little endian byte swap"]
        public string Endian { get; }
        // rs485 = [0,1,2]
        public double SlaveId { get; }

        public double Address { get; }
        public double Length { get; }
        public bool SupplyUse { get; }
        public double SupplyPeriph { get; }
        public double SupplyDelay { get; }
        public double ReadFunction { get; }
        public ModbusReadActionParameters(string type, string endian, double slaveId, double address, double length, bool supplyUse, double supplyPeriph, double supplyDelay, double readFunction)
        {
            Type = type;
            Endian = endian;
            SlaveId = slaveId;
            Address = address;
            Length = length;
            SupplyUse = supplyUse;
            SupplyPeriph = supplyPeriph;
            SupplyDelay = supplyDelay;
            ReadFunction = readFunction;
        } 
        public override Type getActionType() => typeof(ModbusReadAction);
        public override IExtendedAction getNewAction() => new ModbusReadAction();
    }

    public class SetPinCodeParameters : BaseActionParameters
    {
        private string _pinCode;
        private string _apn;
        private string _pppUser;
        private string _pppPassword;
        private string _pppPhone;
        private string _technology;
        /// <summary>
        /// The two-argument-set constructor leaves the legacy flag at true, the default it starts
        /// with.
        /// </summary>
        private bool _legacyConfig = true;


        public string PinCode => _pinCode;

        public string Apn => _apn;

        public string PPPUser => _pppUser;

        public string PPPPassword => _pppPassword;

        public string PPPPhone => _pppPhone;

        public bool legacyConfig => _legacyConfig;

        public string Technology => _technology;
        public SetPinCodeParameters(string technology, string pinCode, string apn, bool legacy=true)
        {
            _technology = technology;
            _pinCode = pinCode;
            _apn = apn;
            _legacyConfig = legacy;
        }
        /// <summary>
        /// This constructor also sets the PPP credentials and phone, which the other constructor
        /// always leaves null.
        /// </summary>
        public SetPinCodeParameters(string technology, string pinCode, string apn, string pppUser, string pppPassword, string pppPhone)
        {
            _technology = technology;
            _pinCode = pinCode;
            _apn = apn;
            _pppUser = pppUser;
            _pppPassword = pppPassword;
            _pppPhone = pppPhone;
        }
        public override Type getActionType() => typeof(SetPinCodeAction);
        public override IExtendedAction getNewAction() => new SetPinCodeAction();
    }

    /// <summary>
    /// This class indicates to delete datas from ListView and memory.
    /// </summary>
    public class CleanDatas : BaseActionParameters
    {
        private bool _forceRecording;
        public override Type getActionType()
        {
            return typeof(CleanDatasAction);
        }

        public override IExtendedAction getNewAction()
        {
            return new CleanDatasAction();
        }

        public bool ForceRecording => _forceRecording;

        /// <param name="forceRecording">res records are cleaned even if other records are kept</param>
        public CleanDatas(bool forceRecording)
        {
            _forceRecording = forceRecording;
        }

        /// <summary>
        /// The two shared instances can be used in place of new objects, since the only state they
        /// hold is set at construction.
        /// </summary>
        public static CleanDatas forceRecording = new CleanDatas(true);
        public static CleanDatas instance = new CleanDatas(false);
    }
    /// <summary>
    /// action to append other actions.
    /// </summary>
    public class CompositeActionParameters : BaseActionParameters
    {
        private bool _continueIfError;
        public bool getContinueIfError()
        {
            return _continueIfError;
        }

        public bool getThrowErrors()
        {
            return _throwErrors;
        }

        /// <summary>
        /// Errors are gathered and thrown at the end unless the caller asks otherwise; continuing
        /// after an error is off by default.
        /// </summary>
        private bool _throwErrors = true;
        /// <param name="actions">commands to execute in sequence.</param>
        public CompositeActionParameters(params IActionParameters[] actions)
        {
            // Null entries are skipped by addActionParameters, so a params array that contains
            // nulls is accepted.
            foreach (IActionParameters action in actions)
            {
                addActionParameters(action);
            }
        }

        /// <param name="continueIfError">connection is continued through error? 
        /// for testing purposes, this should be set to false as communication problems should break the chain.</param>
        /// <param name="throwErrors">errors are stored and exception is thrown at the end.</param>
        /// <param name="actions">commands to execute in sequence.</param>
        public CompositeActionParameters(bool continueIfError, bool throwErrors, params IActionParameters[] actions)
        {
            _continueIfError = continueIfError;
            _throwErrors = throwErrors;
            foreach (IActionParameters action in actions)
            {
                addActionParameters(action);
            }

        }
        public override IExtendedAction getNewAction()
        {
            return new CompositeAction();
        }

        public override Type getActionType()
        {
            return typeof(CompositeAction);
        }
        List<IActionParameters> _actionParameters = new List<IActionParameters>();

        /// <summary>
        /// Adds an IActionParameters to the list of IActionParameters in this object. 
        /// </summary>
        /// <param name="parameters">the parameter to add.</param>
        public void addActionParameters(IActionParameters parameters)
        {
            if (parameters is object)
            {
                // A child receives the composite's current tag when it is added; a later setTag on
                // the composite tags it again.
                parameters.setTag(_tag);

                _actionParameters.Add(parameters);
            }
        }

        public void removeActionParameters(IActionParameters parameters)
        {
            // List.Remove does not throw when the item is absent; it just returns false.
            try
            {
                _actionParameters.Remove(parameters);
            }
            catch { }
        }
        public IActionParameters[] getActionParameters()
        {
            // A copy is returned, so callers cannot change the sequence through it.
            return _actionParameters.ToArray();
        }

        public override IActionParameters setTag(object tag)
        {
            base.setTag(tag);
            // A nested composite passes the tag down to its own children in turn, because setTag
            // is virtual.
            if (_actionParameters != null) for (int i = 0; i < _actionParameters.Count; i++)
                {
                    if (_actionParameters[i] is object)
                        _actionParameters[i].setTag(tag);
                }
            return this;
        }
    }

    /// <summary>
    /// This class connects the base device to another device and executes an action.
    /// at the end, it reconnects to the base device.
    /// </summary>
    public class ConnectOther : BaseActionParameters
    {
        private string _sensorToConnect;
        private IActionParameters _actionToDo;
        /// <param name="sensorToConnect">the device to connect to.</param>
        /// <param name="actionToDo">the action to do while connected to other device.</param>
        public ConnectOther(string sensorToConnect, IActionParameters actionToDo)
        {
            // The inner action runs while connected to the named device; afterwards the base
            // device is reconnected.
            _sensorToConnect = sensorToConnect;
            _actionToDo = actionToDo;
        }

        public string getSensorToConnect()
        {
            return _sensorToConnect;
        }
        public IActionParameters getActionToDo()
        {
            return _actionToDo;
        }

        public override Type getActionType()
        {
            return typeof(ConnectOtherAction);
        }
        public override IExtendedAction getNewAction()
        {
            return new ConnectOtherAction();
        }
    }
    /// <summary>
    /// public interface for calibration action event triggering.
    /// </summary>
    public class Calibration : BaseActionParameters
    {
        /// <summary>
        /// This shared default uses a five-second measure interval, and its subscribers persist
        /// across every use of it.
        /// </summary>
        public static Calibration defaultFiveSeconds = new Calibration(5);
        private int _measureInterval;

        /// <record>the measurement received from the sensor
        ///</record>
        public event EventHandler<CalibrationReceivedEvent> CalibrationReceived;
        /// <summary>
        /// Raising the event is a no-op when there are no subscribers.
        /// </summary>
        internal void OnCalibrationReceivedEvent(CalibrationReceivedEvent evt) => CalibrationReceived?.Invoke(this, evt);

        /// <param name="measureInterval">interval in seconds</param>
        public Calibration(int measureInterval)
        {
            _measureInterval = measureInterval;
        }

        public int MeasureInterval => _measureInterval;

        public override Type getActionType()
        {
            return typeof(CalibrationAction);
        }

        public override IExtendedAction getNewAction()
        {
            return new CalibrationAction();
        }
    }

    public class CalibrationReceivedEvent : EventArgs
    {
        IMeasurement _record;

        Exception _exception;

        string _device;

        /// <summary>
        /// Each event holds either a record or an error, depending on which constructor built it;
        /// the other stays null.
        /// </summary>
        public CalibrationReceivedEvent(string device, IMeasurement record)
        {
            _device = device;
            _record = record;
        }

        public CalibrationReceivedEvent(string device, Exception exception)
        {
            _device = device;
            _exception = exception;
        }

        public IMeasurement Record => _record;

        public string Device => _device;

        public Exception Error => _exception;
    }
    /// <summary>
    /// This action stops device communication.
    /// </summary>
    public class StopDevice : BaseActionParameters
    {
        /// <summary>
        /// DoStop stops communication; DoRestart uses the same action type with the flag false.
        /// </summary>
        public static StopDevice DoStop = new StopDevice(true);
        public static StopDevice DoRestart = new StopDevice(false);
        protected bool _stop;
        protected int[] _inactiveCrons;
        public override Type getActionType()
        {
            return typeof(StopDeviceAction);
        }

        public override IExtendedAction getNewAction()
        {
            return new StopDeviceAction();
        }
        public StopDevice(bool stop)
        {
            _stop = stop;
        }
        public bool isStopDevice()
        {
            return _stop;
        }
    }
    public class LoraAction : BaseActionParameters
    {
        public enum LoraOperation
        {
            Test,
            Join,
            SetAdr,
            SetSf
        }

        public enum LoraResult
        {
            OK,
            LORASIG_ON_ERROR,
            LORA_ON_ERROR,
            LORA_ON_FAIL,
            LORA_INFO_ERROR,
            LORA_INFO_PLANNED,
            LORA_DUTY_ERROR,
            LORA_NO_FILE_TO_SEND,
            LOCK_ERROR,
            OTHER_ERROR
        }


        /// <summary>
        /// Set ADR configuration. 
        /// </summary>
        /// <param name="operation">Test operation type : Test, Join, SetAdr, SetSf</param>
        /// <param name="commandLora">null by default</param>
        /// <param name="adrValue">Optional : activation of the ADR flag, normally true for the EU but false for better range. Only for SetAdr Operation.</param>
        /// <param name="sfValue">Optional : recommended Spreading Factor which will be also used as the first Tx config. Only for SetSf Operation.</param>
        public LoraAction(LoraOperation operation, string commandLora = null, bool? adrValue = null, int? sfValue = null)
        {
            Operation = operation;
            CommandLora = commandLora;
            AdrValue = adrValue;
            SfValue = sfValue;
        }

        /// <summary>
        /// Gets the type of the operation.
        /// </summary>
        /// <returns>The requested operation.</returns>
        public LoraOperation Operation { get; }

        public string CommandLora {get;}
        public bool? AdrValue { get; }
        public int? SfValue { get; }
        
        public override Type getActionType() => typeof(LoraActionImpl);
        public override IExtendedAction getNewAction() => new LoraActionImpl();
    }

    // does nothing : only wait
    public class Wait : BaseActionParameters
    {
        /// <summary>
        /// The preset waits are shared read-only instances with no character to send.
        /// </summary>
        public static readonly Wait wait30Seconds = new Wait(30);
        public static readonly Wait wait1Minute = new Wait(60);
        public static readonly Wait wait2Minutes = new Wait(120);

        protected int _seconds;
        protected string _chartosend;
        public int Seconds => _seconds;
        public string CharToSend => _chartosend;
        /// <param name="seconds">how long to wait</param>
        public Wait(int seconds):this(seconds,string.Empty)
        {
        }
        /// <param name="seconds">how long to wait</param>
        /// <param name="chartosend">char to send after a wait of 15 s</param>
        public Wait(int seconds,string chartosend)
        {
            _seconds = seconds;
            _chartosend = chartosend;
        }

        public override Type getActionType()
        {
            return typeof(WaitAction);
        }
        public override IExtendedAction getNewAction()
        {
            return new WaitAction();
        }
    }              

    /// <summary>
    /// This action tests if the device which is connected is a V3 stalled device.
    /// </summary>
    public class TestV3Stalled : BaseActionParameters
    {
        public static readonly TestV3Stalled instance = new TestV3Stalled();


        public override Type getActionType()
        {
            return typeof(TestV3StalledAction);
        }

        public override IExtendedAction getNewAction()
        {
            return new TestV3StalledAction();
        }
    }
}
