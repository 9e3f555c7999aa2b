/*
 * Counts how many input switches are down and forwards activation to every receiver once
 * numSwitches are down. With singleUse, the first such activation locks the receivers on.
 */
using UnityEngine;

public class MultiSwitchReceiver : IActivateSwitch {

    public IActivateSwitch[] receivers;
    public int numSwitches = 2;
    private int curSwitchesDown = 0;
    bool stuckDown = false;
    public bool singleUse = true;


    public override void activateSwitch()
    {
        curSwitchesDown++;

        // Each further press at or above the threshold fires the receivers again, for example a
        // third press when numSwitches is 2.
        if(curSwitchesDown >= numSwitches && !stuckDown)
        {
            foreach (IActivateSwitch recv in receivers)
            {
                recv.activateSwitch();
            }
            if (singleUse)
            {
                stuckDown = true;
            }
        }
    }

    public override void deactivateSwitch()
    {
        curSwitchesDown--;

        // Any release below the threshold deactivates receivers, even when they were never
        // activated; a stuck receiver stays active.
        if (curSwitchesDown < numSwitches && !stuckDown)
        {
            foreach (IActivateSwitch recv in receivers)
            {
                recv.deactivateSwitch();
            }

        }

    }

}
