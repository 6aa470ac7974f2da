/// <summary>
/// Steps and outcomes of the Firebase check and the remote config fetch.
/// </summary>
public enum FirebaseStatus
{
    Faulted,
    Checking,
    Available,
    Initialing,
    Initialized,
    Getting,
    Completed,
    Canceled,
    TimeOut,
    UnkownError
}
