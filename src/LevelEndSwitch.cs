/*
 * Switch receiver that loads the scene named in nextScene when activated and ignores deactivation.
 */
using UnityEngine;

public class LevelEndSwitch : IActivateSwitch {

    public string nextScene;

    // Load next Scene
    public override void activateSwitch()
    {
        Application.LoadLevel(nextScene);

    }
    public override void deactivateSwitch()
    {
        
    }
}
