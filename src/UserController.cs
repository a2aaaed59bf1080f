/*
 * Keeps the users on this device in a list, reloads them from a JSON file under persistentDataPath
 * on Awake, and passes item, score and XP calls to the user at a given list index. If nothing is
 * loaded, a single "Guest" user is created so that index 0 exists. Save writes the list back to
 * the file. AddItemAmount calls Save directly, and Unity calls it on destroy and on pause.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;

namespace IXROVAN {
	//Singleton object that holds instances of all Users on this device
	public class UserController : SingletonComponent<UserController> {
		private List<User> _users;
		private string SaveFilePath { get { return Application.persistentDataPath + "/save_users_data.json"; } }

		protected override void Awake() {
			base.Awake();
			InitUsers();
		}

		void InitUsers() {
			LoadSave();
			// _users stays null when there is no file, the file does not parse, or it has no
			// "userdata" array.
			if (_users == null) {
				_users = new List<User>();
				CreateUser();
			}
		}

		// Use this for initialization
		void Start() {
		}
		
		// Update is called once per frame
		void Update() {
		}

		public User CreateUser() {
			User NewUser = new User("Guest", 0);
			// Users are only added once the list exists, which is why LoadSave creates the list
			// before it calls this.
			if (_users != null) _users.Add(NewUser);
			return NewUser;
		}
		public User GetUser(int ID = 0) { // get the user with provided ID
			if (_users == null) InitUsers();
			// ID is a position in the list, not a value stored on the user.
			if (_users != null) return _users[ID];
			else return null;
		}
		public int GetItemAmount(int UserID = 0, string type = "i_coins") {
			if (GetUser(UserID) == null) return 0;
			return GetUser(UserID).GetItemAmount(type);
		}
		public int AddItemAmount(int value, int UserID = 0, string type = "i_coins") {
			int amt = GetUser(UserID).AddItemAmount(value, type);
			Save();
			return amt;
		}
		public bool TryPurchase (int cost, int UserID = 0, string type = "i_coins") {
			// With 100 coins and a cost of 30, this adds -30, leaving 70, and the change is saved.
			if (GetItemAmount(UserID, type) >= cost) {
				AddItemAmount(-cost, UserID, type);
				return true;
			}
			else return false;
		}

		public void SetItemAmount(int value, int UserID = 0, string type = "i_coins") {
			GetUser(UserID).SetItemAmount(value, type);
		}

		public int GetScoreAmount(int UserID = 0, string type="campaign") {
			if (GetUser(UserID) != null) return GetUser(UserID).GetScoreAmount(type);
			else return 0;
		}

		public int AddScoreAmount(int value, int UserID = 0, string type="campaign") {
			return GetUser(UserID).AddScoreAmount(value, type);
		}

		public void SetScoreAmount(int value, int UserID = 0, string type="campaign") {
			GetUser(UserID).SetScoreAmount(value, type);
		}

		public void AddXP(int amount, int UserID = 0) {
			GetUser(UserID).AddXP(amount);
		}

		void OnDestroy() {
			Save();
		}

		void OnApplicationPause(bool paused) {
			if (paused) Save();
		}

		public void LoadSave() {
			if (!File.Exists(SaveFilePath)) return;
			JSONNode data = JSON.Parse(File.ReadAllText(SaveFilePath));
			if (data == null) return;
			JSONArray UserSaves = data["userdata"].AsArray;
			if (UserSaves != null)
			{
				// Replaces any users already in memory.
				_users = new List<User>();
				for (int i = 0; i < UserSaves.Count; i++) {
					if (UserSaves[i] != null) {
						// Each array element is parsed again as JSON text.
						JSONNode UserSave = JSON.Parse(UserSaves[i]);
						if (UserSave != null) {
							CreateUser().LoadSave(UserSave);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns false, and logs why, when the file could not be written.
		/// </summary>
		public bool Save() {
			Dictionary<string, object> data = new Dictionary<string, object>();
			List<JSONNode> UserData = new List<JSONNode>();
			for (int i = 0; i < _users.Count; i++) {
				UserData.Add(_users[i].Save());
			}
			// Uses the same key that LoadSave reads.
			data["userdata"] = UserData;
			try {
				File.WriteAllText(SaveFilePath, Utilities.ConvertToJsonString(data, false));
				return true;
			}
			catch (System.Exception e) {
				Debug.LogWarning("Save failed: " + e.Message);
				return false;
			}
		}
	}
}
