/*
 * Pause popup: resume re-enables the player script and hides; leave hides and ends the run through
 * LeftOnlyGame.
 */
using UnityEngine;

public class PauseScreen : ScreenBase
{
    protected override string GetAnimName()
    {
        return "start";
    }

    public void OnResume()
    {
        LeftOnlyGame.Get.player.enabled = true;
        Hide();
    }

    public void OnLeave()
    {
        Hide();
        LeftOnlyGame.Get.OnEndRun();
    }
}
