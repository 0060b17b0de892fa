/*
 * Shows and hides a screen through the animation on its SymbolInstance. Show activates the object
 * and plays forward at 120 fps. Hide plays the out animation, or the show animation reversed, or
 * the whole timeline reversed. The object is deactivated and the hide callback runs only when
 * AnimationFinished fires, unless animation is disabled. Subclasses choose animations and sounds
 * through the virtual getters.
 */
using UnityEngine;

public class ScreenBase : Fla.SymbolInstanceDelegate 
{
    public delegate void HideCallback();
    public delegate void ShowCallback();

	protected bool hideAfterAnim;

	protected HideCallback hideCallback;
    protected ShowCallback showCallback;

	protected virtual string GetShowSoundName()
	{
        return "fade_in_menu";
	}

	protected virtual string GetHideSoundName()
	{
        return "fade_out_menu";
	}

    public virtual void OnTap(Vector3 position)
    {
    }

	public virtual void OnTouch(Vector3 position)
	{
	}

	public virtual void OnRelease(Vector3 position)
	{
	}

	protected virtual string GetAnimName()
	{
		return null;
	}

	protected virtual string GetOutAnimName()
	{
		return null;
	}

	protected virtual bool ShowAnimDisabled()
	{
		return false;
	}

	/// <summary>
	/// Clearing the hide flag and callbacks first keeps an unfinished Hide from deactivating the
	/// screen when this show animation ends.
	/// </summary>
	public virtual void Show()
	{
		hideAfterAnim = false;
		hideCallback = null;
        showCallback = null;

		gameObject.SetActive (true);
		if (!ShowAnimDisabled ()) {
			if (string.IsNullOrEmpty (GetAnimName ())) {
				GetComponent<Fla.SymbolInstance> ().Play (false);
			} else {
				GetComponent<Fla.SymbolInstance> ().PlayAnimation (GetAnimName ());
			}
		}

		if (!string.IsNullOrEmpty (GetShowSoundName ())) {
			SoundPlayer.soundPlayer.PlaySound (GetShowSoundName ());
		}

		GetComponent<Fla.SymbolInstance> ().playbackFPS = 120f;

        GetComponent<Fla.SymbolInstance>().update = true;
        GetComponent<Fla.SymbolInstance>().Update();
    }

    public virtual void Hide(HideCallback hideCallback)
    {
		this.hideCallback = hideCallback;
		hideAfterAnim = true;

		if (!ShowAnimDisabled ()) {
			if (!string.IsNullOrEmpty (GetOutAnimName ())) {
				GetComponent<Fla.SymbolInstance> ().PlayAnimation (GetOutAnimName ());
			} else if (!string.IsNullOrEmpty (GetAnimName ())) {
				GetComponent<Fla.SymbolInstance> ().PlayAnimationReverse (GetAnimName ());
			} else {
				GetComponent<Fla.SymbolInstance> ().PlayReverse (-1f, -1f, false);
			}
		} else {
			HideScreen ();
		}

		if (!string.IsNullOrEmpty (GetHideSoundName ())) {
			SoundPlayer.soundPlayer.PlaySound (GetHideSoundName ());
		}

		// Keeps whatever sign the play call left on playbackFPS and sets its magnitude to 120.
		GetComponent<Fla.SymbolInstance> ().playbackFPS =  Mathf.Sign(GetComponent<Fla.SymbolInstance> ().playbackFPS) * 120f;
	}

    public virtual void Hide()
    {
        Hide(null);
    }

	public bool Animating
	{
		get
		{
			return GetComponent<Fla.SymbolInstance> ().playing;
		}
	}

	/// <summary>
	/// The callback is cleared before it runs, so a callback that calls Hide again keeps its new
	/// callback.
	/// </summary>
	void HideScreen()
	{
        hideAfterAnim = false;
		gameObject.SetActive (false);

		if (hideCallback != null)
        {
            var callback = hideCallback;
            hideCallback = null;
            callback();
        }
	}

	/// <summary>
	/// A pending hide wins over a show callback.
	/// </summary>
	public override void AnimationFinished ()
	{
		if (hideAfterAnim) {
			HideScreen ();
		}
        else if (showCallback != null)
        {
            var callback = showCallback;
            showCallback = null;
            callback();
        }
	}

    public virtual void OnBackgroundTap()
    {
    }
}
