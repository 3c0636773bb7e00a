/*
 * Drives the device password web page: it supplies the page's identifiers, size, title and initial
 * state, and receives the password the user submits. Callers set the device and mode through
 * setDeviceId and setMode before use. After a "passwordEntered" action has been handled, they read
 * EnteredPassword and RememberPassword.
 */
using com.zalrenex.comport;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.Diagnostics;

namespace com.zalrenex.welrilio.view
{
    public class DevicePasswordController : CGenericPageControllerBase
    {
        public string DeviceId { get; internal set; }
        public RequestType Mode { get; internal set; }
        public string EnteredPassword { get; internal set; }
        public bool RememberPassword { get; internal set; }
        /// <summary>
        /// Only setMode can change this.
        /// </summary>
        public bool CanRememberPassword { get; private set; }


        public override string getConfigId()
        {
            return "_DEVICE_PASSWORD_";
        }

        public override string getWebPageUri()
        {
            return "device-password"; 
        }

        protected override System.Drawing.Size getPageSize()
        {
            return new Size(800, 270);
        }

        public override JToken handleAction(IJIWebSocketProtocol wsp)
        {
            JToken retVal = null;

            // Any other action id is only traced, and the method returns null.
            if (wsp.Id == "passwordEntered")
            {
                JObject data = JObject.Parse(wsp.Data);

                // A missing "password" key gives null, which is still passed to the validator.
                string enteredPassword = data["password"]?.ToString();

                // Validation runs before anything is stored. A rejected entry leaves
                // EnteredPassword and RememberPassword unchanged, and the page gets valid false
                // with error "asciiOnly".
                if (!DevicePasswordValidator.IsValid(enteredPassword))
                {
                    retVal = new JObject { ["valid"] = false, ["error"] = "asciiOnly" };
                    return retVal;
                }

                // On success the submitted data is sent back to the page.
                retVal = JObject.FromObject(data);
                EnteredPassword = enteredPassword;
                RememberPassword = data["remember"].Value<bool>();
            }
            else
            {
                Trace.TraceError("Error on FTPUpdateFWController for handleAction. Unknow action :" + wsp.Id);
            }

            return retVal;
        }


        public override void initialize()
        {
        }

        public override bool refresh()
        {
            return true;
        }

        public override JObject getControllerState()
        {
            return new JObject
            {
                ["mode"] = Mode.ToString(),
                ["deviceId"] = DeviceId,
                ["rememberPassword"] = RememberPassword,
                ["canRememberPassword"] = CanRememberPassword,
            };
        }

        public void setDeviceId(string deviceId)
        {
            DeviceId = deviceId;
        }

        protected override string getWindowTitle()
        {
            // The key is built from the mode's name, so a mode named X looks up
            // "_.device.password.X.title".
            return TranslationManager.Default.t($"_.device.password.{Mode}.title");
        }

        internal void setMode(RequestType mode, bool canRememberPassword)
        {
            Mode = mode;
            CanRememberPassword = canRememberPassword;
        }
    }
}
