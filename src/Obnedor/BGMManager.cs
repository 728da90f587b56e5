using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// BGM管理。 Keeps which music plays; muting is the player's option (option.dat).
	/// </summary>
	public class BGMManager : MonoBehaviour
	{
		public enum BGMType
		{
			Title,
			StageSelect,
			Game_noarml,
			Game_hard,
			Tezumari,
			ClearStage,
			LockOpned,
		}

		private BGMType? playing;

		public bool muteFlag
		{
			get { return !OptionManager.Instance.IsPlayingBgm; }
			set { OptionManager.Instance.IsPlayingBgm = !value; }
		}

		/// <param name="isRestart">true: start from the beginning even when the same music plays</param>
		public void StartBGM(BGMType type, bool isLoop, bool isRestart = false)
		{
			if (playing == type && !isRestart) { return; }
			playing = type;
			Debug.Log("[BGM] " + type + (isLoop ? " (loop)" : string.Empty) + (muteFlag ? " muted" : string.Empty));
		}

		public void StopBGM(bool isFade)
		{
			playing = null;
		}
	}
}
