/*
 * Supplies "start" as the animation name that ScreenBase asks for.
 */
using UnityEngine;

public class LoadingScreen : ScreenBase 
{

	protected override string GetAnimName ()
	{
		return "start";
	}

}
