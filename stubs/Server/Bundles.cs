// The server stand-in's asset bundles: resource_list names them, and GET <root>/<name>.unity3d
// serves each as the engine stand-in reads a bundle, a JSON map of asset name to description. The
// art is not here: every texture is a blank placeholder under the name the game asks for.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Server
{
	public static class Bundles
	{
		public const string Version = "1";

		static readonly Dictionary<string, string[]> Assets = new Dictionary<string, string[]>
		{
			["stage_bg"] = new[] { "stage_bg_sakura", "stage_bg_d", "stage_bg_sea", "stage_bg_c", "stage_bg_water_fall", "stage_bg_machupichu", "stage_bg_wall", "stage_bg_b" },
			["ns_bg_c"] = Numbered("NS_BGC_ot{0:D3}", 7),
			["ns_bg_d"] = new[] { "NS_BGD_ot001", "NS_BGD_ot002", "NS_BGD_ot003", "NS_BGD_ot005" },
			["ns_bg_sakura"] = new[] { "Bridge", "Env", "River", "Sky", "Tree", "mountain", "round_water", "sakuraBranch" },
			["ns_bg_sea"] = new[] { "bg_sea_01", "bg_sea_03", "bg_sea_05", "bg_sea_11" },
			["ns_bg_water_fall"] = Numbered("WF_BG_{0:D3}", 12),
			["ns_bg_machupichu"] = new[] { "Brick_01", "Brick_02", "Brick_03", "Brick_04", "Fog", "Grass", "Mountain_01", "Mountain_02", "Moutain_Fog", "Rock", "Sky", "Step", "Tree" },
			["ns_bg_wall"] = new[] { "Brick01", "Brick02", "Brick03", "Floor03", "Fog", "Grass02", "Mountain", "Shadow", "Snow2", "Snow3", "Snow4", "Tree", "Tree02", "bird", "cloud", "floor128" },
		};

		static Bundles()
		{
			for (int area = 1; area <= 12; area++) Assets[string.Format("area_bg_{0:D2}", area)] = Numbered("texture_{0:D2}", 5);
		}

		static string[] Numbered(string format, int count)
		{
			return Enumerable.Range(1, count).Select(i => string.Format(format, i)).ToArray();
		}

		// resource_list: where the bundles are, their version, and every bundle with its version.
		public static object List(string root)
		{
			return new Dictionary<string, object>
			{
				["latest_resource_root"] = root,
				["latest_version"] = Version,
				["latest_resource"] = Assets.Keys.ToDictionary(k => k, k => (object)Version),
				["change_resource"] = new Dictionary<string, object>(),
			};
		}

		// The bundle file, or null for a name the server does not hold.
		public static string File(string name)
		{
			if (!Assets.TryGetValue(name, out string[] names)) return null;
			return JsonSerializer.Serialize(names.ToDictionary(n => n, n => new Dictionary<string, string> { ["type"] = "Texture2D" }));
		}
	}
}
