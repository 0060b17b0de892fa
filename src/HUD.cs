/*
 * Shows the player's score each frame and pauses play by opening the pause screen and disabling
 * the player, also when the app goes to the background.
 */
using UnityEngine;
using Fla;


public class HUD : ScreenBase
{
    private Player player;
    public TextInstance scoreText;

    public PauseScreen pauseScreen;

    protected override bool ShowAnimDisabled()
    {
        return true;
    }

    private void UpdateText()
    {

        scoreText.Text = string.Format("{0}", player.Score);

    }

    /// <summary>
    /// The player must be set here first, since UpdateText reads its score.
    /// </summary>
    public void Show(Player player)
    {
        player.GetComponent<SymbolInstance>().disableTransformAnim = true;
        this.player = player;

        base.Show();
        
        pauseScreen.gameObject.SetActive(false);

        UpdateText();
    }

    // Update is called once per frame
    void Update()
    {
        UpdateText();
    }

    public void OnPause()
    {
        pauseScreen.Show();
        player.enabled = false;
    }

    public void OnApplicationPause(bool pause)
    {
        // Skips pausing when the player is already disabled, so the pause screen isn't reopened.
        if (pause && player != null && player.enabled)
        {
            OnPause();
        }
    }

}
