/*
 * Loads SensorCalc*.dll files with Assembly.LoadFile and registers their EchoRecalc types. It
 * follows the same naming, date check and placeholder steps as the source-file provider.
 */
using System;
using System.Reflection;
using System.IO;

namespace com.zalrenex.welrilio.model {
    public class EchoRecalcProviderDll : EchoRecalcProvider {

        public override string getFilesName() {
            return CALC_NAME + "*.dll";
        }

        public override bool treatEchoRecalcFile(string fileName) {
            if (File.Exists(fileName)) {
                Assembly assembly = null;
                string name = Path.GetFileNameWithoutExtension(fileName);
                if (name.StartsWith(CALC_NAME + "_", StringComparison.OrdinalIgnoreCase) && name.Length > CALC_NAME.Length + 1) {
                    name = name.Substring(CALC_NAME.Length + 1);
                }
                DateTime fileDate = File.GetLastWriteTimeUtc(fileName);
                Doublet<DateTime, EchoRecalc> result = findFirstStarting(name);
                // A loaded recalculator whose stored date is not older than the file is kept
                // without reloading.
                if (result != null && result.Value != null && result.Key >= fileDate) {
                    return true;
                }
                _echoRecalcsErrors[name] = null;
                if (result == null) {
                    _availableEchoRecalcs[name] = new Doublet<DateTime, EchoRecalc>(DateTime.MinValue, null);
                }
                // A load failure is stored under the name; assembly stays null and addFromAssembly
                // then adds nothing.
                try {
                    assembly = Assembly.LoadFile(fileName);
                } catch (Exception e) {
                    _echoRecalcsErrors[name] = e;
                }
                if (addFromAssembly(assembly, name, fileDate) > 0) {
                    return true;
                }
            }
            return false;
        }
    }
}
