/*
 * Keeps a static cache of operator records, loaded once from Content/essaoperators.json unless a
 * list was supplied through SetESSAOperators. The file is decrypted first when encrypt-all is on.
 * GetESSAOperators filters the cache against the default operator API sets and the contact list.
 * Operators with an unknown apiset are marked "Suspended", and those that also match no contact
 * are removed. The filtering changes the cached list in place, so later calls see the already
 * filtered list.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;

namespace MIRINOR.Common.Manager
{
public class ESSAOperatorsManager
{

    private static List<ESSAOperatorsItem> essaOperatorsList;

    /// <summary>
    /// Replaces the cache; passing null makes the next GetESSAOperators reload from the file.
    /// </summary>
    public static void SetESSAOperators(List<ESSAOperatorsItem> essaOperators)
    {
        ESSAOperatorsManager.essaOperatorsList = essaOperators;
    }

    private static void InitESSAOperators()
    {
        if (ESSAOperatorsManager.essaOperatorsList != null)
            return;

        string fileName = "Content/essaoperators.json";
            
            // There is no existence check: StreamReader throws when the file is absent, and the
            // exception reaches the caller of GetESSAOperators.
            string filePath = Path.Combine(FileNativeHelper.GetBasePath(), fileName);
            
                using (StreamReader file = new StreamReader(filePath))
            {
                if (UpgradeManager.GetIsEncryptAll())
                {
                    string decryptedString = SecurityHelper.Instance.DeCrypt(file.ReadToEnd());
                    ESSAOperatorsManager.essaOperatorsList = JsonConvert.DeserializeObject<List<ESSAOperatorsItem>>(decryptedString);
                    return;

                }

                ESSAOperatorsManager.essaOperatorsList = JsonConvert.DeserializeObject<List<ESSAOperatorsItem>>(file.ReadToEnd());
            }
    }

    public static List<ESSAOperatorsItem> GetESSAOperators()
    {
        if (ESSAOperatorsManager.essaOperatorsList == null)
        {
            InitESSAOperators();
        }
        List<ESSAOperatorDefaultItem> essaDefaultOperators = ESSAOperatorDefaultItem.GetDefaults();
        List<ContactItem> matchContacts = ContactManager.GetContacts();

        for (var i = 0; i < essaOperatorsList.Count; i++)
        {
            bool hasEssaApi = false;
            bool hasContacts = false;

            foreach ( var cont in matchContacts)
            {
                // An operator counts as having contacts when its contactmapping equals any contact
                // id.
                if (essaOperatorsList[i].contactmapping == cont.id)
                {
                    hasContacts = true;
                    break;
                }
            }
            
            foreach (var eop in essaDefaultOperators)
            {
                if (essaOperatorsList[i].apiset == eop.apiset)
                {
                    hasEssaApi = true;
                    break;

                }

            }
            // For example, an operator whose apiset matches no default and whose contactmapping
            // matches a contact is kept but suspended.
            if (!hasEssaApi)
            {
                essaOperatorsList[i].enableoperator = "Suspended";
                if (!hasContacts)
                {
                    essaOperatorsList.Remove(essaOperatorsList[i]);
                    // Stepping back is needed because Remove shifts the next item into index i.
                    // Removing index 0 of [A, B] leaves B at 0, and i returns to 0 after the
                    // increment.
                    i--;
                }
            }

        }

        return essaOperatorsList;

    }

}

}
