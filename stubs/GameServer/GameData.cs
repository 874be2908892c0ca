// Stand-in for the game server's database of game data: the data set in stubs/GameServer/Data (units, worlds,
// shops, missions, calendar, arena leagues, battle tower, summon pools, IAP packages, seed users, the new
// account template and the language packs), read in the shapes of the game's own data classes.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GameServer
{
	public static class GameData
	{
		/// <summary>The summon pools (the fields of UnitGachaDataEditor).</summary>
		public class GachaTables
		{
			public GachaOrbChance[] UnitOrbGacha;
			public GachaGemChance[] UnitGemGacha;
		}

		/// <summary>Battle tower stages (one per floor, repeating) and chest rewards.</summary>
		public class BattleTowerTables
		{
			public StageData[] Stages;
			public RewardData[] RewardPool;
			public RewardData[] RareRewards;
		}

		public static string Dir;
		public static MonitoredDataFilesVersion Versions;
		public static UnitData[] Units;
		public static WorldData[] Worlds;
		public static List<CoinShopItem> CoinShop;
		public static List<ValorShopItem> ValorShop;
		public static RewardData[] NewBattlerGifts;
		public static List<ArenaWeeklyRewards> ArenaLeagues;
		public static BattleTowerTables BattleTower;
		public static GachaTables Gacha;
		public static UserData[] SeedUsers;

		public static void Load()
		{
			if (Dir != null) return;
			Dir = FindDir();
			Versions = Read<MonitoredDataFilesVersion>("versions");
			Units = Read<UnitData[]>("units");
			Worlds = Read<WorldData[]>("worlds");
			CoinShop = Read<List<CoinShopItem>>("coinShop");
			ValorShop = Read<List<ValorShopItem>>("valorShop");
			NewBattlerGifts = Read<RewardData[]>("newBattlerGifts");
			ArenaLeagues = Read<List<ArenaWeeklyRewards>>("arenaLeagues");
			BattleTower = Read<BattleTowerTables>("battleTower");
			Gacha = Read<GachaTables>("gacha");
			SeedUsers = Read<UserData[]>("users");
		}

		/// <summary>The text of a data file, e.g. for lists answered as they are.</summary>
		public static string Text(string name) { return File.ReadAllText(Path.Combine(Dir, name + ".json")); }

		/// <summary>A fresh copy of a data file, e.g. the template of a new account.</summary>
		public static T Read<T>(string name) { return JsonConvert.DeserializeObject<T>(Text(name)); }

		public static UnitData Unit(int unitNum) { return Array.Find(Units, u => u.Id == unitNum); }

		/// <summary>A language's pack, English texts to their translations (language/&lt;Language&gt;.json); empty for a
		/// language without one.</summary>
		public static Dictionary<string, string> LanguagePack(Language language)
		{
			return File.Exists(Path.Combine(Dir, "language", language + ".json")) ? Read<Dictionary<string, string>>("language/" + language) : new Dictionary<string, string>();
		}

		/// <summary>A Blessing passive's asset, read from the game's resources as DynamicAssetsManager loads it.</summary>
		public static BlessingPS Blessing(string skill)
		{
			return JsonConvert.DeserializeObject<BlessingPS>(File.ReadAllText(Path.Combine(UnityEngine.EngineHost.ResourcesPath, "ps", skill + ".json")));
		}

		/// <summary>The stage of a world's chapter, or null.</summary>
		public static StageData Stage(int worldId, int chapterId, string stageId)
		{
			WorldData world = Array.Find(Worlds, w => w.Id == worldId);
			ChapterData chapter = world == null ? null : Array.Find(world.Chapters, c => c.Id == chapterId);
			return chapter == null ? null : Array.Find(chapter.Stages, s => s.Id == stageId);
		}

		/// <summary>Next to the GameServer assembly (the build copies Data there), else the source folder.</summary>
		static string FindDir()
		{
			string dir = Path.Combine(Path.GetDirectoryName(typeof(GameData).Assembly.Location), "Data");
			for (var d = new DirectoryInfo(AppContext.BaseDirectory); !File.Exists(Path.Combine(dir, "units.json")) && d != null; d = d.Parent)
				dir = Path.Combine(d.FullName, "stubs", "GameServer", "Data");
			return dir;
		}
	}
}
