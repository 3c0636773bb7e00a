/*
 * Configures the old-language base for one device model. It fixes the data directory and overrides
 * the base command table, replacing a few entries with model-specific strings and setting many
 * others to null. It uses the generic DirectoryInterpreter_Old for listings.
 */
using com.zalrenex;

namespace com.zalrenex.wijilib.Languages
{
    public class T0202 : BaseOldLanguage
    {

        public T0202() : base()
        {
            _directoryInterpreter = new DirectoryInterpreter_Old(this);
        }

        /// <summary>
        /// Returns "/baro" for every sensorId, so all sensors share one directory.
        /// </summary>
        public override string getDataDirectory(string sensorId)
        {
            return "/baro";
        }

        protected override void initCommands()
        {
	        // Must run first: the base fills the whole table, and the assignments below then
	        // override or null individual slots. Reversing the order would let the base restore
	        // them.
	        base.initCommands();
	        commands[2]="mread 0,1000,269\r";
	        commands[3]="mread 0,0,270\r";
	        commands[4]=null;
	        commands[5]="!\r019004\r";
	        commands[6]="!\r019002\r";
	        commands[22]=null;
	        commands[23]=null;
	        commands[24]=null;
	        commands[25]=null;
	        commands[30]=null;
	        commands[31]=null;
	        commands[35]=null;
	        commands[36]=null;
	        commands[39]="!\r01300101\r";
	        commands[42]=null;
	        commands[43]=null;
	        commands[44]=null;
	        commands[46]=null;
	        commands[47]=null;
	        commands[51]=null;
	        commands[52]=null;
	        commands[55]="!\r030001\r";
	        commands[57]=null;
	        commands[58]=null;
	        commands[59]=null;
	        commands[60]=null;
	        commands[61]=null;
	        commands[62]=null;
	        commands[63]=null;
	        commands[64]=null;
	        commands[65]=null;
	        commands[66]=null;
	        commands[67]=null;
	        commands[68]=null;
	        commands[69]=null;
	        commands[70]=null;
	        commands[71]=null;
	        commands[72]=null;
	        commands[73]=null;
	        commands[74]=null;
	        commands[75]=null;
	        commands[76]=null;
	        commands[79]=null;
	        commands[80]="mread 0,900,266\r";
	        commands[82]=null;
	        commands[83]="!\r20730801\r";
	        commands[84]="!\r20735001\r";
	        commands[85]=null;
	        commands[95]=null;
	        commands[96]=null;
	        commands[98]=null;
	        commands[100]=null;
	        commands[101]=null;
	        commands[109]=null;
	        commands[110]=null;
	        commands[111]=null;
        }
    }
}
