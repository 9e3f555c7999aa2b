using System;

/// <summary>
/// An enum for the various connection states PUN can be in. Also used as state in PhotonNetworkingMessage.
/// </summary>
public enum ConnectionState
{
   /// <summary>
   /// The members take their implicit values 0 to 4 in declaration order, so inserting or
   /// reordering renumbers the ones after it.
   /// </summary>
   Disconnected,
   Connecting,
   Connected,
   Disconnecting,
   InitializingApplication,
}

/// <summary>
/// Possible causes of a disconnect. Returned by PhotonNetwork.connectionStateDetailed.
/// </summary>
public enum DisconnectCause
{
    /// <summary>
    /// These numbers are the status codes themselves. Keep them when adding or reordering members,
    /// or a code maps to a different cause.
    /// </summary>
    ExceptionOnConnect = 1023,
    TimeoutDisconnect = 1040,

    /// <summary>(1039) The network layer reported an exception. If this keeps occuring, check the network connection.</summary>
    InternalReceiveException = 1039,

    /// <summary>(1041) The server disconnected this client. May be a result of the client flooding the server with messages (too many pings? / too many operations?). It could also be caused by the server forcing a disconnect after a server restart.</summary>
    DisconnectByServer = 1041,

    /// <summary>(1043) DisconnectByServerLogic</summary>
    DisconnectByServerLogic = 1043,

    /// <summary>(1042) The server does not accept more connections from this client. Check that the server is running</summary>
    DisconnectByServerUserLimit = 1042,

    /// <summary>(1026) Exception. This may be an issue with the underlying network library (during connect)</summary>
    Exception = 1026,
}

internal enum JoinType
{
    CreateGame,
    JoinGame,
    JoinRandomGame,
}

public enum MecanimEventEmitTypes
{
    /// <summary>
    /// The explicit values pin each member's number, so reordering does not renumber them.
    /// </summary>
    Default = 0,
    Upwards = 1,
    Broadcast = 2,
};

public enum MecanimEventParamTypes
{
    None = 0,
    Int32 = 1,
    Float = 2,
    String = 3,
};

public enum OnSerializeTransform
{
    OnlyPosition = 0,
    OnlyRotation = 1,
    OnlyScale = 2,
    PositionAndRotation = 3,
    All = 4,
}

public enum OnSerializeRigidBody
{
    OnlyVelocity = 0,
    OnlyAngularVelocity = 1,
    All = 2,
}

public enum PeerState
{
    /// <summary>
    /// Values are implicit and follow declaration order, so a member inserted in the middle shifts
    /// the number of every later state.
    /// </summary>
    Uninitialized,
    PeerCreated,
    Connecting,
    Connected,
    Queued,
    Authenticated,
    JoinedLobby,
    DisconnectingFromMasterserver,
    ConnectingToGameserver,
    ConnectedToGameserver,
    Joining,
    Joined,
    Leaving,
    DisconnectingFromGameserver,
    ConnectingToMasterserver,
    ConnectedComingFromGameserver,
    QueuedComingFromGameserver,
    Disconnecting,
    Disconnected,
    ConnectedToMaster,
}

public enum PhotonLogLevel
{
    /// <summary>Show only errors. Minimal output. Note: Some might be "runtime errors" which you have to expect.</summary>
    ErrorsOnly,

    /// <summary>Logs some additional information. Use this in test cases to see when your client is not doing what you want.</summary>
    Informational,

    /// <summary>Show fully detailed information.</summary>
    Full,
}

/// <summary>
/// Contains (currently 5) commonly used binary codes to raise events for particular target groups.
/// </summary>
public enum PhotonTargets
{
    /// <summary>Sends the event to all clients in the same room, including this one.</summary>
    All,
    /// <summary>Sends the event to all clients in the same room, excluding this one (which raised the event).</summary>
    Others,
    /// <summary>Sends the event to the Master Client of this room, which may be this client.</summary>
    MasterClient,
    /// <summary>Sends the event to all clients in the same room, including this one, just like PhotonTargets.All plus it will be buffered for joining players just like PhotonNetwork.Instantiate and PhotonNetwork.RPC.</summary>
    AllBuffered,
    /// <summary>Sends the event to all clients in the same room, except this one, just like PhotonTargets.Others plus it will be buffered for joining players just like PhotonNetwork.Instantiate and PhotonNetwork.RPC.</summary>
    OthersBuffered,
    
}

public enum ViewSynchronization
{
    Off,
    ReliableDeltaCompressed,
    Unreliable,
}
