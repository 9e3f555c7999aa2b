// Stand-in for Photon Unity Networking's PhotonStream and PhotonMessageInfo: the values a view's
// OnPhotonSerializeView writes or reads, and who sent a message when.
using System.Collections.Generic;

public class PhotonStream
{
    readonly List<object> values;
    int next;

    public PhotonStream(bool isWriting, List<object> values)
    {
        this.isWriting = isWriting;
        this.values = values;
    }

    public bool isWriting { get; }

    public void SendNext(object obj)
    {
        values.Add(obj);
    }

    public object ReceiveNext()
    {
        return next < values.Count ? values[next++] : null;
    }
}

public class PhotonMessageInfo
{
    public PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView photonView)
    {
        this.sender = sender;
        this.timestamp = timestamp;
        this.photonView = photonView;
    }

    public PhotonPlayer sender { get; }

    public double timestamp { get; }

    public PhotonView photonView { get; }
}
