// One player of the server stand-in (one a device), and the requests it answers from that state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Server
{
	public sealed class PlayerState
	{
		public const int MaxHeart = 5;
		public const int HeartSeconds = 1800;
		const int PiecesPerCrystal = 100;

		public int Member = 1;
		public string Nickname = "local";
		public int Heart = MaxHeart;
		public int Crystal;
		public int PieceCrystal;
		public int ExPoint;
		public int MaxArea = 1;
		public int MaxStage;
		public int InitFlg = 1;
		public int UsePiece;
		public int NewList;
		public int PurchasedStagePacks;
		public string InviteCode = "LOCAL001";
		public int InvitedCount;
		public int Invitee;
		public string HandoverCode;
		public Func<DateTime> Clock = () => DateTime.Now;
		DateTime heartSince;
		// The last day a login bonus was drawn, and how many days in a row up to it.
		public DateTime BonusDay;
		public int BonusDays;

		// The day's draw: item (100 crystals, 101 crystal pieces), count, and mode 1 for the big ones.
		static readonly int[][] BonusItems = { new[] { 101, 10, 0 }, new[] { 100, 1, 0 }, new[] { 101, 20, 0 }, new[] { 100, 3, 1 }, new[] { 101, 50, 1 } };
		const int ContinueEvery = 5;
		const int ContinuePieces = 30;

		// The shop: item id, the store's product id, and the crystals it gives.
		static readonly object[][] ShopItems =
		{
			new object[] { 100, "item001", 1 }, new object[] { 101, "item002", 6 }, new object[] { 102, "item003", 15 },
			new object[] { 103, "item004", 20 }, new object[] { 104, "item005", 75 },
		};
		public int Purchases;

		public const int CrystalItem = 100;
		public const int PieceItem = 101;
		public readonly List<Present> Presents = new List<Present>();

		// area -> the records of stages 1..k: score, freeplay, purchased
		public readonly Dictionary<int, List<int[]>> Stages = new Dictionary<int, List<int[]>>();
		public readonly List<Dictionary<string, object>> News = new List<Dictionary<string, object>>();

		public PlayerState()
		{
			heartSince = Clock();
			News.Add(new Dictionary<string, object>
			{
				["news_id"] = 1,
				["subject"] = "Welcome",
				["message"] = "Thank you for playing.",
				["release_time"] = Clock().ToString("yyyyMMddHHmmss"),
				["url"] = "",
			});
		}

		public object Handle(string code, Dictionary<string, string> form)
		{
			switch (code)
			{
				case "main_status":
					if (form.TryGetValue("set", out string set)) ApplyStatus(Params(set));
					object status = Status();
					InitFlg = 0;
					return status;
				case "stage_info":
					if (form.TryGetValue("set", out string stageSet)) return SetStage(Values(Params(stageSet)));
					return GetStage(form.TryGetValue("get", out string get) ? Values(Params(get)) : new Dictionary<string, JsonElement>());
				case "stage_restore":
					return new Dictionary<string, object> { ["stageno"] = PurchasedStagePacks };
				case "main_news":
					return Keyed(News);
				case "main_loginbonus":
					return DrawLoginBonus();
				case "shop_list":
					return Keyed(ShopItems.Select(i => new Dictionary<string, object>
					{
						["item_id"] = i[0].ToString(), ["product_id"] = i[1], ["crystalnum"] = i[2], ["link_item_id"] = "101", ["display"] = 1,
					}).ToList());
				case "shop_ispurchase":
					return new Dictionary<string, object> { ["is_purchase"] = Purchases > 0 ? 1 : 0 };
				case "shop_receipt":
					// Posted by the store for a paid transaction: the product's crystals are credited.
					object[] item = ShopItems.FirstOrDefault(i => (string)i[1] == form.GetValueOrDefault("product_id"));
					if (item == null) throw new Refused("4160", "unknown product");
					Crystal += (int)item[2];
					Purchases++;
					return Status();
				case "handover_code":
					const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
					HandoverCode = new string(Enumerable.Range(0, 8).Select(_ => letters[Random.Shared.Next(letters.Length)]).ToArray());
					return new Dictionary<string, object> { ["handover_code"] = HandoverCode };
				case "present_list":
					NewList = 0;
					return Keyed(Presents.Select(p => p.Entry()).ToList());
				case "present_singlereceive":
					string id = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(form.GetValueOrDefault("presentid") ?? "{}").GetValueOrDefault("present_id").ToString();
					Present present = Presents.FirstOrDefault(p => p.Id.ToString() == id && p.Received == null);
					if (present == null) throw new Refused("4130", "no such present to receive");
					Receive(present);
					return Status();
				case "present_receive":
				case "present_allreceive":
					foreach (Present p in Presents.Where(p => p.Received == null)) Receive(p);
					return Status();
				case "present_history":
					return Keyed(Presents.Where(p => p.Received != null).Select(p => p.HistoryEntry()).ToList());
				case "present_campaignlist":
					// No campaign runs on the stand-in.
					return new Dictionary<string, object>();
				case "present_registcode":
					throw new Refused("4131", "no campaign has this code");
				case "user_inquirycode":
					return new Dictionary<string, object> { ["inquirycode"] = string.Format("U{0:D7}", Member) };
				default:
					throw new Refused("4040", "unknown request " + code);
			}
		}

		static List<JsonElement> Params(string json)
		{
			return JsonSerializer.Deserialize<List<JsonElement>>(json);
		}

		static Dictionary<string, JsonElement> Values(List<JsonElement> list)
		{
			return list.ToDictionary(e => e.GetProperty("type").GetString(), e => e.GetProperty("value"));
		}

		static Dictionary<string, object> Keyed<T>(IList<T> list)
		{
			var keyed = new Dictionary<string, object>();
			for (int i = 0; i < list.Count; i++) keyed[i.ToString()] = list[i];
			return keyed;
		}

		// ---- main_status ----

		void RegainHearts()
		{
			DateTime now = Clock();
			while (Heart < MaxHeart && (now - heartSince).TotalSeconds >= HeartSeconds)
			{
				Heart++;
				heartSince = heartSince.AddSeconds(HeartSeconds);
			}
		}

		void SpendHeart()
		{
			RegainHearts();
			if (Heart < 1) throw new Refused("4101", "not enough stamina");
			if (Heart == MaxHeart) heartSince = Clock();
			Heart--;
		}

		void SpendCrystal()
		{
			if (Crystal < 1) throw new Refused("4102", "not enough crystals");
			Crystal--;
		}

		void ApplyStatus(List<JsonElement> entries)
		{
			foreach (JsonElement e in entries)
			{
				string type = e.GetProperty("type").GetString();
				int value = e.TryGetProperty("value", out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : 0;
				switch (type)
				{
					case "crystal_free": Crystal = value; break;
					case "piece_crystal": PieceCrystal = value; break;
					case "ex_point": ExPoint = value; break;
					case "heart_payment": SpendHeart(); break;
					case "crystal_payment":
						SpendCrystal();
						RegainHearts();
						Heart = Math.Max(Heart, MaxHeart);
						break;
					case "piece_crystal_decrease":
						if (PieceCrystal < value) throw new Refused("4103", "not enough crystal pieces");
						PieceCrystal -= value;
						break;
					case "exchange_piece_crystal":
						SpendCrystal();
						PieceCrystal += PiecesPerCrystal;
						break;
					case "unlimited_payment":
						int area = e.GetProperty("area").GetInt32(), stage = e.GetProperty("stage").GetInt32();
						int[] record = Record(area, stage, true);
						if (record == null) throw new Refused("4119", "not linked to a category");
						SpendCrystal();
						record[1] = 1;
						break;
					default:
						throw new Refused("4000", "unknown status change " + type);
				}
			}
		}

		Dictionary<string, object> Status()
		{
			RegainHearts();
			int remaining = Heart < MaxHeart ? HeartSeconds - (int)(Clock() - heartSince).TotalSeconds : 0;
			return new Dictionary<string, object>
			{
				["member"] = Member,
				["nickname"] = Nickname,
				["heart"] = Heart,
				["crystal"] = Crystal,
				["piece_crystal"] = PieceCrystal,
				["invite_code"] = InviteCode,
				["invited_count"] = InvitedCount,
				["invitee"] = Invitee,
				["last_login_time"] = Clock().ToString("yyyyMMddHHmmss"),
				["next_heart_remaining_time"] = remaining,
				["ex_point"] = ExPoint,
				["max_area"] = MaxArea,
				["max_stage"] = MaxStage,
				["new_list"] = NewList,
				["init_flg"] = InitFlg,
				["loginbonus"] = BonusDay == Clock().Date ? 0 : 1,
				["usepiece"] = UsePiece,
				["gain_daily_wing"] = 0,
			};
		}

		// ---- main_loginbonus: once a day, one item drawn and given; every fifth day in a row more ----

		object DrawLoginBonus()
		{
			DateTime today = Clock().Date;
			if (BonusDay == today) throw new Refused("4150", "already received today");
			BonusDays = BonusDay == today.AddDays(-1) ? BonusDays + 1 : 1;
			BonusDay = today;
			int hit = new Random(Member * 100000 + today.DayOfYear + today.Year).Next(BonusItems.Length);
			Give(BonusItems[hit][0], BonusItems[hit][1]);
			int continueNum = BonusDays % ContinueEvery == 0 ? ContinuePieces : 0;
			Give(101, continueNum);
			return new Dictionary<string, object>
			{
				["list"] = Keyed(BonusItems.Select(i => new Dictionary<string, object> { ["item"] = i[0].ToString(), ["num"] = i[1], ["mode"] = i[2] }).ToList()),
				["hit_no"] = hit,
				["list_num"] = BonusItems.Length,
				["continue_item"] = "101",
				["continue_item_num"] = continueNum,
				["continue_dates"] = BonusDays,
			};
		}

		void Give(int item, int count)
		{
			if (item == 101) PieceCrystal += count;
			else Crystal += count;
		}

		// ---- presents ----

		public void GivePresent(int item, int quantity, string subject, string message)
		{
			Presents.Add(new Present { Id = Presents.Count + 1, Item = item, Quantity = quantity, Subject = subject, Message = message, Regist = Clock() });
			NewList = 1;
		}

		void Receive(Present present)
		{
			present.Received = Clock();
			Give(present.Item, present.Quantity);
		}

		// ---- stage_info ----

		static int LastStage(int area)
		{
			return area == 1 ? 105 : 100;
		}

		// The record of a stage of an open area; with create, the records up to it are made.
		int[] Record(int area, int stage, bool create)
		{
			if (area < 1 || area > 12 || stage < 1 || stage > LastStage(area) || area > MaxArea + 1) return null;
			if (!Stages.TryGetValue(area, out List<int[]> list))
			{
				if (!create) return null;
				Stages[area] = list = new List<int[]>();
			}
			while (create && list.Count < stage) list.Add(new int[3]);
			return stage <= list.Count ? list[stage - 1] : null;
		}

		static Dictionary<string, object> Entry(int[] r)
		{
			return new Dictionary<string, object> { ["score"] = r[0], ["freeplay"] = r[1], ["purchased"] = r[2] };
		}

		object GetStage(Dictionary<string, JsonElement> p)
		{
			int area = p["area"].GetInt32();
			var stages = new List<object>();
			if (p.TryGetValue("stage", out JsonElement s))
			{
				int[] r = Record(area, s.GetInt32(), false);
				stages.Add(Entry(r ?? new int[3]));
			}
			else if (Stages.TryGetValue(area, out List<int[]> list))
			{
				stages.AddRange(list.Select(Entry));
			}
			return new Dictionary<string, object> { ["area"] = area, ["stage"] = Keyed(stages) };
		}

		// A clear: the best score is kept, and the furthest cleared stage moves on.
		object SetStage(Dictionary<string, JsonElement> p)
		{
			int area = p["area"].GetInt32(), stage = p["stage"].GetInt32(), score = p["score"].GetInt32();
			int[] r = Record(area, stage, true);
			if (r == null) throw new Refused("4110", "stage not open");
			r[0] = Math.Max(r[0], score);
			if (p.TryGetValue("freeplay", out JsonElement free) && free.GetInt32() == 1) r[1] = 1;
			if (score > 0)
			{
				if (area > MaxArea) { MaxArea = area; MaxStage = stage; }
				else if (area == MaxArea && stage > MaxStage) MaxStage = stage;
			}
			return GetStage(new Dictionary<string, JsonElement> { ["area"] = p["area"] });
		}
	}

	public sealed class Present
	{
		const string Time = "yyyyMMddHHmmss";
		public int Id;
		public int Item;
		public int Quantity;
		public string Subject;
		public string Message;
		public DateTime Regist;
		public DateTime? End;
		public DateTime? Received;

		// Without an end the present never expires: an empty end time.
		internal Dictionary<string, object> Entry()
		{
			return new Dictionary<string, object>
			{
				["present_id"] = Id.ToString(), ["item_id"] = Item.ToString(), ["item_type"] = "item", ["quantity"] = Quantity.ToString(),
				["subject"] = Subject, ["message"] = Message, ["regist_time"] = Regist.ToString(Time), ["end_time"] = End?.ToString(Time) ?? "",
				["is_received"] = Received == null ? 0 : 1,
			};
		}

		internal Dictionary<string, object> HistoryEntry()
		{
			return new Dictionary<string, object>
			{
				["id"] = Id, ["date"] = Received.Value.ToString(Time), ["message"] = Message, ["item_type"] = "item", ["item_id"] = Item.ToString(), ["quantity"] = Quantity,
			};
		}
	}
}
