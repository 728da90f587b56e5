using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shanghai.Tests
{
	public class BootTests
	{
		[Fact]
		public void BootStoresTheObbFlagAndAsksForTheLogoScene()
		{
			string data = Path.Combine(Path.GetTempPath(), "shanghai-" + Guid.NewGuid());
			Environment.SetEnvironmentVariable("SHANGHAI_DATA", data);
			var log = new StringWriter();
			TextWriter stdout = Console.Out;
			Console.SetOut(log);
			try
			{
				Player.Host.Start();
				Assert.Equal(0, PlayerPrefs.GetInt("isFinishOBBLoad"));
				Player.Host.Wait(0.1f);
			}
			finally
			{
				Console.SetOut(stdout);
			}

			Assert.Equal(1, PlayerPrefs.GetInt("isFinishOBBLoad"));
			Assert.Contains("\"isFinishOBBLoad\":1", File.ReadAllText(Path.Combine(data, "playerprefs.json")));
			Assert.Contains("LoadLevel(\"Logo\")", log.ToString());
			Assert.Contains("TheFirstDownload [TheFirstDownload]", Player.Host.Dump());
		}
	}
}
