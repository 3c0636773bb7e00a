/*
 * Compiles SensorCalc*.cs source files into library assemblies on disk and registers the
 * EchoRecalc types they contain. Each compile references the core framework DLLs and the program's
 * own assembly. It also references every DLL in the executable's directory except SensorCalc ones
 * and those in notIncludeDlls. When compile errors name a referenced DLL, that DLL is excluded and
 * the compile is retried.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.CodeDom.Compiler;
using System.IO;
using System.Text;

namespace com.zalrenex.welrilio.model {
    public class EchoRecalcProviderCs : EchoRecalcProvider {

        /// <summary>
        /// Kept for the provider's lifetime, so a DLL excluded once stays out of every later
        /// compile.
        /// </summary>
        protected List<string> notIncludeDlls = new List<string>();

        public override string getFilesName() {
            return CALC_NAME + "*.cs";
        }

        public override bool treatEchoRecalcFile(string fileName) {
            if (File.Exists(fileName)) {
                Assembly assembly = null;
                string name = Path.GetFileNameWithoutExtension(fileName);
                // Strips the "SensorCalc_" prefix when something follows it, e.g. "SensorCalc_Foo"
                // becomes "Foo"; other names stay as they are.
                if (name.StartsWith(CALC_NAME + "_", StringComparison.OrdinalIgnoreCase) && name.Length > CALC_NAME.Length + 1) {
                    name = name.Substring(CALC_NAME.Length + 1);
                }
                DateTime fileDate = File.GetLastWriteTimeUtc(fileName);
                Doublet<DateTime, EchoRecalc> result = findFirstStarting(name);
                // Skips the compile when a recalculator from this name is loaded and its stored
                // date is not older than the file.
                if (result != null && result.Value != null && result.Key >= fileDate) {
                    return true;
                }
                _echoRecalcsErrors[name] = null;
                // The placeholder puts the name in the table even if compiling fails, so the name
                // is listed and its error can be queried.
                if (result == null) {
                    _availableEchoRecalcs[name] = result = new Doublet<DateTime, EchoRecalc>(DateTime.MinValue, null);
                }
                CodeDomProvider codeDomProvider = CodeDomProvider.CreateProvider("cs");
                CompilerParameters cp = new CompilerParameters();
                cp.CompilerOptions = "/target:library";
                cp.GenerateExecutable = false;
                cp.GenerateInMemory = false;
                cp.IncludeDebugInformation = true;
                cp.TempFiles = new System.CodeDom.Compiler.TempFileCollection(Environment.GetEnvironmentVariable("TEMP"), true);
                cp.TempFiles.KeepFiles = true;
                string executionPath = LocalDirectory.ExecutablePathOnly;
                cp.ReferencedAssemblies.Add("mscorlib.dll");
                cp.ReferencedAssemblies.Add("System.dll");
                cp.ReferencedAssemblies.Add("System.Xml.dll");
                string[] dllList = Directory.GetFiles(executionPath, "*.dll");
                foreach (string dll in dllList) {
                    if (!notIncludeDlls.Contains(dll) && !Path.GetFileName(dll).StartsWith("SensorCalc", StringComparison.OrdinalIgnoreCase)) {
                        cp.ReferencedAssemblies.Add(dll);
                    }
                }
                // The calculators derive from EchoRecalc, held by the program's own assembly.
                string ownAssembly = typeof(EchoRecalc).Assembly.Location;
                if (!cp.ReferencedAssemblies.Contains(ownAssembly)) {
                    cp.ReferencedAssemblies.Add(ownAssembly);
                }
                CompilerResults cr = null;
                try {
                    cr = codeDomProvider.CompileAssemblyFromSource(cp, new string[] { File.ReadAllText(fileName) });
                    assembly = cr.CompiledAssembly;
                } catch (Exception e) {
                    _echoRecalcsErrors[name] = e;
                }
                // Each error text is searched for every referenced DLL path, and a match adds that
                // DLL to notIncludeDlls. The retry happens only when the list grew. It can grow at
                // most once per referenced DLL, so the recursion ends.
                if(cr != null && cr.Errors != null && cr.Errors.Count > 0) {
                    int sizeNotIncluded0 = notIncludeDlls.Count;
                    StringBuilder errors = new StringBuilder("ERREURS de compilation :\n");
                    foreach (CompilerError ce in cr.Errors) {
                        foreach (string dll in cp.ReferencedAssemblies) {
                            if (ce.ErrorText.IndexOf(dll, StringComparison.OrdinalIgnoreCase) >= 0 && !notIncludeDlls.Contains(dll)) {
                                notIncludeDlls.Add(dll);
                            }
                        }
                        errors.AppendLine("Ligne n° " + ce.Line + "(" + ce.Column + "), Erreur n° " + ce.ErrorNumber + " :\n " + ce.ErrorText + "\n");
                    }
                    if (sizeNotIncluded0 < notIncludeDlls.Count) {
                        return treatEchoRecalcFile(fileName);
                    }
                    _echoRecalcsErrors[name] = new Exception(errors.ToString());
                    // Otherwise the collected errors are stored as the exception for this name,
                    // and nothing is registered.
                    assembly = null;
                }
                if (addFromAssembly(assembly, name, fileDate) > 0) {
                    return true;
                }
            }
            return false;
        }
    }
}
