/*
 * Variant of T0203 that keeps its command table but swaps several entries. It places each sensor's
 * data under its own directory, allows wildcard YModem transfers and names its own firmware file.
 */
using com.zalrenex;
namespace com.zalrenex.wijilib.Languages
{
    public class T0203_2 : T0203
    {
        protected override void initCommands()
        {
            base.initCommands();
            commands[48] = "!\r20840001\r";
            commands[36] = null;
            commands[99] = null;
            commands[49] = null;
            commands[38] = "19913311";
            commands[16] = "!\r20840001\r";
            commands[15] = "!\r20840001\r";
            commands[17] = "!\r207601\r";
            commands[18] = "!\r20851001\r";
            // getFirmwareFileName is virtual, so this resolves to the override below and yields
            // "XMODEM <T0203.wlc".
            commands[19] = "XMODEM <" + getFirmwareFileName();
            commands[45] = "mread 0,1050,300\r";
            commands[86] = "mread 0,71,97\r";
        }

        public override string getDataDirectory(string sensorId)
        {
            // Concatenating a null sensorId yields "/pres/".
            return "/pres/" + sensorId;
        }

        public override bool canUseYModemWildCard()
        {
            return true;
        }

        public override string getFirmwareFileName()
        {
            return "T0203.wlc";
        }
    }
}
