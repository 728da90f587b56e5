namespace Obnedor
{
	/// <summary>
	/// ブラックホール (daily bonus stage) の状態。 BlackHole: 0 none, 1 offered today, 2 playing,
	/// 3 cleared, 4 deadlocked while playing. Counter is the plays left today; saveDate the day
	/// (yyyyMMdd) the offer was made; Limited_* the period the mode is offered in.
	/// </summary>
	public class BlackHoleManager
	{
		public int BlackHole;
		public StageDataColumn BlackHoleStageData;
		public int Counter;
		public int saveDate;
		public int Limited_Flag;
		public int Limited_Date;
		public string Limited_Word = string.Empty;
	}
}
