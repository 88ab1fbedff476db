/*
 * Panel for the server wait screen, exposing one fill sprite.
 */
using UnityEngine;

public class PanelWaitingForServer : RGUIPanel 
{
	public UISprite Fill;
}
