/*
 * Maps an operator name, compared case-insensitively, to a logo file name and to that operator's
 * terms-and-conditions address.
 */
using System;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;
using Newtonsoft.Json;

namespace MIRINOR.Common.Manager
{
    public class TelcoManager
    {
		public static String GetOperatorLogoImageName(String operatorName, String prefix = "icons"){
			String ipPrefix = prefix;
			// A non-empty prefix is joined with the platform separator, so the default gives
			// icons, then the separator, then the file name, while an empty prefix returns the
			// bare name.
			if( ipPrefix != "" ){ ipPrefix = ipPrefix + FileNativeHelper.GetSeperator(); }
			// Operators not listed below fall back to this generic badge image.
			var imageName = "ic_badge_medal1.png";
			switch( operatorName.ToLower() ){
				case "singtel" : 
					imageName = "ic_singtel.png";
					break;
				case "m1" : 
					imageName = "ic_m1.png";
					break;
				case "starhub" : 
					imageName = "ic_starhub.png";
					break;
				case "y5zone" : 
					imageName = "ic_y5.png";
					break;
			}
			return ipPrefix + imageName;
		}
		public static String GetOperatorTOCUri( String operatorName ){
			switch( operatorName.ToLower() ){
				case "singtel" : 
					return "https://www.singtel.com/personal/i/internet/broadband-on-the-go/wireless-sg";
				case "m1" : 
					return "http://www.m1.com.sg/personal/termsandconditions";
				case "starhub" : 
					return "http://www.starhub.com/about-us/legal-notices-and-terms/terms-and-conditions/consumer/wireless-sg.html";
				case "y5zone" : 
					return "http://wirelesssg.y5zone.sg/terms-conditions";
				default :
					// Callers get an empty string for any name outside the four cases.
					return "";
			}
		}
	}
}
