using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IXROVAN;
using UnityEngine;
using Xunit;

// Instance and persistentDataPath are static, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXROVAN.Tests {
	public class UserControllerTests : IDisposable {
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own empty folder and
		/// starts with no save.
		/// </summary>
		readonly string _folder = Path.Combine(Path.GetTempPath(), "ixrovan-" + Guid.NewGuid());
		string SavePath { get { return _folder + "/save_users_data.json"; } }

		public UserControllerTests() {
			Directory.CreateDirectory(_folder);
			// This must be set before the first Make, because Awake loads the save from this
			// folder.
			Application.persistentDataPath = _folder;
		}

		public void Dispose() {
			Directory.Delete(_folder, true);
		}

		// As the engine makes it: AddComponent sends Awake, which loads the save.
		static UserController Make() {
			return new GameObject("UserController").AddComponent<UserController>();
		}

		/// <summary>
		/// The Log methods are read here through Console. The finally block restores the console
		/// even when the action throws.
		/// </summary>
		static string Logged(Action action) {
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try { action(); }
			finally { Console.SetOut(console); }
			return log.ToString();
		}

		[Fact]
		public void StartWithoutSaveMakesOneGuest() {
			UserController controller = Make();
			Assert.Same(controller, UserController.Instance);
			Assert.Equal("Guest", controller.GetUser(0).Name);
			Assert.Equal(0, controller.GetUser(0).XP);
			// Only the one guest exists, so index 1 is out of range.
			Assert.Throws<ArgumentOutOfRangeException>(() => controller.GetUser(1));
		}

		[Fact]
		public void SaveWritesEveryUserAndANewControllerReadsItBack() {
			UserController controller = Make();
			User first = controller.GetUser(0);
			// The quotes and backslash must survive two layers of escaping, since the save holds
			// each user as a JSON string inside the outer JSON.
			first.Name = "Ann \"the\" \\ best";
			controller.AddXP(2000);
			controller.SetItemAmount(40);
			controller.SetItemAmount(2, 0, "i_gems");
			controller.SetScoreAmount(90);
			first.SetTimerTotalTime("gift", 3600);
			first.SetTimerStartDate(1765656565.123456, "gift");
			first.SetNotificationID("daily", "n-7");
			first.SetEquippedItem("sword");
			first.MapStarted(0);
			first.MapComplete(0, true, 2);
			User second = controller.CreateUser();
			second.Name = "Bob";
			second.SetItemAmount(5, "i_keys");
			controller.Save();

			UserController loaded = Make();
			User ann = loaded.GetUser(0);
			Assert.Equal("Ann \"the\" \\ best", ann.Name);
			Assert.Equal(2000, ann.XP);
			Assert.Equal(40, loaded.GetItemAmount());
			Assert.Equal(2, loaded.GetItemAmount(0, "i_gems"));
			Assert.Equal(90, loaded.GetScoreAmount());
			// This microsecond fraction must read back exactly, so the save has to keep the
			// double's full precision.
			Assert.Equal(1765656565.123456, ann.GetTimerStartDate("gift"));
			Assert.Equal("n-7", ann.GetNotificationID("daily"));
			Assert.Equal("sword", ann.GetEquippedItem());
			User.MapInfo map = ann.GetMapFromID(0);
			Assert.Equal(1, map.TimesStarted);
			Assert.Equal(1, map.TimesCompleted);
			Assert.Equal(2, map.TopDifficulty);
			Assert.Equal(first.GetMapFromID(0).LastDatePlayed, map.LastDatePlayed);
			Assert.Equal("Bob", loaded.GetUser(1).Name);
			Assert.Equal(5, loaded.GetItemAmount(1, "i_keys"));
			// The timer's total time is not part of the save.
			Assert.Equal(-666, ann.GetTimerTimeRemaining("gift"));
		}

		[Fact]
		public void OnlyTheSavingCallsReachTheFile() {
			UserController controller = Make();
			controller.SetItemAmount(7);
			// A pause with false does not save, and SetItemAmount alone does not either, so no
			// file exists yet.
			controller.SendMessage("OnApplicationPause", false);
			Assert.False(File.Exists(SavePath));
			controller.SendMessage("OnApplicationPause", true);
			Assert.Equal(7, Make().GetItemAmount());

			controller = Make();
			controller.SetItemAmount(8);
			controller.SendMessage("OnDestroy");
			Assert.Equal(8, Make().GetItemAmount());

			controller = Make();
			// AddItemAmount saves at once, with no pause or destroy: 8 + 1 = 9.
			controller.AddItemAmount(1);
			Assert.Equal(9, Make().GetItemAmount());

			controller = Make();
			controller.GetUser().SetTimerStartDate(100.5, "gift");
			Assert.Equal(100.5, Make().GetUser().GetTimerStartDate("gift"));
		}

		[Fact]
		public void LoadingPartialOrBrokenSaves() {
			// inventoryKeys has two entries but inventoryValues only one. A key with no value
			// reads as 0, while an item that is not there reads as -1.
			File.WriteAllText(SavePath, "{\"userdata\":[\"{\\\"_name\\\":\\\"Ann\\\",\\\"_xp\\\":10,"
				+ "\\\"inventoryKeys\\\":[\\\"a\\\",\\\"b\\\"],\\\"inventoryValues\\\":[3]}\"]}");
			UserController controller = Make();
			Assert.Equal("Ann", controller.GetUser().Name);
			Assert.Equal(10, controller.GetUser().XP);
			Assert.Equal(3, controller.GetItemAmount(0, "a"));
			Assert.Equal(0, controller.GetItemAmount(0, "b"));
			Assert.Equal(-1, controller.GetScoreAmount());
			Assert.Null(controller.GetUser().GetMapFromID(0));

			// Text that is not JSON and an object with no userdata both fall back to a single
			// guest.
			foreach (string broken in new[] { "not json", "{}" }) {
				File.WriteAllText(SavePath, broken);
				controller = Make();
				Assert.Equal("Guest", controller.GetUser().Name);
				Assert.Throws<ArgumentOutOfRangeException>(() => controller.GetUser(1));
			}
		}

		[Fact]
		public void EachProfileKeepsItsOwnData() {
			UserController controller = Make();
			User second = controller.CreateUser();
			Assert.Same(second, controller.GetUser(1));
			Assert.Equal("Guest", second.Name);
			controller.AddItemAmount(5, 1);
			controller.AddScoreAmount(3, 1);
			controller.AddXP(100, 1);
			Assert.Equal(5, controller.GetItemAmount(1));
			Assert.Equal(-1, controller.GetItemAmount(0));
			Assert.Equal(3, controller.GetScoreAmount(1));
			Assert.Equal(-1, controller.GetScoreAmount(0));
			Assert.Equal(100, second.XP);
			Assert.Equal(0, controller.GetUser(0).XP);
		}

		[Fact]
		public void ItemsAndCoins() {
			UserController controller = Make();
			User user = controller.GetUser();
			List<string> added = new List<string>();
			user.OnItemAdded = (type, amount, total) => added.Add(type + " " + amount + " " + total);
			Assert.Equal(50, controller.AddItemAmount(50));
			Assert.Equal(150, controller.AddItemAmount(100));
			Assert.Equal(new[] { "i_coins 50 50", "i_coins 100 150" }, added);
			// A price above the balance fails and leaves the balance unchanged. The exact balance
			// succeeds and leaves 0.
			Assert.False(controller.TryPurchase(151));
			Assert.Equal(150, controller.GetItemAmount());
			Assert.True(controller.TryPurchase(150));
			Assert.Equal(0, controller.GetItemAmount());
			controller.SetItemAmount(4, 0, "i_keys");
			Assert.Contains("i_keys: 4", Logged(user.LogInventory));
			user.RemoveItem("i_keys");
			Assert.Equal(-1, controller.GetItemAmount(0, "i_keys"));
		}

		[Fact]
		public void Scores() {
			UserController controller = Make();
			List<string> added = new List<string>();
			controller.GetUser().OnScoreAdded = (type, amount, total) => added.Add(type + " " + amount + " " + total);
			Assert.Equal(5, controller.AddScoreAmount(5));
			// Setting a score does not raise OnScoreAdded, so only the two adds are heard: 10 + 5
			// = 15.
			controller.SetScoreAmount(10);
			Assert.Equal(15, controller.AddScoreAmount(5));
			Assert.Equal(15, controller.GetScoreAmount());
			Assert.Equal(new[] { "campaign 5 5", "campaign 5 15" }, added);
		}

		[Fact]
		public void XPAndLevel() {
			UserController controller = Make();
			User user = controller.GetUser();
			int earned = 0, total = 0;
			user.OnXPEarned = (amount, xp) => { earned = amount; total = xp; };
			controller.AddXP(1000);
			controller.AddXP(500);
			Assert.Equal((500, 1500), (earned, total));
			Assert.Equal(2, user.Level);
		}

		[Fact]
		public void LevelCurveAtItsNamedPoints() {
			User user = Make().GetUser();
			Assert.Equal(1, user.GetLevelFromXP(0));
			// Level 2 starts at 1500 XP and level 3 at 3824.
			Assert.Equal(2, user.GetLevelFromXP(1500));
			Assert.Equal(2, user.GetLevelFromXP(3000));
			Assert.Equal(3, user.GetLevelFromXP(3824));
			Assert.Equal(3824, user.GetXPForLevel(2));
			Assert.Equal(0, user.GetXPForLevel(0));
			// Worked example: (2000 - 1500) / (3824 - 1500) = 500 / 2324 ≈ 0.215.
			Assert.Equal(0.215f, user.GetLevelPercent(2000), 0.001f);
			Assert.Equal(0f, user.GetLevelPercent(0));
		}

		[Fact]
		public void EquippedItems() {
			User user = Make().GetUser();
			user.SetEquippedItem("sword");
			user.SetEquippedItem("cap", "Head");
			Assert.Equal("sword", user.GetEquippedItem());
			Assert.Equal("cap", user.GetEquippedItem("Head"));
			Assert.True(user.IsItemEquipped("cap"));
			Assert.False(user.IsItemEquipped("axe"));
		}

		[Fact]
		public void Timers() {
			User user = Make().GetUser();
			double now = TimeController.Instance.NowSec();
			Assert.Equal(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), now, 2.0);
			user.SetTimerTotalTime("gift", 3600);
			// A total time alone does not create the timer. Only a start date does.
			Assert.False(user.TimerExists("gift"));
			user.SetTimerStartDate("gift");
			Assert.True(user.TimerExists("gift"));
			Assert.Equal(now, user.GetTimerStartDate("gift"), 1.0);
			Assert.Equal(3600, user.GetTimerTimeRemaining("gift"), 1.0);
			user.SetTimerStartDate(now - 4000, "gift");
			// Remaining is start + total - now. Started 4000 s ago with a total of 3600, it is
			// -400, so overdue timers go negative.
			Assert.Equal(-400, user.GetTimerTimeRemaining("gift"), 1.0);
			// A total passed in replaces the stored one: 5000 - 4000 = 1000.
			Assert.Equal(1000, user.GetTimerTimeRemaining("gift", 5000), 1.0);
			Assert.Equal(4000, user.GetTimerTimeEllapsed("gift"), 1.0);
			Assert.Contains("gift: ", Logged(user.LogTimers));
		}

		[Fact]
		public void MissingEntriesGiveTheirSentinels() {
			UserController controller = Make();
			User user = controller.GetUser();
			Assert.Equal(-1, controller.GetItemAmount());
			// With no coin entry the amount is -1, so even a price of 0 fails.
			Assert.False(controller.TryPurchase(0));
			Assert.Equal(-1, controller.GetScoreAmount());
			user.SetTimerStartDate("started");
			// A timer with a start date but no total gives the same -666 as a timer that does not
			// exist.
			Assert.Equal(-666, user.GetTimerTimeRemaining("started"));
			Assert.Equal(-666, user.GetTimerStartDate("none"));
			Assert.Equal(-666, user.GetTimerTimeRemaining("none", 100));
			Assert.Equal("", user.GetNotificationID("none"));
			Assert.Equal("", user.GetNotificationFromID("none"));
			Assert.Equal("", user.GetEquippedItem());
		}

		[Fact]
		public void NotificationIds() {
			User user = Make().GetUser();
			user.SetNotificationID("daily", "n-1");
			user.SetNotificationID("daily", "n-2");
			Assert.True(user.IsNotificationSet("daily"));
			Assert.Equal("n-2", user.GetNotificationID("daily"));
			Assert.Equal("daily", user.GetNotificationFromID("n-2"));
			Assert.Contains("daily: n-2", Logged(user.LogNotifications));
			user.RemoveNotification("daily");
			Assert.False(user.IsNotificationSet("daily"));
		}

		[Fact]
		public void MapPlayRecords() {
			UserController controller = Make();
			User user = controller.GetUser();
			List<string> heard = new List<string>();
			// OnMapStarted fires before the map's record exists, so the first entry heard is
			// False.
			user.OnMapStarted = id => heard.Add("start " + id + " " + (user.GetMapFromID(id) != null));
			user.OnMapComplete = (id, won) => heard.Add("end " + id + " " + won);
			user.MapStarted(4);
			user.MapComplete(4, true, 2);
			user.MapComplete(4, false, 3);
			user.MapComplete(4, true, 1);
			User.MapInfo map = user.GetMapFromID(4);
			Assert.Equal(new[] { "start 4 False", "end 4 True", "end 4 False", "end 4 True" }, heard);
			Assert.Equal(1, map.TimesStarted);
			Assert.Equal(2, map.TimesCompleted);
			// Only wins count as completions. The loss at 3 does not raise TopDifficulty, and the
			// later win at 1 does not lower it.
			Assert.Equal(2, map.TopDifficulty);
			// The pause makes map 2's start date strictly later than map 4's, so GetLastMapStarted
			// picks map 2.
			Thread.Sleep(20);
			user.MapStarted(2);
			Assert.Equal(2, user.GetLastMapStarted().MapID);
			controller.Save();
			Assert.Equal(2, Make().GetUser().CurrentMap);
		}

		[Fact]
		public void UnlocksAndStarsFollowEachProfilesOwnWins() {
			UserController controller = Make();
			User first = controller.GetUser(0);
			User second = controller.CreateUser();
			for (int id = 0; id <= 2; id++) first.MapStarted(id);
			first.MapComplete(2, true, 1);
			second.MapStarted(0);
			second.MapComplete(0, true, 0);

			// Only a win unlocks the next map: map 2 was won, so map 3 is open. The maps that were
			// only started unlock nothing.
			Assert.Equal(3, first.GetLastUnlockedMap());
			Assert.False(first.IsMapLocked(3));
			Assert.True(first.IsMapLocked(4));
			Assert.Equal(3, first.GetStars(2));
			Assert.Equal(0, first.GetStars(1));
			Assert.Equal(2, first.GetTopDifficulty(2));
			Assert.Equal(2, first.GetTotalStars());
			Assert.Equal(1, first.GetTotalMapsCompleted());

			// The second profile's win on map 0 opens only map 1. The first profile's wins do not
			// count for it.
			Assert.False(second.IsMapLocked(1));
			Assert.True(second.IsMapLocked(3));
			Assert.Equal(1, second.GetLastUnlockedMap());
			Assert.Equal(1, second.GetTotalStars());
		}
	}
}
