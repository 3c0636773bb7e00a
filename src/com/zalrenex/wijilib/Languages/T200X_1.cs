/*
 * Command language that the factory picks for an access point with firmware software type 1. It
 * builds on BaseOldLanguage, replacing or removing some base commands, and reports 8 reply lines
 * for a configuration read. It parses no measurements or diagnostics: both interpreters return
 * null, and it expects 0 diagnostic lines.
 */
using System.Collections.Generic;
namespace com.zalrenex.wijilib.Languages
{
    /// <summary>
    /// Access point v1
    /// </summary>
    public class T200X_1 : BaseOldLanguage, ILanguage
    {

        public T200X_1() : base()
        {
            // Passes this language to the listing parser so that parser can query it.
            _directoryInterpreter = new DirectoryInterpreter_Old(this);
        }


        #region BaseLanguage Overrides
        protected override void initCommands()
        {
            // The base fills the table first, so any index not set below keeps its base command.
            base.initCommands();
            // Unlike the other reads in this class, this command has no trailing CR.
            commands[27] = "mread 0,140,328";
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

            // These four reads append CR explicitly, unlike the read at index 27.
            commands[69] = "mread 0,1084,323" + "\r";
            commands[70] = "mread 0,1086,324" + "\r";
            commands[71] = "mread 0,71,97" + "\r";
            commands[72] = "mread 0,72,98" + "\r";

            commands[82] = null;
            commands[109] = null;
            commands[110] = null;
            commands[111] = null;
        }

        /// <inheritdoc />
        public override double[] interpretMeasure(string lines)
        {
            // Returns null rather than an empty array, so callers must check for null before
            // reading any values.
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
            // Zero matches interpretDiag returning null, because no diagnostic reply is expected.
            return 0;
        }

        /// <inheritdoc />
        public override int interpretConfigLineCount()
        {
            return 8;
        }
        #endregion
    }
}
