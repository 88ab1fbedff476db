// Stand-in for NGUI's UILabel: a widget drawing a line of text.
public class UILabel : UIWidget
{
	public string text = "";
}
