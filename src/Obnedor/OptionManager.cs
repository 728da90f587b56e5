/*
 * Keeps three on/off settings (background music, sound effects, 3D view) in one lazily created
 * shared instance, persisted as JSON in a file under the app's persistent data path. The
 * constructor loads that file, or else sets every setting to true and saves it. Each property
 * setter rewrites the whole file with all three values.
 */
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;

namespace Obnedor
{
		public sealed class OptionManager
		{
				private static OptionManager instance;

				private bool isPlayingBgm;

				private bool isPlayingSe;

				private bool is3dView;

				readonly string FILE_PATH = Application.persistentDataPath + "/option.dat";

				private OptionManager ()
				{
						ReadFile ();
				}

				public static OptionManager Instance {
						get {
								// Created on first access, which is when the file is first read.
								if (instance == null) {
										instance = new OptionManager ();

								}
								return instance;
						}
				}

				public bool IsPlayingBgm {
						get {
								return isPlayingBgm;
						}
						set {
								isPlayingBgm = value;
								WriteFile ();
						}
				}

				public bool IsPlayingSe {
						get {
								return isPlayingSe;
						}
						set {
								isPlayingSe = value; 
								WriteFile ();
						}
				}

				public bool Is3dView {
						get {
								return is3dView;
						}
						set {
								is3dView = value; 
								WriteFile ();
						}
				}

				private void ReadFile ()
				{
						if (File.Exists (FILE_PATH)) {
			
								DataManager dataManager = UserDataUtil.GetDataManager ();
								string text = dataManager.readTextFromBinaryFile (FILE_PATH);

								Dictionary<string, object> deserializedJson = Json.Deserialize (text) as Dictionary<string, object>;
								// All three keys must be present as booleans, or the lookup or
								// cast throws. Each property assignment here rewrites the file, so
								// the first two writes save not-yet-loaded settings as false until
								// the last line runs.
								IsPlayingBgm = (bool)deserializedJson ["is_playing_bgm"];
								IsPlayingSe = (bool)deserializedJson ["is_playing_se"];
								Is3dView = (bool)deserializedJson ["is_3d_view"];

						} else {
								IsPlayingBgm = true;
								IsPlayingSe = true;
								Is3dView = true;
								// The setters above have already saved the file; this call saves
								// it again with all three values true.
								WriteFile ();
						}
				}

				private void WriteFile ()
				{
						Dictionary<string, object> options = new Dictionary<string, object> { 
								{ "is_playing_bgm", IsPlayingBgm },
								{ "is_playing_se", IsPlayingSe },
								{ "is_3d_view", Is3dView },
						};
						DataManager dataManager = UserDataUtil.GetDataManager ();
						string pairs = Json.Serialize (options);

						// ファイルを保存する
						dataManager.writeBytesFromText (FILE_PATH, pairs);
				}
		}
}
