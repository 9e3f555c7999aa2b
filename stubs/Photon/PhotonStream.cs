// Stand-in for Photon Unity Networking's PhotonStream and PhotonMessageInfo: the values a view's
// OnPhotonSerializeView writes or reads.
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

// Nothing in the game reads it: only the parameter type of OnPhotonSerializeView.
public class PhotonMessageInfo
{
}
