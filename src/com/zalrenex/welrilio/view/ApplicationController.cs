using com.zalrenex.binary;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Controller of the main window: expert mode, firmware list, communications, start and close.
    /// </summary>
    public class ApplicationController : IStateChangeListener
    {
        /// <summary>
        /// Highest expert level: debug menu and advanced settings.
        /// </summary>
        public const int SUPER_SUPER_EXPERT = 3;

        /// <summary>
        /// Level of a dated admin password (PasswordManager): expert items and the Blocks V7 menu.
        /// </summary>
        public const int DATED_ADMIN_EXPERT = 2;

        private IVApplication _view;
        private int _expertMode = 0;
        private FirmwareList _firmwareList;
        private List<IExpertChangeListener> _listeners = new List<IExpertChangeListener>();

        public ApplicationController(IVApplication view)
        {
            _view = view;
        }

        public IVApplication getView()
        {
            return _view;
        }

        /// <summary>
        /// Called once the main window is shown: reads the firmware list and takes the expert
        /// level of an admin password that PasswordManager loaded from password.txt.
        /// </summary>
        public void OnStart()
        {
            getFirmwareList();
            if (PasswordManager.isAdmin())
            {
                setExpert(PasswordManager.CurrentPassword);
            }
        }

        /// <summary>
        /// While an action runs on a device, the user confirms the close.
        /// </summary>
        public bool CanCloseApplication()
        {
            if (!CommunicationManager.Instance.isRunning())
            {
                return true;
            }
            return MessageBox.Show(TranslationManager.Default.t("ComActions_State_Running"), TranslationManager.Default.t("AvelourMain_Menu_File_Exit"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        /// <summary>
        /// Serial numbers of the active access points and GSM boxes.
        /// </summary>
        public string[] getCommunications()
        {
            List<string> result = new List<string>();
            foreach (WijiCom com in WijiManager.Instance.getCommunications())
            {
                string sn = com.IsActive ? com.getAccessPointSn() : null;
                if (sn != null && !result.Contains(sn))
                {
                    result.Add(sn);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Firmware files (.hex, .wbxenc, .ifl) of the data folder's "firmware" folder and of the firmware
        /// folder chosen in the settings, read on first use.
        /// </summary>
        public FirmwareList getFirmwareList()
        {
            if (_firmwareList == null)
            {
                string dataFirmwares = Path.Combine(LocalDirectory.getApplicationDataPath(), "firmware");
                _firmwareList = Settings.Instance.FirmwaresPath == dataFirmwares ? new FirmwareList(dataFirmwares) : new FirmwareList(dataFirmwares, Settings.Instance.FirmwaresPath);
            }
            return _firmwareList;
        }

        /// <summary>
        /// Sets the expert level from a password and returns it; null leaves expert mode, a password
        /// PasswordManager rejects gives 0.
        /// </summary>
        public int setExpert(string password)
        {
            int level = 0;
            if (password == null)
            {
                PasswordManager.Logout();
            }
            else if (PasswordManager.isAdminPassword(password, true))
            {
                // the dated admin passwords have 8 characters; the fixed admin password opens every level
                level = password.Length == 8 ? DATED_ADMIN_EXPERT : SUPER_SUPER_EXPERT;
            }
            bool changed = isExpert() != (level > 0);
            _expertMode = level;
            if (changed)
            {
                foreach (IExpertChangeListener listener in _listeners.ToArray())
                {
                    listener.expertChanged(isExpert());
                }
            }
            return level;
        }

        public bool isExpert()
        {
            return _expertMode > 0;
        }

        public int getExpertMode()
        {
            return _expertMode;
        }

        public bool isSuperSuperExpert()
        {
            return _expertMode >= SUPER_SUPER_EXPERT;
        }

        public void AddListener(IExpertChangeListener listener)
        {
            lock (_listeners)
            {
                if (!_listeners.Contains(listener))
                {
                    _listeners.Add(listener);
                }
            }
        }

        public void RemoveListener(IExpertChangeListener listener)
        {
            lock (_listeners)
            {
                _listeners.Remove(listener);
            }
        }

        /// <summary>
        /// Shows the log file read by the main window's "ReadFile" action.
        /// </summary>
        public void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
        {
            if (action == null || action.getName() != "ReadFile" || state < ActionState.Aborted)
            {
                return;
            }
            CommunicationManager.Instance.removeStateChangeListener(this);
            MemoryFile[] files = result as MemoryFile[];
            if (state != ActionState.Finished || files == null)
            {
                return;
            }
            foreach (MemoryFile file in files)
            {
                if (file.getContent() != null)
                {
                    _view.showMessage(StringUtilities.bytes2String(file.getContent()), file.getFileNameOnly());
                }
            }
        }
    }
}
