using UnityEngine;

/// <summary>
/// A block that appears or vanishes while a switch is down, depending on switchTurnsOn.
/// </summary>
public class TemporaryBlock : IActivateSwitch 
{

    Renderer _renderer;
    Collider _collider;

    //if the block should be turned on when the switch is down, set switchTurnsOn to true
    //otherwise, it should start out on
    public bool switchTurnsOn = true;
    void Awake()
    {
        _renderer = renderer;
        _collider = collider;
        // A block the switch turns on must start hidden and solid-free.
        if (switchTurnsOn)
        {
            blockOnOff(false);
        }
    }



    //turns the block on when activated
    public override void activateSwitch()
    {
        if (switchTurnsOn)
        {
            blockOnOff(true);
        }
        else
        {
            blockOnOff(false);
        }
    }

    //turns the block off when deactivated
    public override void deactivateSwitch()
    {
        if (switchTurnsOn)
        {
            blockOnOff(false);
        }
        else
        {
            blockOnOff(true);
        }
    }

    /// <summary>
    /// Renderer and collider change together, so an invisible block never blocks players.
    /// </summary>
    void blockOnOff(bool on)
    {
        _renderer.enabled = on;
        _collider.enabled = on;
    }

}
