/*
 * Extends PhotonPlayer with a constructor that reorders its arguments for the base, and a ToString
 * that appends posX and posY.
 */
using UnityEngine;

public class DemoPlayer : PhotonPlayer
{
    private int posX;
    private int posY;

    protected internal DemoPlayer(string name, int actorID, bool isLocal) : base(isLocal, actorID, name)
    {
        
    }

    public override string ToString()
    {
        return base.ToString() + " pos: " + posX + ", " + posY;
    }
}
