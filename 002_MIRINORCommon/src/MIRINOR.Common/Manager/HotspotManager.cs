/*
 * Keeps a static list of hotspots loaded from Content/hotspot.json, with three modes: encrypt-all
 * decryption, the other decryption, or plain JSON. A missing file gives empty lists. After a file
 * load, each hotspot is tagged with how many hotspots share its exact coordinates. Hotspots with
 * identical location fields are merged into groups, and the public lookups read those groups. Text
 * search and exact-coordinate lookup scan the groups. Nearby search computes distances, widens the
 * radius step by step, and caches the result until the position moves more than distanceoffset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;

namespace MIRINOR.Common.Manager
{
	public class HotspotManager
    {
		public static List<HotspotItem> hotspots;
		public static List<HotspotGroupItem> groups = null;
		/// <summary>
		/// A move of at most this many kilometres from savedlat and savedlng keeps the cached
		/// neargroups.
		/// </summary>
		public static double distanceoffset = 0.2; // 0.2 km
		public static List<HotspotGroupItem> neargroups = null; // will be From closes to farthest
		/// <summary>
		/// Set by CheckRecompute. Until then, GetLastNearbyHotspotGroups returns every group.
		/// </summary>
		public static bool hasRange = false;
		/// <summary>
		/// The position neargroups was computed for; it is reset to 0,0 by SetHotspots.
		/// </summary>
		private static double savedlat;
		private static double savedlng;

		public static void SetHotspots(List<HotspotItem> newlist)
		{
			hotspots = newlist;
			// Clearing groups and neargroups makes the next call rebuild them from the new list.
			groups = null;
			neargroups = null;
			savedlat = 0.0;
			savedlng = 0.0;
		}


		private static void CreateEmptyHotspot()
		{
			hotspots = new List<HotspotItem>();
			groups = new List<HotspotGroupItem>();
		}

		private static void InitHotspots()
		{
			if (hotspots == null)
			{
				string fileName = "Content" + FileNativeHelper.GetSeperator() + "hotspot.json";
				string filePath = Path.Combine(FileNativeHelper.GetBasePath(), fileName);
				if (!File.Exists(filePath))
				{
					CreateEmptyHotspot();
					return;
				}
				using (StreamReader file = new StreamReader(filePath))
				{
					if(UpgradeManager.GetIsEncryptAll())
                    {
						string decryptedString = SecurityHelper.Instance.DeCrypt(file.ReadToEnd());
						hotspots = JsonConvert.DeserializeObject<List<HotspotItem>>(decryptedString);
                    } 
					else if (UpgradeManager.GetEncrypted())
                    {
						string decryptedString = SecurityHelper.Instance.Decrypt(file.ReadToEnd());
						hotspots = JsonConvert.DeserializeObject<List<HotspotItem>>(decryptedString);
                    } else
                    {
						hotspots = JsonConvert.DeserializeObject<List<HotspotItem>>(file.ReadToEnd());
					}


					
				}

				// Runs only after a file load, not for a list passed to SetHotspots.
				ComputeNearby();


			}
			if (groups == null)
			{
				PrepareGroups();
			}
		}

		private static void ComputeNearby()
        {
			Dictionary<string, int> matchIdx = new Dictionary<string, int>();
			foreach (HotspotItem h in hotspots)
            {
				// The key is built from the string forms of the coordinates, so only exact matches
				// count.
				string position = h.lat.ToString() + "-" + h.lon.ToString();
				if (matchIdx.ContainsKey(position))
				{
					matchIdx[position] += 1;
				} else
                {
					matchIdx.Add(position, 1);
                }
             
            }
			foreach (HotspotItem h in hotspots)
			{
				string position = h.lat.ToString() + "-" + h.lon.ToString();
				// For example, three hotspots at the same coordinates each get nearby 3, and a
				// lone hotspot gets 1.
				h.nearby = matchIdx[position];
			}
		}

		private static void PrepareGroups()
		{
			groups = new List<HotspotGroupItem>();

			foreach (HotspotItem h in hotspots)
			{
                // Null becomes "" before comparing, so null and empty postcodes share a group and
                // search can call Contains on postcode.
                if (h.postcode == null)
                {
					h.postcode = "";
				}
				bool matchFound = false;
				foreach (HotspotGroupItem g in groups)
				{
					// A group takes a hotspot only when all eight fields are equal. Each hotspot
					// is checked against every existing group.
					if (g.lat == h.lat && g.lon == h.lon && g.location == h.location 
						&& g.loctype == h.loctype && g.address == h.address && g.description == h.description
						&& g.opname == h.opname && g.postcode == h.postcode)
					{
						g.items.Add(h);
						g.count++;
						matchFound = true;
						break;
					}
				}
				if (!matchFound)
				{
					HotspotGroupItem g = new HotspotGroupItem()
					{
						lat = h.lat,
						lon = h.lon,
						location = h.location,
						address = h.address,
						description = h.description,
						loctype = h.loctype,
						opname = h.opname,
						postcode = h.postcode,
						count = 1,
						items = new List<HotspotItem>()
					};
                        if (g.postcode == null)
                        {
							g.postcode = "";
						}
						g.items.Add(h);
                        
					groups.Add(g);
				}
			}
		}

		public static List<HotspotGroupItem> GetHotspotGroupsBySearch(string searchterm, bool advance = false)
		{
			InitHotspots();
			List<HotspotGroupItem> matches = new List<HotspotGroupItem>();
			searchterm = searchterm.ToLower();
			// An empty term returns no matches. Address and location are lowercased, but postcode
			// is compared as stored. advance also matches loctype.
			if (!string.IsNullOrEmpty(searchterm))
			{
				foreach (HotspotGroupItem g in groups)
				{
					if (g.address.ToLower().Contains(searchterm) || g.location.ToLower().Contains(searchterm)  || g.postcode.Contains(searchterm))
					{
						matches.Add(g);
					} else if (advance && g.loctype.ToLower().Contains(searchterm) )
                    {
						matches.Add(g);
					}
				}
			}
			return matches;
		}

		public static List<HotspotGroupItem> GetAdHocGroups(decimal lat, decimal lng)
        {
			InitHotspots();
			List<HotspotGroupItem> matches = new List<HotspotGroupItem>();
			foreach (HotspotGroupItem g in groups)
            {
				// Uses exact decimal equality with the group coordinates.
				if (g.lat == lat && g.lon == lng)
                {
					matches.Add(g);
                }
            }
			return matches;
        }

		// full list
		public static List<HotspotItem> GetHotspots()
		{
			InitHotspots();
			return hotspots;
		}
		public static List<HotspotGroupItem> GetHotspotGroups()
		{
			InitHotspots();
			return groups;
		}

		// will override neargroups
		public static bool CheckRecompute(double lat, double lng)
        {
			hasRange = true;
			// For example, a new point 0.15 km from the saved one returns false. The saved point
			// does not move, so drift is measured from it. A point 0.3 km away clears the cache
			// and returns true.
			if (savedlat == lat && savedlng == lng)
          {
				return false;
          }
			double moved = LocationHelper.distance(savedlat, savedlng, lat, lng, 'K');
			// A result of -1 fails this test and forces a recompute.
			if (moved != -1 && moved <= distanceoffset)
			{
				return false;
			}
			neargroups = null;
			savedlat = lat;
			savedlng = lng;

			return true;

		}

		public static List<HotspotGroupItem> GetLastNearbyHotspotGroups()
        {
            if (hasRange)
            {
				return GetNearbyHotspotGroups(savedlat, savedlng);
            } 
            else // return all
            {
				InitHotspots();
				return groups;
            }
        }

		/// <summary>
		/// Relies on range values already set by GetNearbyHotspotGroups and on neargroups already
		/// existing; it appends groups within km.
		/// </summary>
		private static void GetNearbyHotspotGroupsByDistance(int km)
        {
			InitHotspots();

			foreach (HotspotGroupItem g in groups)
            {
                if (g.range <= km && g.range != -1)
                {
					neargroups.Add(g);
				}
			}

		}

		public static List<HotspotGroupItem> GetNearbyHotspotGroups(double lat, double lon)
        {
			InitHotspots();
			CheckRecompute(lat, lon);

			// When the cache is kept, the ranges and the list still refer to the saved position.
			if (neargroups != null)
				return neargroups;

			neargroups = new List<HotspotGroupItem>();
			foreach(HotspotGroupItem g in groups)
            {

				// Every group's range is updated, including groups that are not added.
				g.range = LocationHelper.distance(lat, lon, (double)g.lat, (double)g.lon, 'K');

				if (g.range <= 1 && g.range != -1)
				{
					neargroups.Add(g);
				}

			}
			// increasing search radius but only if not found, and will break when search to 5km
			if (neargroups.Count == 0)
            {
                // Stops at the first radius from 2 to 5 km that finds anything, so duplicates
                // cannot build up. Beyond 5 km the list stays empty and is cached.
                for (int s = 2; s <= 5; s++)
                {
					GetNearbyHotspotGroupsByDistance(s);
					if (neargroups.Count > 0)
						break;

                }
                
            }

			// Nearest first; the caller receives the cached list itself.
			neargroups.Sort(delegate (HotspotGroupItem x, HotspotGroupItem y)
			{
				return x.range.CompareTo(y.range);
			});

			return neargroups;
		}

		public static string GetDistance(double dist)
        {
            // Zero or negative gives "". For example, 0.4567 gives "456 m away", and 2.34567 gives
            // 2345 / 1000 = "2.345 km away".
            if (dist >= 0)
            {
				if (dist == 0)
                {
					return "";
                }
                if (dist < 1)
                {
					return ((int)(dist * 1000)).ToString() + " m away";
				} else {
					return ((int)(dist * 1000) / (double)1000).ToString() + " km away";
				}


			}
			return "";
        }


	}
}
