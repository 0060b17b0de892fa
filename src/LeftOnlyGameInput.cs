/*
 * Turns the first touch, or the left mouse button, into Tap, Touch and Release calls on the
 * ButtonScript that stage.Select finds under the pointer. From Tap until release, the gesture
 * belongs to lastHandledButton. A release counts only if the pointer is still over that button,
 * and otherwise the button is cancelled. When enabledButton is set, every other button is ignored.
 */
using UnityEngine;

public class LeftOnlyGameInput : MonoBehaviour {

	public ButtonScript enabledButton;
	private bool prevMouse = false;

	private ButtonScript backButton;
	public ButtonScript BackButton
	{
		get { return backButton; }
		set { backButton = value; }
	}
	
	public Stage stage;
	
	public ButtonScript lastHandledButton;
	
	bool inputHandlingEnabled = true;
	
	public void DisableInput()
	{
		inputHandlingEnabled = false;
	}
	
	public void EnableInput()
	{
		inputHandlingEnabled = true;
	}

	protected void UpdateTouchInput()
	{
		if (inputHandlingEnabled)
		{
			if (Input.touchSupported)
			{
				// Only touch index 0 is read, so extra fingers are ignored.
				if (Input.touchCount > 0)
				{
					Touch t = Input.GetTouch(0);
					
					switch (t.phase)
					{
					case TouchPhase.Began:
						Tap(t.position);
						break;
					case TouchPhase.Moved:
					case TouchPhase.Stationary:
						Touch(t.position);
						break;
					case TouchPhase.Canceled:
					case TouchPhase.Ended:
						Release(t.position);
						break;
					}
				}
			}
			else if (Input.mousePresent)
			{
				if (Input.GetMouseButton(0))
				{
					// prevMouse holds the button state from the previous frame. A press becomes
					// Tap on its first frame and Touch after that, and Release fires once on the
					// frame the button lifts.
					if (prevMouse == false)
					{
						Tap(Input.mousePosition);
					}
					else
					{
						Touch(Input.mousePosition);
					}
					
					prevMouse = true;
				}
				else
				{
					if (prevMouse == true)
					{
						Release(Input.mousePosition);
					}
					
					prevMouse = false;
				}
			}
		}
	}

	public virtual void Update()
	{
		UpdateTouchInput();
		
		if (inputHandlingEnabled && Input.GetKeyDown(KeyCode.Escape))
		{
			if (backButton != null)
			{
				// Sends a full Tap and Release to the back button so its own release handling
				// runs. With no back button, Escape quits the application.
				backButton.Tap(Vector3.zero);
				backButton.Release(Vector3.zero);
			}
			else
			{
				Application.Quit();
			}
		}
	}
	void Tap(Vector3 position)
	{
		position = Camera.main.ScreenToWorldPoint (position);
		
		lastHandledButton = null;
		
		ButtonScript s = stage.Select(position);
		
		// When one button is forced, a hit on any other button counts as no hit.
		if (enabledButton!=null && enabledButton!=s)
			s = null;
		
		if (s != null)
		{
			lastHandledButton = s;
			lastHandledButton.Tap(position);
		}
		
	}
	
	void Touch(Vector3 position)
	{
		position = Camera.main.ScreenToWorldPoint (position);
		if (lastHandledButton != null)
		{
			if(lastHandledButton.userInteractionDisabled)
			{
				lastHandledButton.Cancel(position);
				lastHandledButton = null;
			}
			else if (lastHandledButton != null)
			{
				lastHandledButton.Touch(position);
				// If the button turns off interaction during Touch, the gesture is cancelled and
				// passed to its parentInput, which gets a new Tap so it can take over the drag.
				if(lastHandledButton.userInteractionDisabled)
				{
					lastHandledButton.Cancel(position);
					lastHandledButton = lastHandledButton.parentInput;
					if(lastHandledButton!=null)
						lastHandledButton.Tap(position);
				}
			}
		}
	}
	
	void Release(Vector3 position)
	{
		position = Camera.main.ScreenToWorldPoint (position);
		if (lastHandledButton != null)
		{
			ButtonScript s = stage.Select(position);
			
			if (s == lastHandledButton)
				lastHandledButton.Release(position);
			else
				lastHandledButton.Cancel(position);
		}
	}
}
