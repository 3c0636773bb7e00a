/*
 * Adds no state or behaviour of its own: each of the four constructors passes its arguments
 * unchanged to the matching SendCommands constructor.
 */
using com.zalrenex.wijilib.actions.impl;
namespace com.zalrenex.wijilib.actions
{
    public class SendModemCommands : SendCommands
    {
        public SendModemCommands(string[] commands, int[] timeouts, bool[] waitSharp, string[] waitedResponses) : base(commands, timeouts, waitSharp, waitedResponses)
        {
        }

        public  SendModemCommands(string commands) : base(commands)
        {
        }

        public SendModemCommands(WijiCommand command) : base(command)
        {
        }

        public SendModemCommands(WijiCommand[] commands) : base(commands)
        {
        }
    }
}
