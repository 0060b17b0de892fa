/*
 * Shows a popup whose first frame picks success (0) or failure (1) before ScreenBase plays
 * "start".
 */
using UnityEngine;

public class PurchaseResultPopup : ScreenBase
{
	public Fla.SymbolInstance popupSymbol;

	protected override string GetAnimName ()
	{
		return "start";
	}

	public void ShowPurchaseSuccess()
	{
		popupSymbol.FirstFrame = 0f;
		Show ();
	}

	public void ShowPurchaseFailed()
	{
		popupSymbol.FirstFrame = 1f;
		Show ();
	}

	public void OnOk()
	{
		Hide ();
	}
}
