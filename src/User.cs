/*
 * Holds one player's progress in memory: name, XP, item counts, scores, equipped items, timer
 * start times, notification IDs and per-map play records. Game code changes it through the Add and
 * Set methods, which raise the On* callbacks. MapStarted and MapComplete update the nested MapInfo
 * records, and these records drive the unlock, star and difficulty queries. Timer queries compare
 * stored start times with TimeController.Instance.NowSec(), and setting a start time calls
 * UserController.Instance.Save(). Save flattens each dictionary into parallel key and value lists,
 * and LoadSave rebuilds them by the same key names, so the two must change together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

namespace IXROVAN
{
    /// <summary>
    /// Missing entries come back as sentinel values instead of exceptions: -1 for scores and items,
    /// -666 for timers, and an empty string for notifications and equipped items.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Within this class only LoadSave writes it, setting it to the MapID returned by
        /// GetLastMapStarted.
        /// </summary>
        public int CurrentMap;
        string _name;
        /// <summary>
        /// Holds one record per map ID, found by linear search in GetMapFromID; apart from
        /// LoadSave, only MapStarted adds entries.
        /// </summary>
        List<MapInfo> mapsPlayed;
        Dictionary<string, int> scores;
        Dictionary<string, int> inventory;
        /// <summary>
        /// Maps an equip location such as "Hero" to an item ID, so each location holds one item,
        /// but one item may appear under several locations.
        /// </summary>
        Dictionary<string, string> inventory_equiped;

        Dictionary<string, string> notifications;
        /// <summary>
        /// Maps a timer name to its start time, in the units returned by
        /// TimeController.Instance.NowSec().
        /// </summary>
        Dictionary<string, double> timers;
        /// <summary>
        /// Maps a timer name to its duration; Save does not write this dictionary and LoadSave does
        /// not read it, so durations must be set again after a load.
        /// </summary>
        Dictionary<string, double> TimerTotalTime;

        int _xp;

        /// <summary>
        /// Callbacks are invoked synchronously after the value has changed; OnXPEarned receives the
        /// amount added and the new total.
        /// </summary>
        public Action<int, int> OnXPEarned;
        /// <summary>
        /// Item and score callbacks receive the key, the amount added and the resulting total.
        /// </summary>
        public Action<string, int, int> OnItemAdded;
        public Action<string, int, int> OnScoreAdded;
        public Action<int> OnMapStarted;
        public Action<int, bool> OnMapComplete;

        [System.Serializable]
        public class MapInfo
        {
            public int MapID;
            public double LastDatePlayed;
            public double FirstDatePlayed;
            public int TimesStarted;
            public int TimesCompleted;
            public int BestScore;
            /// <summary>
            /// Holds whole seconds from the last start to a victory; 0 means no time has been
            /// recorded yet.
            /// </summary>
            public int BestTime;
            /// <summary>
            /// -1 means no winning completion yet; MapComplete raises it, and GetTopDifficulty and
            /// GetTotalStars treat negative values as absent.
            /// </summary>
            public int TopDifficulty = -1;

            public MapInfo(int ID)
            {
                MapID = ID;
            }

            /// <summary>
            /// The key names here must match those read in LoadSave below.
            /// </summary>
            public SimpleJSON.JSONObject Save()
            {
                JSONObject mapObject = new JSONObject();

                mapObject.Add("MapID", MapID);
                mapObject.Add("LastDatePlayed", LastDatePlayed);
                mapObject.Add("FirstDatePlayed", FirstDatePlayed);
                mapObject.Add("TimesStarted", TimesStarted);

                mapObject.Add("TimesCompleted", TimesCompleted);
                mapObject.Add("BestScore", BestScore);
                mapObject.Add("BestTime", BestTime);
                mapObject.Add("TopDifficulty", TopDifficulty);

                return mapObject;
            }

            /// <summary>
            /// Overwrites every field, including MapID, so the ID passed to the constructor does
            /// not survive a load.
            /// </summary>
            public void LoadSave(SimpleJSON.JSONObject jsonObject)
            {
                MapID = jsonObject["MapID"].AsInt;
                LastDatePlayed = jsonObject["LastDatePlayed"].AsDouble;
                FirstDatePlayed = jsonObject["FirstDatePlayed"].AsDouble;
                TimesStarted = jsonObject["TimesStarted"].AsInt;

                TimesCompleted = jsonObject["TimesCompleted"].AsInt;
                BestScore = jsonObject["BestScore"].AsInt;
                BestTime = jsonObject["BestTime"].AsInt;
                TopDifficulty = jsonObject["TopDifficulty"].AsInt;
            }
        }

        public string Name { get { return _name; } set { _name = value; } }
        public int XP { get { return _xp; } set { _xp = value; } }
        /// <summary>
        /// Recomputed on each read, so setting XP directly also changes Level but raises no
        /// OnXPEarned.
        /// </summary>
        public int Level { get { return GetLevelFromXP(XP); } }
        public Dictionary<string, int> Inventory { get { return inventory; } }

        public User(string Name, int nXP = 0)
        {
            _name = Name;
            _xp = nXP;
            scores = new Dictionary<string, int>();
            inventory = new Dictionary<string, int>();
            notifications = new Dictionary<string, string>();
            inventory_equiped = new Dictionary<string, string>();

            timers = new Dictionary<string, double>();
            TimerTotalTime = new Dictionary<string, double>();

            mapsPlayed = new List<MapInfo>();
        }

        /// <summary>
        /// Returns -1 for an unknown type, so a stored score of -1 cannot be told apart from a
        /// missing one.
        /// </summary>
        public int GetScoreAmount(string type = "campaign")
        {
            int val;
            if (scores.TryGetValue(type, out val))
            {
                return val;
            }
            return -1;
        }   

        /// <summary>
        /// Overwrites or creates the entry without raising OnScoreAdded.
        /// </summary>
        public void SetScoreAmount(int newvalue, string type = "campaign")
        {
            int val;
            if (scores.TryGetValue(type, out val))
            {
                scores[type] = newvalue;
            }
            else
            {
                scores.Add(type, newvalue);
            }
        }

        /// <summary>
        /// Returns the new total. Example: a stored 40 plus 15 stores 55 and raises
        /// OnScoreAdded(type, 15, 55); with no entry, 15 is stored as is and the callback receives
        /// (type, 15, 15).
        /// </summary>
        public int AddScoreAmount(int newvalue, string type = "campaign")
        {
            int val;
            if (scores.TryGetValue(type, out val))
            {
                scores[type] += newvalue;
                if (OnScoreAdded != null)
                {
                    OnScoreAdded(type, newvalue, scores[type]);
                }
                return scores[type];
            }
            else
            {
                // The first add goes through SetScoreAmount, so the total starts from 0 and not
                // from the -1 that GetScoreAmount reports for a missing key.
                SetScoreAmount(newvalue, type);
                if (OnScoreAdded != null)
                {
                    OnScoreAdded(type, newvalue, newvalue);
                }
                return newvalue;
            }
        }

        public int GetItemAmount(string type = "i_coins")
        {
            int val;
            if (inventory.TryGetValue(type, out val))
            {
                return val;
            }
            return -1;
        }

        public void SetItemAmount(int newvalue, string type = "i_coins")
        {
            int val;
            if (inventory.TryGetValue(type, out val))
            {
                inventory[type] = newvalue;
            }
            else
            {
                inventory.Add(type, newvalue);
            }
        }

        /// <summary>
        /// A negative amount subtracts, and nothing here clamps at zero, so a count can drop below
        /// 0.
        /// </summary>
        public int AddItemAmount(int newvalue, string type = "i_coins")
        {
            int val;
            if (inventory.TryGetValue(type, out val))
            {
                inventory[type] += newvalue;
                if (OnItemAdded != null)
                {
                    OnItemAdded(type, newvalue, inventory[type]);
                }
                
                return inventory[type];
            }
            else
            {
                SetItemAmount(newvalue, type);

                if (OnItemAdded != null)
                {
                    OnItemAdded(type, newvalue, newvalue);
                }

                return newvalue;
            }
        }

        /// <summary>
        /// Deletes the whole entry instead of zeroing it, so GetItemAmount returns -1 afterwards.
        /// </summary>
        public void RemoveItem(string id)
        {
            if (inventory.ContainsKey(id))
            {
                inventory.Remove(id);
            }
        }

        public void LogInventory()
        {
            foreach (KeyValuePair<string, int> info in inventory)
            {
                Debug.Log(info.Key + ": " + info.Value.ToString());
            }
        }

        public void SetEquippedItem(string ItemID, string EquipLocation = "Hero")
        {
            if (inventory_equiped == null)
            {
                return;
            }
            // Assigning by index replaces whatever item that location already held.
            inventory_equiped[EquipLocation] = ItemID;
        }

        public string GetEquippedItem(string EquipLocation = "Hero")
        {
            string val;
            if (inventory_equiped.TryGetValue(EquipLocation, out val))
            {
                return val;
            }
            return "";
        }

        /// <summary>
        /// True if the item sits in any equip location; the lookup scans all values instead of
        /// using a key.
        /// </summary>
        public bool IsItemEquipped(string ItemID)
        {
            return inventory_equiped.ContainsValue(ItemID);
        }

        //Timers
        public void SetTimerTotalTime(string timername, double totaltime)
        {
            // Recreates the dictionary when it is null, then overwrites any earlier duration for
            // that name.
            if (TimerTotalTime == null)
            {
                TimerTotalTime = new Dictionary<string, double>();
            }
            TimerTotalTime[timername] = totaltime;
        }

        /// <summary>
        /// Returns -666 when no duration was set; GetTimerTimeRemaining(string) relies on this
        /// sentinel.
        /// </summary>
        public double GetTimerTotalTime(string type = "dailygift")
        {
            double val;
            if (TimerTotalTime.TryGetValue(type, out val))
            {
                return val;
            }
            return -666;
        }

        /// <summary>
        /// Does not check for a missing timer, so the -666 start time would be subtracted like a
        /// real one; call TimerExists first.
        /// </summary>
        public double GetTimerTimeEllapsed(string type = "dailygift")
        {
            return TimeController.Instance.NowSec() - GetTimerStartDate(type);
        }

        /// <summary>
        /// A call with only a name binds here and not to the two-parameter overload, because C#
        /// prefers the candidate that needs no default filled in. A missing duration logs a warning
        /// and returns -666.
        /// </summary>
        public double GetTimerTimeRemaining(string type = "dailygift")
        {
            double Totaltime = GetTimerTotalTime(type);
            if (Totaltime == -666)
            {
                Debug.LogWarning("NO TIMER FOUND WITH NAME " + type);
                return -666;
            }
            return GetTimerTimeRemaining(type, Totaltime);
        }

        /// <summary>
        /// Remaining time is TotalTime - (now - start). Example: a start of 1000, a current time of
        /// 1300 and a TotalTime of 3600 give 3300. The result goes negative once the timer has run
        /// out, and -666 is returned when the timer has no start time.
        /// </summary>
        public double GetTimerTimeRemaining(string type = "dailygift", double TotalTime = 3600 )
        {
            double val = GetTimerStartDate(type);
            if (val == -666)
            {
                return -666;
            }
            double elapsed = TimeController.Instance.NowSec() - val;
            return TotalTime - elapsed;
        }

        public bool TimerExists(string name)
        {
            return timers.ContainsKey(name);
        }

        public double GetTimerStartDate(string type = "dailygift")
        {
            double val;
            if (timers.TryGetValue(type, out val))
            {
                return val;
            }
            return -666;
        }

        /// <summary>
        /// Stamps the timer with the current time, so calling this on an existing timer restarts
        /// it.
        /// </summary>
        public void SetTimerStartDate(string type = "dailygift")
        {
            SetTimerStartDate(TimeController.Instance.NowSec(), type);
        }

        public void SetTimerStartDate(double newvalue, string type = "dailygift")
        {
            double val;
            if (timers.TryGetValue(type, out val))
            {
                timers[type] = newvalue;
            }
            else
            {
                timers.Add(type, newvalue);
            }
            // Every start-time change calls UserController.Instance.Save(), once per call.
            UserController.Instance.Save();
        }

        public void LogTimers()
        {
            foreach (KeyValuePair<string, double> info in timers)
            {
                Debug.Log(info.Key + ": " + info.Value.ToString());
            }
        }

        public void RemoveNotification(string name)
        {
            // An empty name returns early; an absent name is ignored, because Dictionary.Remove
            // then just returns false.
            if (name == "")
            {
                return;
            }
            notifications.Remove(name);
        }

        public bool IsNotificationSet(string name)
        {
            return notifications.ContainsKey(name);
        }

        /// <summary>
        /// Gives the same result as a key lookup but scans the entries; returns an empty string
        /// when the name is absent.
        /// </summary>
        public string GetNotificationID(string name)
        {
            foreach (KeyValuePair<string, string> info in notifications)
            {
                if (info.Key == name)
                {
                    return info.Value;
                }
            }
            return "";
        }

        /// <summary>
        /// Looks up a name by its ID. If several names share an ID, the first one in the
        /// dictionary's enumeration order is returned; an empty string means no match.
        /// </summary>
        public string GetNotificationFromID(string id)
        {
            foreach (KeyValuePair<string, string> info in notifications)
            {
                if (info.Value == id)
                {
                    return info.Key;
                }
            }
            return "";
        }

        public void SetNotificationID(string name, string id)
        {
            string val;
            if (notifications.TryGetValue(name, out val))
            {
                notifications[name] = id;
            }
            else
            {
                notifications.Add(name, id);
            }
        }

        public void LogNotifications()
        {
            foreach (KeyValuePair<string, string> info in notifications)
            {
                Debug.Log(info.Key + ": " + info.Value);
            }
        }

        /// <summary>
        /// Returns null for a map that was never started, which IsMapLocked and the star methods
        /// treat as not played.
        /// </summary>
        public MapInfo GetMapFromID(int ID)
        {
            for (int i = 0; i < mapsPlayed.Count; i++)
            {
                if (mapsPlayed[i].MapID == ID)
                {
                    return mapsPlayed[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The first record sets LastDate while Index stays 0, and a later record replaces it only
        /// when strictly later, so on a tie the earlier entry is kept. With an empty list, Index 0
        /// is not below Count 0, so the method returns null.
        /// </summary>
        public MapInfo GetLastMapStarted()
        {
            double LastDate = 0;
            int Index = 0;
            for (int i = 0; i < mapsPlayed.Count; i++)
            {
                if (LastDate == 0)
                {
                    LastDate = mapsPlayed[i].LastDatePlayed;
                }
                else if (mapsPlayed[i].LastDatePlayed > LastDate)
                {
                    Index = i;
                    LastDate = mapsPlayed[i].LastDatePlayed;
                }
            }

            if (Index < mapsPlayed.Count)
            {
                return mapsPlayed[Index];
            }
            return null;
        }

        public void MapStarted(int id)
        {
            // The callback fires before the record is created or updated, so a handler that reads
            // GetMapFromID(id) sees the previous state.
            if (OnMapStarted != null)
            {
                OnMapStarted(id);
            }

            MapInfo map = GetMapFromID(id);
            if (map == null)
            {
                map = new MapInfo(id);
                mapsPlayed.Add(map);
            }
            // FirstDatePlayed uses 0 to mean unset, so it is stamped only on the first start.
            if (map.FirstDatePlayed == 0)
            {
                map.FirstDatePlayed = TimeController.Instance.NowSec();
            }
            // This marks the start of the current attempt, and MapComplete measures the run time
            // from it.
            map.LastDatePlayed = TimeController.Instance.NowSec();
            map.TimesStarted ++;
        }

        /// <summary>
        /// The callback fires for wins and losses, but only a victory updates the record. A victory
        /// on a map that was never started logs a warning and changes nothing.
        /// </summary>
        public void MapComplete(int id, bool bVictory, int Difficulty = 0)
        {
            if (OnMapComplete != null)
            {
                OnMapComplete(id, bVictory);
            }

            if (!bVictory)
            {
                return;
            }

            MapInfo map = GetMapFromID(id);
            if (map == null)
            {
                Debug.LogWarning("Map Completed NOT FOUND!");
                return;
            }

            // Elapsed seconds since the last MapStarted. Example: a start at 1000 and a win at
            // 1125 give 125, which replaces a BestTime of 140 or of 0; the value is truncated to
            // an int.
            double CompletedTime = System.TimeSpan.FromSeconds(TimeController.Instance.NowSec() - map.LastDatePlayed).TotalSeconds;

            if (CompletedTime < map.BestTime || map.BestTime == 0)
            {
                map.BestTime = (int)CompletedTime;
            }

            map.TimesCompleted ++;
            // TopDifficulty starts at -1, so any non-negative Difficulty, including the default 0,
            // is recorded on the first win.
            if (Difficulty > map.TopDifficulty)
            {
                map.TopDifficulty = Difficulty;
            }
        }

        /// <summary>
        /// Scans IDs 0 to 999 and returns the ID before the first locked one, floored at 0; if no
        /// ID in that range is locked, the result is 0. Example: map 0 started, map 1 started and
        /// won, nothing else: IDs 0 to 2 are open and 3 is locked, so the result is 2.
        /// </summary>
        public int GetLastUnlockedMap()
        {
            int Total = 0;

            for (int i = 0; i < 1000; i ++)
            {
                if (IsMapLocked(i))
                {
                    Total = i - 1;
                    if (Total < 0)
                    {
                        Total = 0;
                    }
                    return Total;
                }
            }
            return Total;
        }

        /// <summary>
        /// A map is open if it has a record, if the previous ID was won at least once, or if its ID
        /// is 0 or below; it is locked only when all three checks fail.
        /// </summary>
        public bool IsMapLocked(int ID)
        {
            MapInfo thisMap = GetMapFromID(ID);
            if (thisMap != null)
            {
                return false;
            }

            MapInfo LastMap = GetMapFromID(ID - 1);

            if (LastMap != null && LastMap.TimesCompleted > 0)
            {
                return false;
            }

            if (ID <= 0)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Any completion earns the full 3 stars; otherwise the result is 0, including when the map
        /// has no record.
        /// </summary>
        public int GetStars(int ID)
        {
            MapInfo thisMap = GetMapFromID(ID);
            int Stars = 0;

            if (thisMap != null && thisMap.TimesCompleted > 0)
            {
                Stars = 3;
            }
            return Stars;
        }

        /// <summary>
        /// Returns TopDifficulty plus one, so difficulty 0 reads as 1. A record with no win returns
        /// -1, and an unknown map returns 0.
        /// </summary>
        public int GetTopDifficulty(int ID)
        {
            MapInfo thisMap = GetMapFromID(ID);
            int MapDifficulty = 0;

            if (thisMap != null)
            {
                MapDifficulty = thisMap.TopDifficulty;
                if (MapDifficulty >= 0)
                {
                    MapDifficulty ++;
                }
            }

            return MapDifficulty;
        }

        /// <summary>
        /// Adds TopDifficulty + 1 for each won map. Example: top difficulties of 0, 2 and -1 give 1
        /// + 3 + 0 = 4.
        /// </summary>
        public int GetTotalStars()
        {
            int Total = 0;
            for (int i = 0; i < mapsPlayed.Count; i++)
            {
                int MapDifficulty = mapsPlayed[i].TopDifficulty;
                if (MapDifficulty >= 0)
                {
                    MapDifficulty ++;
                    Total += MapDifficulty;
                }
            }
            return Total;
        }

        /// <summary>
        /// Counts maps won at least once, not the total number of completions.
        /// </summary>
        public int GetTotalMapsCompleted()
        {
            int Total = 0;
            for (int i = 0; i < mapsPlayed.Count; i++)
            {
                if (mapsPlayed[i].TimesCompleted > 0)
                {
                    Total ++;
                }
            }
            return Total;
        }

        public void AddXP(int amount)
        {
            _xp += amount;
            if(OnXPEarned != null)
            {
                OnXPEarned(amount, _xp);
            }
        }
        /// <summary>
        /// Inverse of GetXPForLevel: level = floor((xp / 1500)^(1 / 1.35)) + 1. Example: 0 XP gives
        /// level 1; 1500 XP gives 1^(1/1.35) = 1, so level 2.
        /// </summary>
        public int GetLevelFromXP(int totalxp)
        {
            float Difficulty = 1500;
            float Exponent = 1.35f;
            return Mathf.FloorToInt(Mathf.Pow(totalxp / Difficulty, 1 / Exponent)) + 1;
        }

        /// <summary>
        /// Returns the XP at which level lvl + 1 begins, ceil(lvl^1.35 * 1500): 0 gives 0 and 1
        /// gives 1500. Negative levels return 0. Both constants must match those in GetLevelFromXP.
        /// </summary>
        public int GetXPForLevel(int lvl)
        {
            if (lvl < 0)
            {
                return 0;
            }
            float Difficulty = 1500;
            float Exponent = 1.35f;            
            return Mathf.CeilToInt(Mathf.Pow(lvl, Exponent) * Difficulty);
        }

        /// <summary>
        /// Returns the fraction of the current level already earned, clamped to 0..1. Example: 750
        /// XP is level 1, which spans GetXPForLevel(0) = 0 to GetXPForLevel(1) = 1500, so the
        /// result is 0.5.
        /// </summary>
        public float GetLevelPercent(int currentXP)
        {
            int currentLvl = GetLevelFromXP(currentXP);
            float currentLvlXP = GetXPForLevel(currentLvl - 1);
            float nextLvlXP = GetXPForLevel(currentLvl) - currentLvlXP;

            return Mathf.Clamp((currentXP - currentLvlXP) / nextLvlXP , 0 , 1);
        }

        #region SAVING
        public void LoadSave(SimpleJSON.JSONNode jsonObject)
        {
            // A null node leaves the user unchanged. Each dictionary below is replaced by a new
            // one, filled only when both its key array and its value array come back non-null.
            if (jsonObject == null)
            {
                return;
            }

            _name = jsonObject["_name"];
            _xp = jsonObject["_xp"].AsInt;

            inventory = new Dictionary<string, int>();
            JSONArray keys = jsonObject["inventoryKeys"].AsArray;
            JSONArray values = jsonObject["inventoryValues"].AsArray;

            if (keys != null && values != null)
            {
                // Loops over the key array's length and reads each value at the same index, so the
                // two arrays must stay aligned; Dictionary.Add throws on a duplicate key.
                for (int i = 0; i < keys.Count; i++)
                {
                    inventory.Add(keys[i], values[i].AsInt);
                }
            }           

            scores = new Dictionary<string, int>();
            JSONArray scores_keys = jsonObject["scoresKeys"].AsArray;
            JSONArray scores_values = jsonObject["scoresValues"].AsArray;

            if (scores_keys != null && scores_values != null)
            {
                for (int i = 0; i < scores_keys.Count; i++)
                {
                    scores.Add(scores_keys[i], scores_values[i].AsInt);
                }
            }

            timers = new Dictionary<string, double>();

            JSONArray timers_keys = jsonObject["timersKeys"].AsArray;
            JSONArray timers_values = jsonObject["timersValues"].AsArray;

            if (timers_keys != null && timers_values != null)
            {
                for (int i = 0; i < timers_keys.Count; i++)
                {
                    timers.Add(timers_keys[i], timers_values[i].AsDouble);

                }
            }

            notifications = new Dictionary<string, string>();
            JSONArray notifications_keys = jsonObject["notificationsKeys"].AsArray;
            JSONArray notifications_values = jsonObject["notificationsValues"].AsArray;

            if (notifications_keys != null && notifications_values != null)
            {
                for (int i = 0; i < notifications_keys.Count; i++)
                {
                    notifications.Add(notifications_keys[i], notifications_values[i]);
                }
            }

            inventory_equiped = new Dictionary<string, string>();

            JSONArray equip_keys = jsonObject["inventory_equipedKeys"].AsArray;
            JSONArray equip_values = jsonObject["inventory_equipedValues"].AsArray;

            if (equip_keys != null && equip_values != null)
            {
                for (int i = 0; i < equip_keys.Count; i++)
                {
                    inventory_equiped.Add(equip_keys[i], equip_values[i]);
                }
            }


            // Map records are appended to the existing list without clearing it first, so loading
            // into a User that already holds records adds to them.
            JSONArray mapsArray = jsonObject["_maps"].AsArray;
            if (mapsArray != null)
            {
                for (int i = 0; i < mapsArray.Count; i++)
                {
                    // LoadSave replaces the 0 passed here with the stored MapID.
                    MapInfo map = new MapInfo(0);
                    map.LoadSave((SimpleJSON.JSONObject)mapsArray[i]);
                    mapsPlayed.Add(map);
                }
            }

            //Getting true current map
            if (GetLastMapStarted() != null)
            {
                // With no map records, CurrentMap keeps its previous value.
                CurrentMap = GetLastMapStarted().MapID;
            }
        }

        /// <summary>
        /// Flattens each dictionary into a key list and a value list. A Dictionary enumerates Keys
        /// and Values in matching order, which keeps index i of both lists paired for LoadSave.
        /// TimerTotalTime and CurrentMap are not written.
        /// </summary>
        public string Save()
        {
            Dictionary<string, object> jsonObject = new Dictionary<string, object>();
            jsonObject["_name"] = _name;
            jsonObject["_xp"] = _xp;

            List<string> inventoryKeys = new List<string>(inventory.Keys);
            List<int> inventoryValues = new List<int>(inventory.Values);
            jsonObject["inventoryKeys"] = inventoryKeys;
            jsonObject["inventoryValues"] = inventoryValues;

            List<string> scoresKeys = new List<string>(scores.Keys);
            List<int> scoresValues = new List<int>(scores.Values);
            jsonObject["scoresKeys"] = scoresKeys;
            jsonObject["scoresValues"] = scoresValues;

            List<string> timersKeys = new List<string>(timers.Keys);
            List<double> timersValues = new List<double>(timers.Values);
            jsonObject["timersKeys"] = timersKeys;
            jsonObject["timersValues"] = timersValues;

            List<string> notificationsKeys = new List<string>(notifications.Keys);
            List<string> notificationsValues = new List<string>(notifications.Values);
            jsonObject["notificationsKeys"] = notificationsKeys;
            jsonObject["notificationsValues"] = notificationsValues;

            List<string> inventory_equipedKeys = new List<string>(inventory_equiped.Keys);
            List<string> inventory_equipedValues = new List<string>(inventory_equiped.Values);
            jsonObject["inventory_equipedKeys"] = inventory_equipedKeys;
            jsonObject["inventory_equipedValues"] = inventory_equipedValues;

            // _maps is written only when at least one map exists; LoadSave handles its absence
            // through the null check on the array.
            if (mapsPlayed.Count > 0)
            {
                JSONArray mapsArray = new JSONArray();
                for (int i = 0; i < mapsPlayed.Count; i++)
                {
                    mapsArray.Add(mapsPlayed[i].Save());
                }
                jsonObject["_maps"] = mapsArray;
            }

            // The finished dictionary, which mixes plain lists with a SimpleJSON array, is passed
            // to Utilities.ConvertToJsonString with false as the second argument.
            return Utilities.ConvertToJsonString(jsonObject, false);
        }
        #endregion        
    }
}
