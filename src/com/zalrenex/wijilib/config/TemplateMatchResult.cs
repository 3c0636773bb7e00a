/*
 * Pairs a config file with the template that matched it and the parts that were matched. Two
 * static helpers scan a list of these results: one finds the config files that are still open to
 * matching, and the other checks that every file got a match.
 */
using System.Collections.Generic;

namespace com.zalrenex.wijilib.config {
    public struct TemplateMatchResult {
        private ConfigFile _cf;
        private IBlockFileInfo _tf;
        private List<object> _res;
        public static List<ConfigFile> getAvailableFiles(IEnumerable<ConfigFile> cfl, List<TemplateMatchResult> tmrl) {
            List<ConfigFile> available = new List<ConfigFile>();
            foreach (var cf in cfl) {
            	bool found = false;
                foreach (var tmr in tmrl)
                	if (tmr.ConfigFile == cf && !tmr.TemplateFile.getIsMulti() && !tmr.TemplateFile.getIsPart()  && !tmr.TemplateFile.getIsOld()  ) {
            			found = true;
            			break;
                	}
            	if (!found) available.Add(cf);
            }
            return available;
        }
        
        public static bool getAreAllFilesRead(IEnumerable<ConfigFile> cfl, List<TemplateMatchResult> tmrl) {
            foreach (var cf in cfl) {
            	// Cron files are skipped, so they never make the check fail.
            	if (cf is ConfigCronFile) continue;
            	bool found = false;
                foreach (var tmr in tmrl)
                	if (tmr.ConfigFile == cf) {
            			found = true;
            			break;
                	}
            	if (!found) return false;
            }
            // An empty file list also gives true.
            return true;
        }

        public TemplateMatchResult(ConfigFile cf, IBlockFileInfo tf, List<object> res){
            this._cf = cf;
            this._tf = tf;
            this._res = res;
        }

        public ConfigFile ConfigFile {
            get { return this._cf; }
        }
        public IBlockFileInfo TemplateFile {
            get { return this._tf; }
        }

        public List<object> MatchedFileParts {
            get { return this._res; }
        }

    }
}
