using UnityEngine;

/// <summary>
/// One a level: gives the point a stunned player reappears at.
/// </summary>
public class RespawnController : MonoBehaviour
{
    public GameObject spawnPoint;

    public GameObject GetSpawnPoint()
    {
        return spawnPoint;
    }
}
