// Stand-in for NGUI's UITexture: a widget drawing a whole texture.
public class UITexture : UIWidget
{
}
