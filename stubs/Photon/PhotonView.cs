// Stand-in for Photon Unity Networking's PhotonView, PhotonViewID and Photon.MonoBehaviour: a GameObject's network
// identity (view id, owner), its RPCs, and the photonView shortcut of networked scripts.
using UnityEngine;

public struct PhotonViewID
{
    public readonly int ID;

    internal PhotonViewID(int id)
    {
        ID = id;
    }
}

public class PhotonView : Photon.MonoBehaviour
{
    int id;
    int ownerId;                // actor number; 0: a scene or room object, owned by the master client
    object[] data;

    public PhotonViewID viewID => new PhotonViewID(id);

    public PhotonPlayer owner => ownerId == 0 ? null : PhotonNetwork.Player(ownerId);

    public bool isMine => ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID;

    public object[] instantiationData => data;

    internal int ownerActor => ownerId;

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, parameters ?? new object[0]);
    }

    public static PhotonView Find(int viewID)
    {
        return PhotonNetwork.Find(viewID);
    }

    internal void Setup(int viewId, int owner, object[] instantiationData)
    {
        id = viewId;
        ownerId = owner;
        data = instantiationData;
        PhotonNetwork.Register(this);
    }

    void Awake()
    {
        // Built into a scene (or cloned by Object.Instantiate): the next scene id, the same on every client.
        if (id == 0)
        {
            Setup(PhotonNetwork.NextSceneId(), 0, null);
        }
    }

    void OnDestroy()
    {
        PhotonNetwork.Unregister(this, id);
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }
}
