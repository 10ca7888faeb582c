/*
 * Describes one hotspot for JSON use. ap, coordinate, range and nearby are marked JsonIgnore, so
 * Newtonsoft.Json neither writes nor reads them. range and nearby therefore have to be set in code
 * after loading.
 */
using Newtonsoft.Json;

namespace MIRINOR.Common.Model 
{
	public class HotspotItem
	{
		#region Constructor
		public HotspotItem() 
		{
		}
		#endregion

		#region Properties
		[JsonIgnore]
		public string ap
		{
			get; set;
		}

		public string sid1
		{
			get; set;
		}

		public string sid2
		{
			get; set;
		}

		public string sid3
		{
			get; set;
		}

		public string sid4
		{
			get; set;
		}

		[JsonIgnore]
		public string coordinate
		{
			// Longitude comes first: lon 103.85 and lat 1.29 give "103.85,1.29". The decimals are
			// formatted with the current culture, so some cultures use a comma as the decimal
			// separator.
			get { return lon + "," + lat; }
		}


		public string description
		{
			get; set;
		}


		public string id
		{
			get; set;
		}

		public decimal lat
		{
			get; set;
		}


		public string location
		{
			get; set;
		}

		public string loctype
		{
			get; set;
		}

		public decimal lon
		{
			get; set;
		}

		public string mac
		{
			get; set;
		}


		public string opname
		{
			get; set;
		}


		public string postcode
		{
			get; set;
		}


		public string address
		{
			get; set;
		}

		[JsonIgnore]
		public double range
		{
			get; set;
		}

        [JsonIgnore]
        public int nearby
        {
            get; set;
        }
	
		#endregion



	}
}
