/*
 * Shows a switch's state. Activation sets onMat, turns on the glow, plays the SwitchPress
 * animation forward and plays the sound. Deactivation sets offMat, turns the glow off and plays
 * the animation backwards. Each part is skipped when its reference is unset.
 */
using UnityEngine;

public class SwitchIndicator : IActivateSwitch {

   

    public Renderer switchRenderer;
    public Material offMat;
    public Material onMat;
    public Renderer switchGlow;
    public Animation switchAnimation;
    // Use this for initialization

    public AudioSource audio;

    public Switches mySwitch;
	void Start () {
        mySwitch = GetComponent<Switches>();
	}



    public override void deactivateSwitch()
    {
        
        if (switchRenderer)
        {
            switchRenderer.material = offMat;
        }
        
        if (switchGlow)
        {
            switchGlow.enabled = false;
        }
        if (switchAnimation)
        {
            // Speed -1 runs the press animation in reverse.
            switchAnimation["SwitchPress"].speed = -1;
            switchAnimation.Play();
        }
    }
    public override void activateSwitch()
    {
        
		if(switchRenderer)
		{
        	switchRenderer.material = onMat;
		}

        if (switchGlow)
        {
            switchGlow.enabled = true;
        }
        if (switchAnimation)
        {
            switchAnimation["SwitchPress"].speed = 1;
            switchAnimation.Play();
        }
        if (audio)
        {
            audio.Play();
        }
     }
}
