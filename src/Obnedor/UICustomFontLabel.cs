namespace Obnedor
{
	/// <summary>
	/// カスタムフォントのラベル。 hadChanged asks for the glyphs to be laid out again after the text
	/// changes.
	/// </summary>
	public class UICustomFontLabel : UILabel
	{
		public bool hadChanged { get; set; }
	}
}
