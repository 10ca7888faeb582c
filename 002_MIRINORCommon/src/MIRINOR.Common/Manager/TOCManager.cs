/*
 * Reads the terms-of-use HTML file under the base path on first request, decrypting it through
 * SecurityHelper when full encryption is on, and keeps it in a static field that SetTOC can
 * overwrite. GetTOC unwraps quoted text before returning it.
 */
using System;
using System.IO;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;
using Newtonsoft.Json;
using MIRINOR.Common.Helpers;

namespace MIRINOR.Common.Manager
{
    public class TOCManager
    {
        private static String toc = "";

        static void InitTOC() {
            if (toc == ""){
                String relPath = "termsofuse.html";
                String path = Path.Combine(FileNativeHelper.GetBasePath(), relPath);
  
                using (var reader = new StreamReader(path)) {
                    if(UpgradeManager.GetIsEncryptAll()){
                        toc = SecurityHelper.Instance.DeCrypt( reader.ReadToEnd());
                    }else{
                        toc = reader.ReadToEnd();
                    }
                }
            }
        }
        
        public static string Clean(string data){
            // A string without a leading quote comes back unchanged, and a trailing quote is
            // removed only if a leading one was.
            if(data.StartsWith("\"")){
                data = data.Substring(1);
                if(data.EndsWith("\"")){
                    data = data.Substring(0, data.Length -1);
                }
                
                data = data.Replace("\\r\\n","").Replace("\\\"","\"");
            }
            return data;
        }
		public static string GetTOC() {
            // Only an empty cache triggers a file read, so non-empty text set by SetTOC is not
            // replaced from disk.
            if (toc == "") {
                InitTOC();
            }
            toc = Clean(toc);
            return toc;
        }
        public static void SetTOC(string newtoc) {
            toc = newtoc;
        }
	}
}
