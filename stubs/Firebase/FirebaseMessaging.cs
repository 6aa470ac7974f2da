// Stand-in for Firebase Cloud Messaging: plain; the events exist but nothing raises them.
using System;
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; }
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
    }
}
