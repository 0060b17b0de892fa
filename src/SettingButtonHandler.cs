/*
 * Handles a settings panel tap and splits it by its vertical position into four regions: music
 * toggle, sound toggle, restore event and GDPR event. InitButton loads the music and sound flags
 * from the profile and sets each icon frame (1 when off, 0 when on). The MusicState and SoundState
 * setters write back to the profile and refresh the icon, and the music setter also starts or
 * stops playback. SettingsButton calls InitButton before opening so the icons match the stored
 * settings.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Fla.SymbolInstance))]
public class SettingButtonHandler : ButtonScript
{
    Fla.SymbolInstance symbolInstance;
    bool musicState = true;
    bool soundState = true;
    public UnityEvent onRestore;
    public UnityEvent onGDPR;

    // Use this for initialization
    void Awake()
    {
        symbolInstance = GetComponent<Fla.SymbolInstance>();
    }

    public void InitButton()
    {
        // Fetching the component again lets InitButton work without relying on Awake having run
        // first.
        symbolInstance = GetComponent<Fla.SymbolInstance>();
        musicState = Profile.Get.Music;
        soundState = Profile.Get.Sound;
        symbolInstance.SetSymbolFrame("sym_musicicon.xml", musicState == false ? 1 : 0);
        symbolInstance.SetSymbolFrame("sym_soundicon.xml", soundState == false ? 1 : 0);
    }

    bool MusicState
    {
        get { return musicState; }
        set
        {
            musicState = value;
            Profile.Get.Music = value;
            if (Profile.Get.Music)
            {
                SoundPlayer.soundPlayer.PlayMusic();
            }
            else
            {
                SoundPlayer.soundPlayer.StopMusic();
            }
            symbolInstance.SetSymbolFrame("sym_musicicon.xml", musicState == false ? 1 : 0);
        }
    }

    bool SoundState
    {
        get { return soundState; }
        set
        {
            soundState = value;
            Profile.Get.Sound = value;
            symbolInstance.SetSymbolFrame("sym_soundicon.xml", soundState == false ? 1 : 0);
        }
    }

    public override void Release(Vector3 position)
    {
        // The thresholds are checked in local space, lowest first: y = -100 toggles music, y = 0
        // toggles sound, y = 150 fires restore, y = 300 fires GDPR, and y = 370 or above does
        // nothing.
        position = transform.InverseTransformPoint(position);
        if (validTap)
        {
            PlayReleaseAnim();
            ReleaseAfterFinish = true;
            if(position.y < -55)
            {
                MusicState = !MusicState;
                SoundPlayer.soundPlayer.PlaySound("menu_click1");
            }
            else if(position.y < 90)
            {
                SoundState = !SoundState;
                SoundPlayer.soundPlayer.PlaySound("menu_click1");
            }
            else if(position.y < 225)
            {
                // Restore and GDPR play no click sound here.
                onRestore.Invoke();
            }
            else if(position.y < 370)
            {
                onGDPR.Invoke();
            }
        }
    }
}
