/*
 * Bridge-box view driven by an ICBridgeBox controller: it takes sensor rows with RF level, check
 * and error flags, last ping and ping interval. It also exchanges parameters as a string-keyed
 * dictionary and gets notified of state and loaded-parameter changes.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.view.Forms
{
    public interface IVBridgeBox
    {
        void AddSensorToList(string sensorName, float rfLevel, bool check, bool showError, DateTime lastPing, int pingSeconds);

        void setController(ICBridgeBox controller);

        IDictionary<string, object> getParams();
        void setParams(IDictionary<string, object> value);
        void setEnabled(bool enabled);
        bool getEnabled();
        void ResetView();
        void showMeasures(bool show);

        void onStateChanged();

        void onLoadedParamsChanged();
    }
}
