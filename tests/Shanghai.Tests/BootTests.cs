/*
 * Boots with no scene and checks three things after a short wait: the OBB flag turns from 0 to 1,
 * it is persisted to the prefs JSON, and Logo is loaded. Parallel tests are disabled for the whole
 * assembly.
 */
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shanghai.Tests
{
	public class BootTests
	{
		[Fact]
		public void BootStoresTheObbFlagAndLoadsTheLogoScene()
		{
			Runtime.Boot(null);
			Assert.Equal(0, PlayerPrefs.GetInt("isFinishOBBLoad"));
			Player.Host.Wait(0.1f);

			Assert.Equal(1, PlayerPrefs.GetInt("isFinishOBBLoad"));
			Assert.Contains("\"isFinishOBBLoad\":1", File.ReadAllText(Path.Combine(Application.persistentDataPath, "playerprefs.json")));
			Assert.Contains("LoadLevel(\"Logo\")", Runtime.Log.ToString());
			Assert.Equal("Logo", Player.Host.Scene);
		}
	}
}
