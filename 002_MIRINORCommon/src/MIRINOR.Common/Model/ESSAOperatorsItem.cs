// Helper class manage ESSA Operators
namespace MIRINOR.Common.Model
{
    /// <summary>
    /// Operator record with the apiset, contactmapping and enableoperator fields of
    /// ESSAOperatorDefaultItem plus id, operatorname and orderid; UpdateModel carries a list of
    /// these.
    /// </summary>
    public class ESSAOperatorsItem
    {
        public ESSAOperatorsItem() { }

        public long id { get; set; }
        public string operatorname { get; set; }
        public string enableoperator { get; set; }

        public long contactmapping { get; set; }

        public int orderid { get; set; }
		
		public string apiset { get; set; }
    }
}
