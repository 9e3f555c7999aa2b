/*
 * Reacts to activation in one of three ways, chosen by flags checked in order. itemSwitch reveals
 * item by enabling its renderer and collider. boulderSwitch has the master client create the
 * prefabName object as a scene object, passing boulderLifetime and throwPower as instantiation
 * data. Otherwise this object destroys itself. Deactivation does nothing, and in the editor
 * displayArc with boulder draws the predicted arc.
 */
using UnityEngine;

public class SwitchReceiver : IActivateSwitch {

    public GameObject item;
    public string prefabName = string.Empty;

    public float boulderLifetime = 15.0f;
    public bool boulder;
    public Transform powerHandle;
    public float powerMult = 1;
    
    Vector3 throwPower;
    
    public bool displayArc;
    
    public bool itemSwitch;
    public bool boulderSwitch;

    void Start()
    {
        // Every client computes the launch velocity: whoever is master when the switch fires spawns
        // the boulder, and the master can change.
        if (boulder)
        {
			throwPower = powerHandle.position - transform.position;
			throwPower.z = 0;
			throwPower = throwPower * powerMult;
        }
    }

    void Update()
    {
        
        if (displayArc && Application.isEditor && boulder)
        {
			throwPower = powerHandle.position - transform.position;
			throwPower.z = 0;
			throwPower = throwPower * powerMult;
			
			Vector3 prevPos, toEnd;
            for (float t = 0; t < 2; t += 0.1f)
            {
                // Same arc preview as RockLauncher, using a downward acceleration of 45.
                prevPos = transform.position + (throwPower * t) + (0.5f * Vector3.down * 45f * t * t);
                toEnd = throwPower + Vector3.down * 45f * t;

                Debug.DrawRay(prevPos, toEnd.normalized, Color.red);
            }
        }
    }


    public override void deactivateSwitch()
    {

    }
    public override void activateSwitch()
    {
        if (itemSwitch)
        {
            item.renderer.enabled = true;
            item.collider.enabled = true;
        }
        else if (boulderSwitch)
        {
            // Only the master creates the object, so one appears for the room; the instantiation
            // data carries the lifetime and launch velocity to every client.
            if (PhotonNetwork.isMasterClient)
            {
                object[] instantiationData = new object[2] {boulderLifetime, throwPower};
                PhotonNetwork.InstantiateSceneObject(prefabName, transform.position, Quaternion.identity, 0, instantiationData);
            }
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

}
