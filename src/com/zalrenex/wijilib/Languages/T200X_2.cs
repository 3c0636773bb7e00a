/*
 * Command language that the factory picks for an access point with firmware software type 2. It
 * builds on BaseLanguage and uses the plain DirectoryInterpreter, while the type 1 access point
 * uses BaseOldLanguage and DirectoryInterpreter_Old. It rearranges the command table, returns null
 * from both the measure and diagnostic interpreters, expects 0 diagnostic lines and expects 5
 * configuration lines.
 */
using System.Collections.Generic;
namespace com.zalrenex.wijilib.Languages
{
    /// <summary>
    /// Access point v2
    /// </summary>
    public class T200X_2 : BaseLanguage, ILanguage
    {

        public T200X_2() : base()
        {
            // The interpreter is given this language so it can query it while reading listings.
            _directoryInterpreter = new DirectoryInterpreter(this) ;
        }


        #region BaseLanguage Overrides
        protected override void initCommands()
        {
            // The base commands are filled first; entries set to null are ones this device does
            // not support.
            base.initCommands();
            commands[36] = null;

            commands[39] = null;
            commands[42] = null;
            commands[43] = null;
            commands[46] = null;

            commands[55] = null;

            commands[57] = null;
            commands[58] = null;
            commands[59] = null;
            commands[60] = null;
            commands[61] = null;
            commands[62] = null;

            // CR is appended to each read, as the device expects.
            commands[64] = "mread 0,1000,269" + "\r";
            commands[66] = "mread 0,1265,501" + "\r";

            // The reads of 71,97 and 72,98 sit at indices 68 and 78 here, whereas T200X_1 places
            // them at 71 and 72.
            commands[68] = "mread 0,71,97" + "\r";
            commands[78] = "mread 0,72,98" + "\r";
            commands[69] = "mread 0,1084,323" + "\r";
            commands[70] = "mread 0,1086,324" + "\r";

            // Indices 71 and 72 are cleared, so those reads are reachable only through indices 68
            // and 78.
            commands[71] = null;
            commands[72] = null;
            commands[82] = null;
            commands[109] = null;
            commands[110] = null;
            commands[111] = null;
        }

        /// <inheritdoc />
        public override double[] interpretMeasure(string lines)
        {
            // Like the type 1 access point, this returns null and not an empty array.
            return null;
        }

        /// <inheritdoc />
        public override List<KeyValuePair<string, object>> interpretDiag(string lines, string command)
        {
            return null;
        }

        /// <inheritdoc />
        public override int interpretDiagLineCount()
        {
            // No diagnostic reply lines are expected, which fits interpretDiag returning null.
            return 0;
        }

        /// <inheritdoc />
        public override int interpretConfigLineCount()
        {
            // A configuration read here expects 5 reply lines, against 8 for the type 1 access
            // point.
            return 5;
        }
        #endregion
    }
}
