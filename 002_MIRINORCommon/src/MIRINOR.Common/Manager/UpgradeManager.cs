/*
 * Keeps the app's local content in step with a content server or the copy bundled with the app.
 * PrepareSystem compares three versions held in shared static fields: the installed one read from
 * version.txt, the one published on the server, and the bundled package version. When content is
 * needed it fetches or copies data.txt, which VerifyEncryptedData decrypts and GetModel unzips
 * into an UpdateModel; PrepareData then writes each section to its own file, hands it to its
 * manager and records the new version last. GetVersion must run before MustPatchLocalData, and
 * serverversion must be set before PrepareData or HasVersionMismatch.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using MIRINOR.Common.Portable;
using Newtonsoft.Json;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Model;

namespace MIRINOR.Common.Manager
{
    public class UpgradeManager
    {
        /// <summary>
        /// Cached installed version: null until GetVersion runs, then reused on later calls, and
        /// replaced by serverversion once PrepareData finishes.
        /// </summary>
        public static DevPrdtVersionItem curversion = null;
        /// <summary>
        /// Version of the content bundled with the app, built once when the type is initialised;
        /// installed content older than this is rebuilt from the bundle.
        /// </summary>
        public static DevPrdtVersionItem packageVersion = GetPackageVersion();
        /// <summary>
        /// Result of the last HasUpgrade comparison; PrepareData resets it to false after writing a
        /// new version.
        /// </summary>
        static bool? hasupgrade = null;
        /// <summary>
        /// Base address for the server's version.txt and data.txt, and for news images given as
        /// relative paths.
        /// </summary>
        public static string urlpath = "https://content.example/files/app_2_0";
        /// <summary>
        /// Version that PrepareData records in version.txt; set from the server, the bundled
        /// package or the default depending on the path taken.
        /// </summary>
        public static DevPrdtVersionItem serverversion = null;

        /// <summary>
        /// isEncryptAll wins over isEncrypted: it encrypts every section with EnCrypt, whereas
        /// isEncrypted alone only affects the hotspot file, which then uses Encrypt.
        /// </summary>
        private static bool isEncrypted = true;
        private static bool isEncryptAll = false;

        /// <summary>
        /// When true, PrepareData also checks that each reported save really left a file on disk
        /// and fails if not.
        /// </summary>
        public static bool dbgon = false;

        public static void SetEncrypted(bool enc) { isEncrypted = enc; }
        public static void SetEncrypAll(bool enc) { isEncryptAll = enc; }
        public static bool GetEncrypted() { return isEncrypted; }
        public static bool GetIsEncryptAll() { return isEncryptAll; }
        /// <summary>
        /// Returns true when usable content is in place. Without auto update or WiFi, an existing
        /// version file, all section files and no newer bundle mean nothing is done. Offline,
        /// content is rebuilt from the bundle only if nothing is installed or the bundle is newer.
        /// Online, a newer server version triggers a download when autoupdate is on; otherwise a
        /// newer bundle is applied.
        /// </summary>
        public static bool PrepareSystem(bool autoupdate)
        {
            GetVersion();
            // Forces a fresh server read only on WiFi; otherwise the cached value is used, or the
            // server is read anyway if nothing is cached yet.
            GetServerVersion(NetInfo.IsWiFiConnected);

            Version sVer = VersionHelper.MakeVersion(serverversion.version);
            // Floor for the server version: the "0" returned on a server error never exceeds it,
            // so no download is attempted. A server at 2.1 with 2.0 installed passes both checks.
            Version m1Ver = VersionHelper.MakeVersion("1");
            Version cVer = VersionHelper.MakeVersion(curversion.version);

            // Needs curversion, which GetVersion above has just filled; true on a first run, where
            // the installed version is the "0" marker.
            bool mustPatchLocal = MustPatchLocalData();

            //Upgrade will handle encryption check
            bool res = false;
            // The single | evaluates both sides but gives the same result as ||.
            if ((autoupdate == false | NetInfo.IsWiFiConnected == false))
            {
                if (File.Exists(Path.Combine(FileNativeHelper.GetBasePath(), "version.txt")) && isSetupDone() && mustPatchLocal == false)
                {
                    DebugLog.Log("File exists - no upgrades necessary");
                    return true;
                }
            }

            if (NetInfo.IsWiFiConnected == false)
            {
                // "0" is the marker GetVersion stores when version.txt is missing, empty or
                // unreadable.
                if ((curversion.version == "0" | mustPatchLocal == true))
                {
                    DebugLog.Log("File not exists - upgrade from content required.");
                    if (!FileNativeHelper.CopyResourceToLocal("Content" + FileNativeHelper.GetSeperator() + "data.txt", false))
                    {
                        DebugLog.Log("Content File - could not be copied over.");
                    }
                    // Recording the bundled version makes PrepareData write it to version.txt and
                    // lets HasVersionMismatch compare the bundled data against it.
                    serverversion = packageVersion;
                    return PrepareData(true);
                }
                else
                {
                    DebugLog.Log("Wifi Not connected - no upgrades necessary.");
                    return true;
                }
            }
            else
            {
                // Downloads only when the server is above "1" and above the installed version and
                // autoupdate is on; the single & still evaluates both sides.
                if (((sVer.CompareTo(m1Ver) > 0 && sVer.CompareTo(cVer) > 0) & autoupdate))
                {
                    // autoupdate is true here, so Upgrade downloads even though its own HasUpgrade
                    // check is still evaluated.
                    res = Upgrade(autoupdate);
                }
                else if (mustPatchLocal == true)
                {
                    DebugLog.Log("File not exists - upgrade from content required.");
                    if (!FileNativeHelper.CopyResourceToLocal("Content" + FileNativeHelper.GetSeperator() + "data.txt", false))
                    {
                        DebugLog.Log("Content File - could not be copied over.");
                    }
                    if (mustPatchLocal)
                    {
                        serverversion = packageVersion;
                    }
                    else
                    {
                        serverversion = GetDeafultVersion();
                    }

                    res = PrepareData(true);
                }
                else
                {
                    DebugLog.Log("Server version matches - no upgrades necessary.");
                    res = true;
                }
                return res;
            }
        }
        /// <summary>
        /// Fallback version used when the server answer cannot be parsed or when seeding defaults;
        /// its values match GetPackageVersion and its timestamp is in local-epoch Unix seconds.
        /// </summary>
        static DevPrdtVersionItem GetDeafultVersion()
        {
            return new DevPrdtVersionItem
            {
                version = "1.0.1.5",
                timecreated = new DateTime(2022, 6, 13).ToUnixDate()
            };
        }
        public static DevPrdtVersionItem GetPackageVersion()
        {
            return new DevPrdtVersionItem
            {
                version = "1.0.1.5",
                timecreated = new DateTime(2022, 6, 13).ToUnixDate()
            };
        }
        /// <summary>
        /// Returns the cached installed version, otherwise parses version.txt. Text that
        /// deserialises to null, such as empty text, or any exception yields the "0" marker, so
        /// callers always get a non-null value.
        /// </summary>
        public static DevPrdtVersionItem GetVersion()
        {
            try
            {
                if (curversion != null)
                {
                    return curversion;
                }
                string filedata = FileNativeHelper.ReadBaseFile("version.txt", false);

                curversion = JsonConvert.DeserializeObject<DevPrdtVersionItem>(filedata);

                if (curversion == null)
                {
                    DebugLog.Log("GetLocalVersion - IsEmpty");
                    curversion = new DevPrdtVersionItem
                    {
                        version = "0",
                        timecreated = new DateTime(2018, 11, 1).ToUnixDate()
                    };
                }
                return curversion;
            }
            catch (Exception ex)
            {
                DebugLog.Log("GetLocalVersion Exception -" + (ex).ToString(), DebugLogLevel.FATAL);
                curversion = new DevPrdtVersionItem
                {
                    version = "0",
                    timecreated = new DateTime(2018, 11, 1).ToUnixDate()
                };
            }
            return curversion;
        }
        public static DevPrdtVersionItem GetServerVersion(bool force)
        {
            try
            {
                // Without force a cached value is returned; with force the server is always asked
                // again.
                if (force == false && serverversion != null)
                {
                    return serverversion;
                }
                string vfile = urlpath + "/version.txt";
                DebugLog.Log(vfile, DebugLogLevel.TRACE);
                string filedata = WebHelper.GetwebResponse(vfile);
                DebugLog.Log(filedata, DebugLogLevel.TRACE);
                serverversion = JsonConvert.DeserializeObject<DevPrdtVersionItem>(filedata);

                // A response that parses to null falls back to the default version, while a failed
                // request gives the "0" marker below, which blocks downloads in PrepareSystem.
                if (serverversion == null)
                {
                    DebugLog.Log("GetServerVersion - Cannot Read Server Version");
                    serverversion = GetDeafultVersion();
                }
                return serverversion;
            }
            catch (Exception ex)
            {
                DebugLog.Log("GetServerVersion Exception - " + (ex).ToString(), DebugLogLevel.FATAL);
                serverversion = new DevPrdtVersionItem
                {
                    version = "0",
                    timecreated = new DateTime(2018, 11, 1).ToUnixDate()
                };
                return serverversion;
            }
        }
        /// <summary>
        /// True when the server version is strictly greater than the installed one; force only
        /// controls whether the server is asked again. On an exception it returns false and leaves
        /// hasupgrade as it was.
        /// </summary>
        public static bool HasUpgrade(bool force = true)
        {
            try
            {
                GetVersion();
                GetServerVersion(force);
                Version siteVer = VersionHelper.MakeVersion(serverversion.version);
                Version localVer = VersionHelper.MakeVersion(curversion.version);

                if (siteVer.CompareTo(localVer) > 0)
                {
                    hasupgrade = true;
                }
                else
                {
                    hasupgrade = false;
                }
                return hasupgrade.Value;
            }
            catch (Exception ex)
            {
                DebugLog.Log("HasUpgrade Exception - " + (ex).ToString(), DebugLogLevel.ERROR);
                return false;
            }
        }
        /// <summary>
        /// True when the bundled package is strictly newer than the installed content; curversion
        /// must already be set, so GetVersion runs first.
        /// </summary>
        private static bool MustPatchLocalData()
        {
            bool res = false;
            Version cVer = VersionHelper.MakeVersion(curversion.version);

            Version pVer = VersionHelper.MakeVersion(packageVersion.version);

            if (pVer.CompareTo(cVer) > 0)
            {
                res = true;
            }
            return res;
        }


        /// <summary>
        /// Downloads data.txt when the server is newer or forceUpgrade is set; the | still calls
        /// HasUpgrade(false), refreshing hasupgrade, in both cases. Returns false on an empty or
        /// undecryptable download, on a version mismatch or on any exception.
        /// </summary>
        public static bool Upgrade(bool forceUpgrade = false)
        {
            if (HasUpgrade(false) | forceUpgrade == true)
            {
                try
                {
                    string fname = "data.txt";
                    string furl = urlpath + "/" + fname;
                    DebugLog.Log("Upgrade from: " + furl, DebugLogLevel.TRACE);
                    string filedata = WebHelper.GetwebResponse(furl);

                    // An empty download returns false before anything local is changed.
                    if (string.IsNullOrWhiteSpace(filedata))
                    {
                        DebugLog.Log("Upgrade Issue - Server Data Received is Empty - Preparing Default");

                        return false;
                    }
                    // Decryptability is checked before saving, so a download that cannot be
                    // decrypted never replaces the local content file.
                    if (string.IsNullOrWhiteSpace(VerifyEncryptedData(filedata)))
                    {
                        return false;
                    }
                    // The downloaded text is stored as received and read back by PrepareData
                    // through GetModel; a failed save is only logged and processing continues with
                    // whatever local file exists.
                    if (!FileNativeHelper.SaveBaseFile("Content" + FileNativeHelper.GetSeperator() + fname, filedata))
                    {
                        DebugLog.Log("Upgrade Exception - Could Not Save Content File From Server");
                    }
                    return PrepareData(false);
                }
                catch (Exception ex)
                {
                    DebugLog.Log("Upgrade Exception - " + (ex).ToString(), DebugLogLevel.ERROR);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the bundled data.txt into local storage, passing versionchanged on to
        /// CopyResourceToLocal, records the default version and rebuilds every section from that
        /// data.
        /// </summary>
        public static bool PrepareDefaultData(bool versionchanged = false)
        {
            DebugLog.Log("PrepareDefaultData - No version exists - trying to copy content");
            if (!FileNativeHelper.CopyResourceToLocal("Content" + FileNativeHelper.GetSeperator() + "data.txt", versionchanged))
            {
                DebugLog.Log("Upgrade Exception - Could Not Save Content File From Local");
            }
            serverversion = GetDeafultVersion();

            return PrepareData(true);
        }


        /// <summary>
        /// Decrypts the text, using DecryptPreparedData when SecurityHelper is set to RSA and
        /// Decrypt otherwise; any exception is logged and yields null.
        /// </summary>
        static string GetEncryptedData(string data)
        {
            string decrypttext = null;
            try
            {
                if (SecurityHelper.Instance.isUsingRSA)
                {
                    decrypttext = SecurityHelper.Instance.DecryptPreparedData(data);
                }
                else
                {
                    decrypttext = SecurityHelper.Instance.Decrypt(data);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log("Could not decrypt downloaded data. GetEncryptedData Exception: " + ex.Message, DebugLogLevel.FATAL);
            }
            return decrypttext;
        }
        /// <summary>
        /// Returns the decrypted text, or null or blank when it cannot be decrypted. If the whole
        /// text fails, only the part up to the first '}' is retried, provided a '{' follows
        /// directly: for "{a}{b}" IndexOf gives 2, chpost becomes 3, data[3] is '{', so "{a}" is
        /// decrypted. Text with no '}' gives chpost 0 and is not retried.
        /// </summary>
        static string VerifyEncryptedData(string data)
        {

            string decrypttext = null;
            if (data != null)
            {
                decrypttext = GetEncryptedData(data);
                if (string.IsNullOrWhiteSpace(decrypttext))
                {
                    int chpost = data.IndexOf('}', 0);
                    chpost += 1;

                    if (chpost > 0 && data.Length > chpost && data[chpost] == '{')
                    {
                        decrypttext = GetEncryptedData(data.Substring(0, chpost));
                    }
                }
            }
            return decrypttext;
        }

        /// <summary>
        /// Reads Content/data.txt, passing takeFromBundle on to ReadBaseFile, decrypts it, unzips
        /// the result and deserialises it into an UpdateModel; errors are not caught here.
        /// </summary>
        public static UpdateModel GetModel(bool takeFromBundle)
        {
            string filedata = ZipHelper.UnZip(VerifyEncryptedData(FileNativeHelper.ReadBaseFile("Content" + FileNativeHelper.GetSeperator() + "data.txt", takeFromBundle)));
            DebugLog.Log("PrepareData - Unzip Done");
            return JsonConvert.DeserializeObject<UpdateModel>(filedata);
        }
        /// <summary>
        /// Applies the content in data.txt once its version matches serverversion. Each non-null
        /// section is saved, encrypted according to the flags, and passed to its manager; null
        /// sections are skipped and keep their old file. The first failed save returns false,
        /// leaving earlier sections written and version.txt untouched, since version.txt is written
        /// last. A mismatch also returns false without writing anything.
        /// </summary>
        static bool PrepareData(bool takeFromBundle)
        {
            try
            {
                DebugLog.Log("PrepareData - Start");
                UpdateModel outputModel = GetModel(takeFromBundle);

                // HasVersionMismatch reads serverversion, so it must be set before this call.
                if (HasVersionMismatch(outputModel) == false)
                {
                    bool res = false;
                    string fulpath;
                    if (outputModel.hotspots != null)
                    {
                        fulpath = "Content" + FileNativeHelper.GetSeperator() + "hotspot.json";
                        if (isEncryptAll)
                        {
                            // Three-way choice for hotspots only: EnCrypt under isEncryptAll,
                            // Encrypt under isEncrypted, plain JSON otherwise.
                            res = FileNativeHelper.SaveBaseFile(fulpath, SecurityHelper.Instance.EnCrypt(JsonConvert.SerializeObject(outputModel.hotspots)));
                        }
                        else if (isEncrypted)
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, SecurityHelper.Instance.Encrypt(JsonConvert.SerializeObject(outputModel.hotspots)));
                        }
                        else
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, JsonConvert.SerializeObject(outputModel.hotspots));
                        }
                        
                        if (res == false)
                        {
                            DebugLog.Log("PrepareData - Failed to save hotspot");
                            return false;
                        }
                        else
                        {
                            // The manager gets the in-memory list as soon as its file is saved,
                            // before the dbgon file check.
                            HotspotManager.SetHotspots(outputModel.hotspots);
                            if (dbgon && File.Exists(Path.Combine(FileNativeHelper.GetBasePath(), fulpath)) == false)
                            {
                                DebugLog.Log("PrepareData - Save hotspot succeeded but no file found ");
                                return false;
                            }
                        }
                    }
                    if (outputModel.news != null)
                    {
                        fulpath = "Content" + FileNativeHelper.GetSeperator() + "news.json";
                        if (isEncryptAll)
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, SecurityHelper.Instance.EnCrypt(JsonConvert.SerializeObject(outputModel.news)));
                        }
                        else
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, JsonConvert.SerializeObject(outputModel.news));
                        }
                        if (res == false)
                        {
                            DebugLog.Log("PrepareData - Failed to save news");
                            return false;
                        }
                        else
                        {
                            NewsManager.SetNews(outputModel.news);
                            if (dbgon && File.Exists(Path.Combine(FileNativeHelper.GetBasePath(), fulpath)) == false)
                            {
                                DebugLog.Log("PrepareData - Save news succeeded but no file found ");
                                return false;
                            }
                            // Images are fetched only after the news file is saved and the manager
                            // holds the list.
                            DownloadNews(outputModel.news);
                        }
                    }

                    if (outputModel.contacts != null)
                    {
                        fulpath = "Content" + FileNativeHelper.GetSeperator() + "contacts.json";
                        if (isEncryptAll)
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, SecurityHelper.Instance.EnCrypt(JsonConvert.SerializeObject(outputModel.contacts)));
                        }
                        else
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, JsonConvert.SerializeObject(outputModel.contacts));
                        }
                        if (res == false)
                        {
                            DebugLog.Log("PrepareData - Failed to save contacts");
                            return false;
                        }
                        else
                        {
                            ContactManager.SetContacts(outputModel.contacts);
                            if (dbgon && File.Exists(Path.Combine(FileNativeHelper.GetBasePath(), fulpath)) == false)
                            {
                                DebugLog.Log("PrepareData - Save contacts succeeded but no file found ");
                                return false;
                            }
                        }
                    }
                    if (outputModel.countrycodes != null)
                    {
                        fulpath = "Content" + FileNativeHelper.GetSeperator() + "countrycodes.json";
                        if (isEncryptAll)
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, SecurityHelper.Instance.EnCrypt(JsonConvert.SerializeObject(outputModel.countrycodes)));
                        }
                        else
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, JsonConvert.SerializeObject(outputModel.countrycodes));
                        }
                        if (res == false)
                        {
                            DebugLog.Log("PrepareData - Failed to save country codes");
                            return false;
                        }
                        else
                        {
                            CountryCodeManager.SetCountryCodes(outputModel.countrycodes);
                            if (dbgon && File.Exists(Path.Combine(FileNativeHelper.GetBasePath(), fulpath)) == false)
                            {
                                DebugLog.Log("PrepareData - Save country codes succeeded but no file found ");
                                return false;
                            }
                        }
                    }
                    if (outputModel.essaoperators != null)
                    {
                        fulpath = "Content" + FileNativeHelper.GetSeperator() + "essaoperators.json";
                        if (isEncryptAll)
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, SecurityHelper.Instance.EnCrypt(JsonConvert.SerializeObject(outputModel.essaoperators)));
                        }
                        else
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, JsonConvert.SerializeObject(outputModel.essaoperators));
                        }
                        if (res == false)
                        {
                            DebugLog.Log("PrepareData - Failed to save essa operators");
                            return false;
                        }
                        else
                        {
                            ESSAOperatorsManager.SetESSAOperators(outputModel.essaoperators);
                            if (dbgon && File.Exists(Path.Combine(FileNativeHelper.GetBasePath(), fulpath)) == false)
                            {
                                DebugLog.Log("PrepareData - Save essa operators succeeded but no file found ");
                                return false;
                            }
                        }
                    }
                    if (outputModel.faqs != null)
                    {
                        fulpath = "Content" + FileNativeHelper.GetSeperator() + "faq.json";
                        if (isEncryptAll)
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, SecurityHelper.Instance.EnCrypt(JsonConvert.SerializeObject(outputModel.faqs)));
                        }
                        else
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, JsonConvert.SerializeObject(outputModel.faqs));
                        }

                        if (res == false)
                        {
                            DebugLog.Log("PrepareData - Failed to save faqs");
                            return false;
                        }
                        else
                        {
                            FaqManager.SetFaqs(outputModel.faqs);
                            if (dbgon && File.Exists(Path.Combine(FileNativeHelper.GetBasePath(), fulpath)) == false)
                            {
                                DebugLog.Log("PrepareData - Save faqs succeeded but no file found ");
                                return false;
                            }
                        }
                    }
                    if (outputModel.toc != null)
                    {
                        // Terms of use go to the base folder, not Content. Only the unencrypted
                        // path passes through TOCManager.Clean; the encrypted file and the manager
                        // both get the uncleaned value.
                        fulpath = "termsofuse.html";
                        if (isEncryptAll)
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, SecurityHelper.Instance.EnCrypt(JsonConvert.SerializeObject(outputModel.toc)));
                        }
                        else
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, JsonConvert.SerializeObject(TOCManager.Clean(outputModel.toc)));
                        }
                        
                        if (res == false)
                        {
                            DebugLog.Log("PrepareData - Failed to save termsofuse");
                            return false;
                        }
                        else
                        {
                            TOCManager.SetTOC(outputModel.toc);
                            if (dbgon && File.Exists(Path.Combine(FileNativeHelper.GetBasePath(), fulpath)) == false)
                            {
                                DebugLog.Log("PrepareData - Save termsofuse succeeded but no file found ");
                                return false;
                            }
                        }
                    }
                    if (outputModel.privacy != null)
                    {
                        // Same layout as the terms of use: base folder, with cleaning only on the
                        // unencrypted path.
                        fulpath = "privacypolicy.html";
                        if (isEncryptAll)
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, SecurityHelper.Instance.EnCrypt(JsonConvert.SerializeObject(outputModel.privacy)));
                        }
                        else
                        {
                            res = FileNativeHelper.SaveBaseFile(fulpath, JsonConvert.SerializeObject(PrivacyPolicyManager.Clean(outputModel.privacy)));
                        }
                        if (res == false)
                        {
                            DebugLog.Log("PrepareData - Failed to save privacypolicy");
                            return false;
                        }
                        else
                        {
                            PrivacyPolicyManager.SetPrivPolicy(outputModel.privacy);
                            if (dbgon && File.Exists(Path.Combine(FileNativeHelper.GetBasePath(), fulpath)) == false)
                            {
                                DebugLog.Log("PrepareData - Save privacypolicy succeeded but no file found ");
                                return false;
                            }
                        }
                    }
                    // Guarantees a version to record when no earlier step set one.
                    if (serverversion == null)
                    {
                        serverversion = GetDeafultVersion();
                    }
                    // Written after all sections succeed, so a new version.txt means every present
                    // section was saved.
                    res = FileNativeHelper.SaveBaseFile("version.txt", JsonConvert.SerializeObject(serverversion));
                    if (res == false)
                    {
                        DebugLog.Log("PrepareData - Could not save version");
                        return false;
                    }
                    else
                    {
                        hasupgrade = false;
                        // Stores today's date as day, short month name and year, followed by the
                        // version in brackets, under the LAST UPDATED preference.
                        string nowdt = DateTime.Today.ToString("dd MMM yyyy");
                        PreferenceHelper.AddOrUpdateValue("LAST UPDATED", nowdt + " (" + serverversion.version + ")");
                        // Later GetVersion calls return this value from the cache without
                        // rereading the file.
                        curversion = serverversion;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log("PrepareData - Exception " + (ex).ToString(), DebugLogLevel.ERROR);
                // Falls back to the bundled data only when a version file exists; otherwise false
                // is returned.
                if (File.Exists(Path.Combine(FileNativeHelper.GetBasePath(), "version.txt")))
                {
                    DebugLog.Log("PrepareData - Critical Exceptin - As no data loaded");
                    return PrepareDefaultData();
                }
            }

            return false;

        }

        /// <summary>
        /// Makes sure each news image exists under the base folder. The placeholder image is copied
        /// from the bundle if absent, entries with an empty imageurl are skipped, images already on
        /// disk are not fetched again, and paths resolving outside the base folder are rejected.
        /// </summary>
        public static void DownloadNews(List<NewsItem> news)
        {
            string fpath = FileNativeHelper.GetBasePath();

            if (!fpath.EndsWith(FileNativeHelper.GetSeperator()))
            {
                fpath = fpath + FileNativeHelper.GetSeperator();
            }

            string nonews = Path.Combine(fpath, "nonews.png");
            if (!File.Exists(nonews))
            {
                FileNativeHelper.CopyResourceToLocal("nonews.png", false);
            }
            foreach (NewsItem itm in news)
            {
                if (!string.IsNullOrEmpty(itm.imageurl))
                {
                    // nonews is reused as the target path of the current image.
                    nonews = Path.Combine(fpath, itm.imageurl);
                    if (!IsInsideFolder(fpath, nonews))
                    {
                        DebugLog.Log("DownloadNews - image path outside content folder: " + itm.imageurl);
                        continue;
                    }
                    if (!File.Exists(nonews))
                    {
                        string url = urlpath + "/" + itm.imageurl;
                        // Absolute http or https addresses are downloaded as given; anything else
                        // is taken relative to urlpath.
                        if (itm.imageurl.StartsWith("http:") || itm.imageurl.StartsWith("https:"))
                        {
                            url = itm.imageurl;
                        }

                        WebHelper.SaveImage(url, nonews);
                    }
                }
            }
        }
        /// <summary>
        /// Resolves both paths, so ".." segments count, and compares with a trailing separator so a
        /// sibling such as Content2 does not pass as inside Content. For "../x.png" the full path
        /// lies above the folder and the result is false. The comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }
        private static bool isBaseFileexists(string filename)
        {
            if (File.Exists(Path.Combine(FileNativeHelper.GetBasePath(), filename)) == false)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// True only when all eight section files PrepareData writes exist; PrepareSystem uses this
        /// to skip work.
        /// </summary>
        public static bool isSetupDone()
        {
            if (isBaseFileexists("Content" + FileNativeHelper.GetSeperator() + "hotspot.json") == false)
            {
                return false;
            }

            if (isBaseFileexists("Content" + FileNativeHelper.GetSeperator() + "news.json") == false)
            {
                return false;
            }
            if (isBaseFileexists("Content" + FileNativeHelper.GetSeperator() + "contacts.json") == false)
            {
                return false;
            }
            if (isBaseFileexists("Content" + FileNativeHelper.GetSeperator() + "faq.json") == false)
            {
                return false;
            }
            if (isBaseFileexists("Content" + FileNativeHelper.GetSeperator() + "countrycodes.json") == false)
            {
                return false;
            }

            if (isBaseFileexists("Content" + FileNativeHelper.GetSeperator() + "essaoperators.json") == false)
            {
                return false;
            }
            if (isBaseFileexists("termsofuse.html") == false)
            {
                return false;
            }
            if (isBaseFileexists("privacypolicy.html") == false)
            {
                return false;
            }
            return true;

        }
        /// <summary>
        /// Builds the mobile data warning, adding the download size when serverversion carries one;
        /// serverversion must be non-null.
        /// </summary>
        public static string getDownloadPromptMessage()
        {
            string vsize = "Please note that mobile data charges may apply for content update download over the mobile network. Do you want to proceed?";
            if (!string.IsNullOrEmpty(serverversion.size))
            {
                vsize = "Please note that mobile data charges may apply for content update download (about " + serverversion.size + ") over the mobile network. Do you want to proceed?";
            }
            return vsize;
        }
        /// <summary>
        /// True when the content file's version differs from serverversion as plain strings, so
        /// "2.1" and "2.1.0" count as different. With no model given, the local data.txt is loaded.
        /// A model without a version never counts as a mismatch.
        /// </summary>
        public static bool HasVersionMismatch(UpdateModel modelfromdata = null)
        {
            if (modelfromdata == null)
            {
                modelfromdata = GetModel(false);
            }

            string siteVer = serverversion.version;
            string dataVer = modelfromdata.version;
            if (dataVer != null)
            {
                if (siteVer == dataVer)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
    }
}
