// Stand-in for NGUI's UISprite: a widget drawing one sprite of the atlas, named by spriteName.
public class UISprite : UIWidget
{
	public string spriteName;
}
