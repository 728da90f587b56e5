using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ゲーム画面のメニュー。 In piece mode each of hint, undo and retry shows its crystal-piece cost
	/// in place of its count once the free uses are spent.
	/// </summary>
	public class MainGameMenu : MonoBehaviour
	{
		public enum ButtonType
		{
			None,
			Hint,
			Undo,
			Retry,
			Unlock,
		}

		[SerializeField] private GameObject hintCrystalPieceCount;
		[SerializeField] private GameObject undoCrystalPieceCount;
		[SerializeField] private GameObject retryCrystalPieceCount;

		public static int GetNeedCrystalPieceCount(ButtonType type)
		{
			switch (type) {
			case ButtonType.Hint:
				return Consts.NEED_HINT_CRYSTAL_PIECE;
			case ButtonType.Undo:
				return Consts.NEED_UNDO_CRYSTAL_PIECE;
			case ButtonType.Retry:
				return Consts.NEED_RETRY_CRYSTAL_PIECE;
			default:
				return 0;
			}
		}

		public void VisibleHintButtonCountDisplay(bool visible)
		{
			hintCrystalPieceCount.SetActive(visible);
		}

		public void VisibleUndoButtonCountDisplay(bool visible)
		{
			undoCrystalPieceCount.SetActive(visible);
		}

		public void VisibleRetryButtonCountDisplay(bool visible)
		{
			retryCrystalPieceCount.SetActive(visible);
		}
	}
}
