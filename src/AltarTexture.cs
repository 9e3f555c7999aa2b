using UnityEngine;

/// <summary>
/// Marks a drawing altar occupied or free and shows it on the altar's texture: playerTextures[0]
/// for player 1 inside, playerTextures[1] for player 2, emptyTexture when free.
/// </summary>
public class AltarTexture : Photon.MonoBehaviour
{
    public bool playerInside;
    public Texture emptyTexture;
    public Texture[] playerTextures;

    [RPC]
    public void PlayerEnter(int playerID)
    {
        playerInside = true;
        renderer.material.mainTexture = playerTextures[playerID - 1];
    }

    [RPC]
    public void PlayerExit()
    {
        playerInside = false;
        renderer.material.mainTexture = emptyTexture;
    }
}
