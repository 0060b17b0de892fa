/*
 * Button behaviour on top of a symbol delegate. Tap plays the tap animation and arms validTap.
 * Release then plays the release animation and fires onRelease, unless a persistent listener is a
 * screen that is still animating. Cancel plays the release animation without firing anything.
 * Subclasses supply the animations by overriding PlayTapAnim and PlayReleaseAnim.
 */
using UnityEngine;
using UnityEngine.Events;
using Fla;

public class ButtonScript : SymbolInstanceDelegate
{
    public UnityEvent onRelease;
    public ButtonScript parentInput;
	public bool userInteractionDisabled;

    private SymbolInstance flaSymbolInstance;
    
    protected bool ReleaseAfterFinish = false;
    protected bool CancelAfterFinish = false;

    protected bool validTap = false;

    public virtual void BecameFocus() { }
    public virtual void ResignFocus() { }

    /// <summary>
    /// Clears the pending release flag so a disabled button holds no pending release.
    /// </summary>
    public void OnDisable()
    {
        if (ReleaseAfterFinish)
        {
            ReleaseAfterFinish = false;
        }
    }
    // Use this for initialization
    void Start ()
    {
        flaSymbolInstance = GetComponent<SymbolInstance>();
    }
	
	// Update is called once per frame
	void Update ()
	{
		
	}

    protected virtual void PlayTapAnim()
    {
    }

    protected virtual void PlayReleaseAnim()
    {
    }

    public virtual void Tap(Vector3 position)
    {
        // validTap stays true after Release or Cancel, and only the next Tap resets it.
        validTap = false;

        PlayTapAnim();

        validTap = true;
    }

    public virtual void Touch(Vector3 position)
    {
        if(validTap)
        {
            
        }
    }

    public virtual void Cancel(Vector3 position)
    {
        if(validTap)
        {
            PlayReleaseAnim();
            CancelAfterFinish = true;
        }
    }

    public virtual void Release(Vector3 position)
    {
        if (validTap)
        {
            PlayReleaseAnim();
            ReleaseAfterFinish = true;

            //This is a hack for the buttons not triggering animation end's
            bool release = true;
            // Only persistent listeners set in the Inspector are inspected, yet listeners added in
            // code still run whenever Invoke runs. IsSubclassOf does not match a target whose type
            // is exactly ScreenBase.
            for (int i = 0; i < onRelease.GetPersistentEventCount(); i++)
            {
                if(onRelease.GetPersistentTarget(i).GetType().IsSubclassOf(typeof(ScreenBase)))
                {
                    ScreenBase screen = (ScreenBase)onRelease.GetPersistentTarget(i);

                    if(screen.Animating)
                    {
                        // One animating screen blocks the whole invoke, including every other
                        // listener.
                        release = false;
                        break;
                    }
                }
            }

            if(release)
            {
                onRelease.Invoke();
            }
        }
    }

    /// <summary>
    /// Only clears the pending flags; no action is attached to the end of an animation here.
    /// </summary>
    public override void AnimationFinished()
    {
        if(ReleaseAfterFinish)
        {
            ReleaseAfterFinish = false;
        }

        if(CancelAfterFinish)
        {
            CancelAfterFinish = false;
        }
    }
}
