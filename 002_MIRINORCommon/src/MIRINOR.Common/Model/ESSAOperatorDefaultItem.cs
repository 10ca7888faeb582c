/*
 * Default settings for operators, each linking a TelcoEnum value to an apiset name, a
 * contactmapping number and an enableoperator flag. GetDefaults builds a new list of four entries
 * on every call, in the order M1, Singtel, StarHub and SIMBA, so a caller can change the returned
 * items without affecting later calls.
 */
using System.Collections.Generic;
using MIRINOR.Common.Enums;

// Helper class manage ESSA Operators
namespace MIRINOR.Common.Model
{
    public class ESSAOperatorDefaultItem
    {
        public ESSAOperatorDefaultItem() { }

        /// <summary>
        /// A text flag rather than a bool; every default entry sets it to "Enabled".
        /// </summary>
        public string enableoperator { get; set; }

        /// <summary>
        /// The defaults use 1, 3, 4 and 5.
        /// </summary>
        public long contactmapping { get; set; }
        public string apiset { get; set; }

        public TelcoEnum telcoEnum { get; set; }



        public static List<ESSAOperatorDefaultItem> GetDefaults()
        {
            return new List<ESSAOperatorDefaultItem>()
            {
            new ESSAOperatorDefaultItem
                {
                    apiset = "M1_API_SET",
                    contactmapping = 1,
                    enableoperator = "Enabled",
                    telcoEnum = TelcoEnum.M1
                },
                new ESSAOperatorDefaultItem
                {
                      apiset = "SINGTEL_API_SET",
                    contactmapping = 3,
                    enableoperator = "Enabled",
                    telcoEnum = TelcoEnum.Singtel
                },
                new ESSAOperatorDefaultItem
               {
                    apiset = "STARHUB_API_SET",
                    contactmapping = 4,
                    enableoperator = "Enabled",
                    telcoEnum = TelcoEnum.StarHub
                },
                new ESSAOperatorDefaultItem
                {
                    apiset = "TPG_API_SET",
                    contactmapping = 5,
                    enableoperator = "Enabled",
                    telcoEnum = TelcoEnum.SIMBA
                },
            };
        }
    }
}
