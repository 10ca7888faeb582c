/*
 * Supplies the privacy policy HTML. On first use it reads privacypolicy.html from the base path,
 * decrypts the whole text when UpgradeManager says everything is encrypted, and caches it in a
 * static field. Every read passes the cache through Clean, and SetPrivPolicy can replace it.
 */
using System;
using System.IO;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;
using Newtonsoft.Json;
using MIRINOR.Common.Helpers;

namespace MIRINOR.Common.Manager
{
    public class PrivacyPolicyManager
    {
        private static String privacy = "";

        static void InitPrivPolicy() {
            if (privacy == ""){
                String relPath = "privacypolicy.html";
                String path = Path.Combine(FileNativeHelper.GetBasePath(), relPath);
  
                using (var reader = new StreamReader(path)) {
                    if(UpgradeManager.GetIsEncryptAll()){
                        privacy = SecurityHelper.Instance.DeCrypt( reader.ReadToEnd());
                    }else{
                        privacy = reader.ReadToEnd();
                    }
                }
            }
        }
        
        public static string Clean(string data){
            // Only text that starts with a double quote changes: both outer quotes go, literal
            // backslash-r-backslash-n sequences vanish and backslash-quote becomes a plain quote,
            // which undoes JSON string encoding.
            if(data.StartsWith("\"")){
                data = data.Substring(1);
                if(data.EndsWith("\"")){
                    data = data.Substring(0, data.Length -1);
                }
                
                data = data.Replace("\\r\\n","").Replace("\\\"","\"");
            }
            return data;
        }
        public static string GetPrivPolicy() {
            if (privacy == "") {
                InitPrivPolicy();
            }
            privacy = Clean(privacy);
            return privacy;
        }
        public static void SetPrivPolicy(string newtoc) {
            privacy = newtoc;
        }
    }
}
