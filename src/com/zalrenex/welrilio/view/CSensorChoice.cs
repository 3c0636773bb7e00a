/*
 * Lets the user pick a sensor from those reported by the current access point and keeps the view's
 * list current while the choice is open. ChooseSensor switches the communication manager to the
 * access point when needed, loads a first list and starts a background polling thread. It then
 * takes its result from the view, restores the previous connection and clears the thread field.
 * The polling thread and ChooseSensor share _sensorList and _filterSensors. The thread runs only
 * while _checkSensorListThread is non-null, so clearing that field stops it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

using com.zalrenex.wijilib;
using com.zalrenex.welrilio.view;

namespace com.zalrenex.welrilio.view
{
    class CSensorChoice : ICSensorChoice
    {
        /// <summary>
        /// Also serves as the polling loop's run flag: checkSensorList's loop ends once this is set
        /// back to null.
        /// </summary>
        private Thread _checkSensorListThread = null;
        private IVSensorChoice _view = null;

        public void setFilterSensors(bool filter)
        {
            _filterSensors = filter;
        }
        public bool getFilterSensors() { return _filterSensors; }

        /// <summary>
        /// Defaults to true. It can change through setFilterSensors or ChooseSensor(bool) while
        /// polling runs, and the loop picks up the change on its next pass.
        /// </summary>
        private bool _filterSensors = true;

        private List<string> _sensorList = new List<string>();

        public CSensorChoice() : base()
        {
            _view = ViewServices.getInstance().GetSensorChoice();
            _view.setController(this);
        }

        public string ChooseSensor(bool filterSensors)
        {
            _filterSensors = filterSensors;
            return ChooseSensor();
        }

        public string ChooseSensor()
        {
            // tmpWijiCom keeps the connection to restore only when a switch to the access point
            // happens; otherwise it is set to null and nothing is restored.
            WijiCom tmpWijiCom = CommunicationManager.Instance.getCurrentWijiCom();
            if (CommunicationManager.Instance.getCurrentWijiCom() != CommunicationServices.getInstance().getCurrentAccessPoint())
                CommunicationManager.Instance.setCurrentWijiCom(CommunicationServices.getInstance().getCurrentAccessPoint());
            else
                tmpWijiCom = null;

            if (CommunicationManager.Instance.getCurrentWijiCom() != null)
                _sensorList = CommunicationManager.Instance.getCurrentWijiCom().GetConnectedSensors();
            else
                _sensorList = new List<string>();

            // The true flag is passed only for this first fill; the polling loop passes false on
            // later refreshes.
            _view.setList(_sensorList, true);

            _checkSensorListThread = new Thread(checkSensorList);
            _checkSensorListThread.Name = "CBridgebox sensorList";
            _checkSensorListThread.IsBackground = true;
            _checkSensorListThread.Start();

            // Added to the shared thread list; checkSensorList removes it again when its loop
            // ends.
            com.zalrenex.comport.Threads.threads.Add(_checkSensorListThread);

            String res = _view.ChooseSensor();

            if (tmpWijiCom != null)
                CommunicationManager.Instance.setCurrentWijiCom(tmpWijiCom);

            // Clearing the field ends checkSensorList's loop at its next check, after at most one
            // 800 ms sleep.
            _checkSensorListThread = null;
            return res;
        }

        private void checkSensorList()
        {
            // Starts at false, so with the default filter setting of true the first pass refreshes
            // the list even when its contents are unchanged.
            bool prev_filterSensors = false;
            while (_checkSensorListThread != null)
            {
                try
                {
                    List<string> tmpSensorList = CommunicationManager.Instance.getCurrentWijiCom().GetConnectedSensors();
                    if (tmpSensorList != null)
                    {
                        bool listChanged = false;
                        // The comparison is by position, so the same sensors in a different order
                        // count as a change.
                        if (tmpSensorList.Count != _sensorList.Count)
                        {
                            listChanged = true;
                        }
                        else
                        {
                            for (int i = 0; i < _sensorList.Count; i++)
                            {
                                if (!_sensorList[i].Equals(tmpSensorList[i]))
                                {
                                    listChanged = true;
                                    break;
                                }
                            }
                        }

                        if (listChanged || _filterSensors != prev_filterSensors)
                        {
                            _sensorList = tmpSensorList;
                            _view.setList(_sensorList, false);
                            prev_filterSensors = _filterSensors;
                        } else {
                            // When nothing changed, each link entry that passes the filter is sent
                            // to the view with its signal value and message period.
                            foreach (SensorLinkInfo sli in CommunicationManager.Instance.getCurrentWijiCom().GetSensorLinkInfos())
                            {
                                // With filtering off every sensor passes; with it on, only bridge
                                // boxes, level sensors and data loggers that are not access points
                                // do.
                                if (!_filterSensors || (!DeviceInformations.isAccessPoint(sli.SensorName)
                                        && (
                                        DeviceInformations.isBridgeBox(sli.SensorName)
                                         || DeviceInformations.isLevelSensor(sli.SensorName)
                                         || DeviceInformations.isDataLogger( sli.SensorName))))
                                {
                                    float dbm = sli.DBM;
                                    // When this comparison of the current tick count with
                                    // LastSeenInt plus 30000 holds, the reported signal value is
                                    // replaced by -200.
                                    if (ETCU.GE(System.Environment.TickCount, sli.LastSeenInt + 30000))
                                        dbm = -200;
                                    int msgPeriod = 0;
                                    // The period stays 0 until both timestamps are non-zero.
                                    // Otherwise it is their difference divided by 1000 and
                                    // rounded: 15400 and 3000 give 12.4, reported as 12.
                                    if (sli.LastSeenInt != 0 && sli.PreviousLastSeenInt != 0 )
                                        msgPeriod = (int)Math.Round((sli.LastSeenInt - sli.PreviousLastSeenInt) / 1000.0);
                                    _view.AddSensorToList( sli.SensorName, dbm, sli.LastSeen, msgPeriod );
                                }
                            }
                        }
                    }
                }
                catch
                {
                }

                Thread.Sleep(800);
            }
            try
            {
                // Runs after the loop ends and undoes the registration made in ChooseSensor.
                com.zalrenex.comport.Threads.threads.Remove(Thread.CurrentThread);
            }catch
            {}
        }
    }
}
