using UnityEngine;

/// <summary>
/// Bounces a player that lands on it up by bounceSpeed on top of its jump.
/// </summary>
public class JumpOnBounce : IJumpOnBehavior
{
    public float bounceSpeed = 10f;

    public override void JumpedOn(GameObject hitBy)
    {
        PlatformPhysics player = hitBy.GetComponent<PlatformPhysics>();
        if (player)
        {
            player.ForceJump(Vector3.up * bounceSpeed);
        }
    }
}
