/*
 * Opens and closes the settings panel by playing the "start" animation forward or in reverse,
 * refreshing the handler's icons before each opening.
 */
using UnityEngine;

[RequireComponent(typeof(Fla.SymbolInstance))]
public class SettingsButton : Fla.SymbolInstanceDelegate
{
    Fla.SymbolInstance symbolInstance;
    bool open;
    public SettingButtonHandler settingButtonHandler;

    public override void AnimationFinished()
    {
        // Resets the first frame to 0 only when the panel is closed.
        if (!open)
        {
            symbolInstance.FirstFrame = 0;
        }
    }

    void Start()
    {
        symbolInstance = GetComponent<Fla.SymbolInstance>();
    }

    public void OnOpenClose()
    {
        SoundPlayer.soundPlayer.PlaySound("menu_click1");

        if (open)
        {
            symbolInstance.PlayAnimationReverse("start");
        }
        else
        {
            settingButtonHandler.InitButton();
            symbolInstance.PlayAnimation("start");
        }

        open = !open;
    }
}
