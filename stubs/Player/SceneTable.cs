// The Player's scene table: each scene name the game loads, with the components on the scene's root
// object and the array lengths the scene would hold. A scene not listed here is reported and the run
// stays where it is.
using System;
using System.Collections.Generic;

namespace Player
{
	static class SceneTable
	{
		internal const string First = "TheFirstDownload";

		internal sealed class Scene
		{
			internal Type[] Components;
			internal Dictionary<string, int> Lengths = new Dictionary<string, int>();
		}

		internal static readonly Dictionary<string, Scene> Scenes = new Dictionary<string, Scene>
		{
			{ "TheFirstDownload", new Scene { Components = new[] { typeof(TheFirstDownload) } } },
		};
	}
}
