// Stand-in for Firebase Cloud Messaging: plain; the events exist but nothing raises them.
using System;
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public FirebaseMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message)
        {
            Message = message;
        }

        public FirebaseMessage Message { get; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
    }
}
