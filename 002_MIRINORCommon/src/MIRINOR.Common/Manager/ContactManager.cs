/*
 * Keeps one process-wide contact list that loads lazily. GetContacts returns a list supplied
 * through SetContacts, or reads Content/contacts.json under the native base path on first use. The
 * file is decrypted through SecurityHelper when UpgradeManager.GetIsEncryptAll is true. A missing
 * file or an empty list falls back to ContactItem.GetDefaults. GetImageStringFromOperatorName
 * searches this list and retries after UpgradeManager.PrepareDefaultData if loading throws.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;

namespace MIRINOR.Common.Manager
{
	public class ContactManager
	{
        /// <summary>
        /// Null means not yet loaded; setting it to null through SetContacts makes the next
        /// GetContacts read the file again.
        /// </summary>
        static List<ContactItem> contactList;

        public static void SetContacts(List<ContactItem> newcontacts)
        {
            contactList = newcontacts;
        }

        static void InitContacts()
        {
            if (contactList == null)
            {
				//get from local content
				string path = "Content/contacts.json";
                var fullpath = Path.Combine(FileNativeHelper.GetBasePath(), path);

                if (!File.Exists(fullpath))
                {
                    contactList = ContactItem.GetDefaults();
                }
                else
                {
                    using (StreamReader r = new StreamReader(fullpath))
                    {
                        if (UpgradeManager.GetIsEncryptAll())
                        {
                            contactList = JsonConvert.DeserializeObject<List<ContactItem>>(SecurityHelper.Instance.DeCrypt(r.ReadToEnd()));
                        }
                        else
                        {
                            contactList = JsonConvert.DeserializeObject<List<ContactItem>>(r.ReadToEnd());
                        }


                        // A file that parses to an empty list is treated like a missing file and
                        // replaced by the defaults.
                        if (contactList.Count == 0)
                        {
                            contactList = ContactItem.GetDefaults();
                        }
                    }
					
                }
                
            }
        }

        public static List<ContactItem> GetContacts()
        {
            if (contactList == null)
            {
                InitContacts();
            }
            return contactList;
        }

        /// <summary>
        /// Decodes a base64 image string; Convert.FromBase64String throws FormatException on text
        /// that is not valid base64.
        /// </summary>
        public static byte[] GetContactImage(string imgstring)
        {
            return Convert.FromBase64String(imgstring);
        }

        /// <summary>
        /// Returns the imagestring of the first contact whose operatorname equals OperatorName
        /// exactly and case-sensitively, or "" when none does. If the first load throws, default
        /// data is prepared and loading is retried once; a second failure propagates.
        /// </summary>
        public static String GetImageStringFromOperatorName(string OperatorName)
        {
            var list = new List<ContactItem>();
            var imageString = "";

            try
            {
                list = GetContacts();
            }
            catch
            {
                UpgradeManager.PrepareDefaultData(true);
                list = GetContacts();
            }

            
            foreach(var contact in list) {
                    if(contact.operatorname == OperatorName) {
                        imageString = contact.imagestring;
                        break;
                }
            }
            return imageString;
        }
    }
}
