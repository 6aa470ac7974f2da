public enum FirebaseStatus
{
    Checking,
    Available,
    Faulted,
    Initialing,
    Initialized,
    Getting,
    Completed,
    Canceled,
    TimeOut,
    UnkownError
}
