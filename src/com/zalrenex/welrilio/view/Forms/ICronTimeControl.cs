/*
 * Extends IAdvancedControl with editable Text, optional forced hours, minutes and seconds, and a
 * list of allowed values.
 */
namespace com.zalrenex.welrilio.view.Forms
{
    public interface ICronTimeControl : IAdvancedControl
    {
        string Text { get; set; }

        /// <summary>
        /// Each forced field has a setter taking a nullable int, a getter returning it, and a
        /// has-check.
        /// </summary>
        bool hasForcedSeconds();

        void setForcedSeconds(int? forcedSeconds);

        int? getForcedSeconds();

        void setForcedMinutes(int? forcedMinutes);

        bool hasForcedMinutes();

        int? getForcedMinutes();

        void setForcedHours(int? forcedHours);

        bool hasForcedHours();

        int? getForcedHours();

        /// <summary>
        /// The allowed values are doubles, while the forced fields are nullable ints.
        /// </summary>
        void setPossibleValues(double[] values);

        double[] getPossibleValues();
    }
}
