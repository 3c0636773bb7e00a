using System.Collections.Generic;
using System.IO;
using System.Text;
using com.zalrenex.binary;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    /// <summary>
    /// Certificate operations of the device ("cert ..." commands). A certificate to load is first
    /// sent to /CERT/ under the name of its list. Info, verify, key check and CSR export return
    /// the device's text (the CSR itself for ExportCsr); the others a CertificateActionResult.
    /// </summary>
    public class CertificateActionImpl : BaseFileAction
    {
        private const string CERT_DIRECTORY = "/CERT/";
        private const string CSR_FILE = "/CERT/device.csr";

        private CertificateAction _parameters;

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (CertificateAction)parameters;
        }

        private static string getList(CertificateAction.CertificateOperation operation)
        {
            switch (operation)
            {
                case CertificateAction.CertificateOperation.CleanRtList:
                case CertificateAction.CertificateOperation.LoadRtList:
                case CertificateAction.CertificateOperation.VerifyRtList:
                    return "rt";
                case CertificateAction.CertificateOperation.CleanItList:
                case CertificateAction.CertificateOperation.LoadItList:
                case CertificateAction.CertificateOperation.VerifyItList:
                    return "it";
                case CertificateAction.CertificateOperation.CleanCtList:
                case CertificateAction.CertificateOperation.LoadCtList:
                case CertificateAction.CertificateOperation.VerifyCtList:
                    return "ct";
                default:
                    return "all";
            }
        }

        public override object internalRun()
        {
            CertificateAction.CertificateOperation operation = _parameters.Operation;
            string list = getList(operation);
            string command;
            bool textResult = false;
            switch (operation)
            {
                case CertificateAction.CertificateOperation.CleanAll:
                case CertificateAction.CertificateOperation.CleanRtList:
                case CertificateAction.CertificateOperation.CleanItList:
                case CertificateAction.CertificateOperation.CleanCtList:
                    command = "cert clean " + list;
                    break;
                case CertificateAction.CertificateOperation.LoadRtList:
                case CertificateAction.CertificateOperation.LoadItList:
                case CertificateAction.CertificateOperation.LoadCtList:
                    if (string.IsNullOrEmpty(_parameters.FilePath) || !File.Exists(_parameters.FilePath))
                        return CertificateAction.CertificateActionResult.ERROR;
                    StartStep("Sending certificate");
                    string target = CERT_DIRECTORY + list + ".pem";
                    SendFile(new FileContainer(target, new MemoryStream(File.ReadAllBytes(_parameters.FilePath))));
                    command = "cert load " + list + " " + target;
                    break;
                case CertificateAction.CertificateOperation.VerifyAll:
                case CertificateAction.CertificateOperation.VerifyRtList:
                case CertificateAction.CertificateOperation.VerifyItList:
                case CertificateAction.CertificateOperation.VerifyCtList:
                    command = "cert verify " + list;
                    textResult = true;
                    break;
                case CertificateAction.CertificateOperation.GetCertificateInfo:
                    command = "cert info";
                    textResult = true;
                    break;
                case CertificateAction.CertificateOperation.CreateKey:
                    command = "cert key create";
                    break;
                case CertificateAction.CertificateOperation.CheckKey:
                    command = "cert key check";
                    textResult = true;
                    break;
                case CertificateAction.CertificateOperation.ExportCsr:
                    command = "cert csr " + CSR_FILE;
                    break;
                case CertificateAction.CertificateOperation.DeleteCertificate:
                    command = "cert delete";
                    break;
                default:
                    command = "cert auto";
                    break;
            }

            StartStep("Certificate");
            CommandResult cr = _wijiCom.SendAndGetResult(command, 30000, true, 0, getCurrentLanguage().getStandardErrors());
            if (cr.MessageNumber != 0)
            {
                StopSteps();
                return CertificateAction.CertificateActionResult.ERROR;
            }

            object result = CertificateAction.CertificateActionResult.OK;
            if (textResult)
            {
                result = getAnswer(command, cr.ReceivedMessage);
            }
            else if (operation == CertificateAction.CertificateOperation.ExportCsr)
            {
                StartStep("Reading CSR");
                FileContainer csr = new FileContainer(CSR_FILE, new MemoryStream());
                ReceiveFile(csr);
                string text = Encoding.ASCII.GetString(((MemoryStream)csr.Stream).ToArray());
                if (!string.IsNullOrEmpty(_parameters.FilePath))
                    File.WriteAllText(_parameters.FilePath, text, Encoding.ASCII);
                result = text;
            }
            StopSteps();
            return result;
        }

        /// <summary>
        /// The reply without the echoed command and the prompt.
        /// </summary>
        private static string getAnswer(string command, string received)
        {
            if (received == null)
                return string.Empty;
            int i = received.IndexOf(command, System.StringComparison.Ordinal);
            string s = i >= 0 ? received.Substring(i + command.Length) : received;
            s = s.TrimEnd(' ', '\r', '\n');
            if (s.EndsWith("#"))
                s = s.Substring(0, s.Length - 1);
            return s.Trim();
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            steps.Add(new StepInfos(bto, "Sending certificate"));
            steps.Add(new StepInfos(30000, "Certificate"));
            steps.Add(new StepInfos(bto, "Reading CSR"));
            return steps;
        }
    }
}
