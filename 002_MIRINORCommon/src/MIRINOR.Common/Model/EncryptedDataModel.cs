/*
 * A plain container with two string properties and no behaviour.
 */
using System;

namespace MIRINOR.Common.Model
{
    public class EncryptedDataModel
    {
        public EncryptedDataModel()
        {
        }

        public String yW { get; set; }
        public String jC { get; set; }

    }
}
