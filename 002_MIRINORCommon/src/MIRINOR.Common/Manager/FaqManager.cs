/*
 * Loads FAQ items once from Content/faq.json, decrypting when encrypt-all is on, or takes them
 * from SetFaqs. It then answers lookups from that static list. A category list and a
 * category-to-questions dictionary are derived lazily and cached; SetFaqs clears both. A text
 * search collects the matching items into a FaqSearchBundle, which offers the same category
 * groupings over just those matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;

namespace MIRINOR.Common.Manager
{
	/// <summary>
	/// Holds the items matched by one search and derives category and question groupings from only
	/// those items.
	/// </summary>
	public class FaqSearchBundle {

		public void addFaq(FaqItem f) {
			this.matchFaq.Add(f);
		}

		public List<string> GetCategories()
		{
			List<String> output = (from x in this.matchFaq select x.category).Distinct().ToList();
			return output;
		}

		public List<string> GetSubCategories(string category)
		{
			// Returns the questions of one category, keeping duplicates.
			List<String> output = (from x in this.matchFaq.FindAll(x => x.category == category) select x.question).ToList(); 
			return output;
		}

		public Dictionary<string, List<string>> GetCategoryGroups()
		{
			List<string> categories = this.GetCategories();
			Dictionary<string, List<string>> _catdict = new Dictionary<string, List<string>>();
			foreach (string category in categories)
			{
				// Categories come from Distinct, so Add never meets a duplicate key.
				_catdict.Add(category, GetSubCategories(category));
			}
			return _catdict;
		}

		public List<FaqItem> matchFaq = new List<FaqItem>();

	}

	public class FaqManager
	{

		private static List<FaqItem> faqList = null;
		private static List<string> categories = null;
		private static Dictionary<string, List<string>> catdict = null;


		/// <summary>
		/// Clears the derived caches so they are rebuilt from the new list. A null list makes the
		/// next call reload the file.
		/// </summary>
		public static void SetFaqs(List<FaqItem> faqs)
		{
			FaqManager.faqList = faqs;
			categories = null;
			catdict = null;
		}

		private static void CreateEmptyFaq()
		{
			faqList = new List<FaqItem>();
		}

		private static void InitFaq()
		{
			if (faqList != null)
				return;

			string fileName = "Content/faq.json";
			string filePath = Path.Combine(FileNativeHelper.GetBasePath(), fileName);
			// A missing file yields an empty list, so lookups find nothing instead of throwing.
			if (!File.Exists(filePath))
			{
				CreateEmptyFaq();
				return;
				
			}
			using (StreamReader file = new StreamReader(filePath))
			{
				if (UpgradeManager.GetIsEncryptAll())
                {
					string decryptedString = SecurityHelper.Instance.DeCrypt(file.ReadToEnd());
					faqList = JsonConvert.DeserializeObject<List<FaqItem>>(decryptedString);
					return;
                }
				faqList = JsonConvert.DeserializeObject<List<FaqItem>>(file.ReadToEnd());
			}
		}

		public static List<FaqItem> GetFaq()
		{
			if (faqList == null)
			{
				InitFaq();
			}
			return faqList;
		}

		public static List<string> GetCategories()
		{
			if (categories == null)
			{
				InitCategories();
			}
			return categories;
		}

		/// <summary>
		/// InitCategories is called here for its side effect of loading faqList. Matching is a
		/// trimmed, lowercased substring test, so an empty text matches every item. A null text
		/// throws.
		/// </summary>
		public static FaqSearchBundle GetCategoriesBySearch(string text)
		{
			if (categories == null)
			{
				InitCategories();
			}

			String words = text.Trim().ToLower();
			FaqSearchBundle catbundle = new FaqSearchBundle();
			foreach (FaqItem f in faqList) {
				if (f.category.ToLower().Contains(words) || f.question.ToLower().Contains(words) || f.answer.ToLower().Contains(words))
				{
					catbundle.addFaq(f);
				}
			}
			return catbundle;
		}

		/// <summary>
		/// Built once and cached until SetFaqs clears it.
		/// </summary>
		public static Dictionary<string, List<string>> GetCategoryGroups()
		{
			if (catdict == null)
			{
				InitCategories();
				catdict = new Dictionary<string, List<string>>();
				foreach (string category in categories)
				{
					catdict.Add(category, GetSubCategories(category));
				}
			}
			return catdict;
		}

		public static List<string> GetSubCategories(string category)
		{
			if (faqList == null)
			{
				InitFaq();
			}
			List<String> output = (from x in faqList.FindAll(
				x => x.category == category) select x.question).ToList();
			return output;
		}

		/// <summary>
		/// First throws InvalidOperationException when no question matches exactly; with
		/// duplicates, the earliest match is returned.
		/// </summary>
		public static FaqItem GetByQuestion(String question)
		{
			if (faqList == null)
			{
				InitFaq();
			}
			FaqItem output = (from x in faqList.FindAll(
				x => x.question == question) select x).First<FaqItem>();
			return output;
		}

		private static void InitCategories()
		{
			if (faqList == null)
			{
				InitFaq();
			}
			categories = (from x in faqList select x.category).Distinct().ToList();
			return;
		}

		public static string GetAnswer(string cat, string question)
		{
			if (faqList == null)
			{
				InitFaq();
			}
			// Category and question must both match; otherwise the method returns "".
			FaqItem faq = faqList.Find(x => x.category == cat && x.question == question);
            if (faq != null)
            {
				return faq.answer;
            }
			return "";
		}

	}
}
