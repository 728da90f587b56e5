using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Obnedor;
using Server;
using Xunit;

namespace Shanghai.Tests
{
	// Requests go through CommunicationUtil to the server stand-in and come back parsed, or
	// with the game's own error type.
	public class CommunicationTests
	{
		static MFRequestData MainStatus(Dictionary<string, object> set = null)
		{
			MFRequestData answer = null;
			CommonManager.GetInstance();
			CommunicationUtil.MainStatus(result => answer = result, set == null ? null : CommunicationUtil.CreateParam(set));
			for (int i = 0; i < 300 && answer == null; i++) Player.Host.Wait(0.1f);
			return answer;
		}

		[Fact]
		public void MainStatusIsParsedAndASetChangesTheServersPlayer()
		{
			GameServer server = Runtime.StartServer();
			server.Player.Crystal = 7;
			server.Player.MaxStage = 3;
			Runtime.Boot(SceneTable(), withServer: true);

			var status = new MainStatus(MainStatus());
			Assert.Equal(7, status.Crystal);
			Assert.Equal(3, status.MaxStage);
			Assert.Equal(5, status.Heart);

			status = new MainStatus(MainStatus(new Dictionary<string, object> { { "heart_payment", 1 } }));
			Assert.Equal(4, status.Heart);
			Assert.Equal(4, server.Player.Heart);
			Assert.True(status.NextHeartRemainingTime > 0);
		}

		[Fact]
		public void FailuresComeBackAsTheGamesErrorTypes()
		{
			Runtime.Boot(SceneTable());
			MFRequestData result = MainStatus();
			Assert.Equal(MFRequestErrorType.NotConnect, result.errorType);
			Assert.Throws<ArgumentException>(() => new MainStatus(result));

			GameServer server = Runtime.StartServer();
			Runtime.Boot(SceneTable(), withServer: true);
			server.Player.Heart = 0;
			result = MainStatus(new Dictionary<string, object> { { "heart_payment", 1 } });
			Assert.Equal(MFRequestErrorType.Non, result.errorType);
			Assert.Equal("4101", result.responseCode.Code);
			Assert.Equal("not enough stamina", result.errorMessage);
			Assert.Throws<ArgumentException>(() => new MainStatus(result));

			server.MinAppVersion = new Version(2, 0);
			Assert.Equal(MFRequestErrorType.AppVersion, MainStatus().errorType);

			server.MaintenanceMessage = "back at 15:00";
			result = MainStatus();
			Assert.Equal(MFRequestErrorType.Maintenance, result.errorType);
			Assert.Equal("back at 15:00", result.errorMessage);
		}

		// A reply that is not the game's envelope is sent again: one that is no JSON, and one whose
		// maintenance block is off and that has no response code.
		[Fact]
		public void AnInvalidReplyIsSentAgain()
		{
			const string valid = "{\"request\":\"main_status\",\"response\":\"2000\",\"app_version_result\":\"ok\",\"data\":{}}";
			foreach (string invalid in new[] { "<html>busy</html>", "{\"request\":\"main_status\",\"maintenance\":{\"mode\":0}}" })
			{
				using (var server = new HttpListener())
				{
					string address = "http://127.0.0.1:" + Runtime.FreePort();
					server.Prefixes.Add(address + "/");
					server.Start();
					Environment.SetEnvironmentVariable("SHANGHAI_SERVER", address + "/nsh");
					Task.Run(() =>
					{
						foreach (string reply in new[] { invalid, valid })
						{
							HttpListenerContext context = server.GetContext();
							context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(reply));
							context.Response.Close();
						}
					});
					// No scene: the requests are the test's own.
					Runtime.Boot("none", withServer: true);
					MFRequestData result = MainStatus();
					Assert.Equal(MFRequestErrorType.Non, result.errorType);
					Assert.Equal("2000", result.responseCode.Code);
				}
			}
		}

		// The boot scene, with the common manager that owns the connection: the requests here are
		// the test's own.
		static string SceneTable() { return "TheFirstDownload"; }
	}
}
