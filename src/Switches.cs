/*
 * Pressure plate that activates its receivers while enough players stand on it. Only the instance
 * this client owns counts the distinct PlatformPhysics bodies inside its trigger. On crossing the
 * threshold (one player with onePlayer, otherwise two) it sends a buffered activate or deactivate
 * RPC, and every client then calls activateSwitch or deactivateSwitch on each receiver. Without
 * multipleUse, the first activation latches it down.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(PhotonView))]
public class Switches : Photon.MonoBehaviour
{


    Transform myTrans;
    PhotonView myPV;

    PhotonView receiver;

    List<IActivateSwitch> swirs;

    public IActivateSwitch[] switchReceivers;

    List<PlatformPhysics> players;

    public bool onePlayer;
    int playerCount;
    public bool multipleUse;
    bool stuckDown = false;
    bool switchDown = false;

    public bool gem;

    void Awake()
    {
        myTrans = transform;
        myPV = photonView;

        swirs = new List<IActivateSwitch>();

        playerCount = 0;
        players = new List<PlatformPhysics>();
        foreach (IActivateSwitch switcher in switchReceivers)
        {
            swirs.Add(switcher);
        }
    }
    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter(Collider col)
    {
        if (myPV.isMine)
        {
            PlatformPhysics player = col.GetComponent<PlatformPhysics>();
            if (player)
            {
                // A player already on the plate is not counted again when another of its colliders
                // enters.
                if (!players.Contains(player))
                {
                    players.Add(player);
                    playerCount++;

                    // && binds tighter than ||: with onePlayer false, the first player makes the
                    // count 1 and nothing happens, and the second makes it 2 and activates.
                    if (!switchDown && (playerCount > 0 && onePlayer || playerCount > 1 && !onePlayer))
                    {
                        switchDown = true;
                        // Buffered, so clients that join later replay the activation.
                        myPV.RPC("activate", PhotonTargets.AllBuffered);
                        if (!multipleUse)
                        {
							stuckDown = true;
                        }
                    }
                }
            }
        }
    }
    void OnTriggerExit(Collider col)
    {
        if (myPV.isMine)
        {
            PlatformPhysics player = col.GetComponent<PlatformPhysics>();
            if (player)
            {
                if (players.Contains(player))
                {
                    players.Remove(player);
                    playerCount--;

                    // A latched switch never sends deactivate. When two players are required,
                    // either one leaving drops the count to 1 and releases the plate.
                    if (switchDown && !stuckDown && (playerCount == 0 && onePlayer || playerCount < 2 && !onePlayer))
                    {
                        switchDown = false;
                        myPV.RPC("deactivate", PhotonTargets.AllBuffered);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Latches the switch as if already used, but only when it is single-use; a multi-use switch is
    /// not affected.
    /// </summary>
    public void Disable()
    {
        if (!multipleUse)
        {
            stuckDown = true;
        }
        
    }


    [RPC]
    public void activate()
    {
        foreach (IActivateSwitch switcher in switchReceivers)
        {
            switcher.activateSwitch();
        }
        if (gem)
        {
            // Uses the AudioSource on this GameObject.
            audio.Play();
        }
    }
    [RPC]
    public void deactivate()
    {
        foreach (IActivateSwitch switcher in switchReceivers)
        {
            switcher.deactivateSwitch();
        }
    }


}
