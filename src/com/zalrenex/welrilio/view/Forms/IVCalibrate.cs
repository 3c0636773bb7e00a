/*
 * Calibration view wired to an ICCalibrate controller. The controller fills its option lists
 * through the set...Values methods, sets limits such as maximum power and point count, and pushes
 * an EchoInfo. Parameters travel both ways as a string-keyed dictionary. The view hands back
 * getHauteurEau, the echo filter as bytes, and the auto-power flag.
 */
using com.zalrenex.welrilio.model;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.view.Forms
{
    public interface IVCalibrate
    {
        bool ShowCalibrate();

        bool IsVisible();

        void setResolutionValues(int[] values);

        void setPuissanceValues(int[] values);
        /// <summary>
        /// setMaxPowerValue takes a single int, while setPuissanceValues takes the whole list of
        /// choices.
        /// </summary>
        void setMaxPowerValue(int value);

        void setNombreImpulsionsValues(int[] values);

        void setNombreIntegrationsValues(int[] values);

        void setTypesIntegrationsValues(int[] values);

        void setEchoFilterTypeValues(int[] values);
        
        void setMaxPointNumber(int value);

        void setEcho(EchoInfo echo);

        void setController(ICCalibrate controller);

        void setParams(System.Collections.Generic.IDictionary<string, object> value);

        System.Collections.Generic.IDictionary<string, object> getParams();

        void resample();

        int getHauteurEau();

        void setEnabled(bool p);

        byte[] getEchoFilter();

        void setCanDefineZero(bool p);

        void setIsForSolid(bool p);

        /// <summary>
        /// Treatment types arrive as strings, unlike the other option lists, which are int arrays.
        /// </summary>
        void setTreatmentTypeValues(string[] values);

        /// <summary>
        /// initialize receives an int version.
        /// </summary>
        void initialize(int version);

        void valuesUpdated();

        bool isAutoPower();
    }
}
