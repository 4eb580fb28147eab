// Stand-in for the game's Chat (RoR2): chat messages built from tokens, kept in a static log and printed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public static class Chat
    {
        public abstract class ChatMessageBase
        {
            public abstract string ConstructChatString();
        }

        public class SimpleChatMessage : ChatMessageBase
        {
            public string baseToken;
            public string[] paramTokens;
            public override string ConstructChatString()
            {
                string text = Language.GetString(baseToken);
                if (paramTokens == null || paramTokens.Length == 0) return text;
                var args = Array.ConvertAll(paramTokens, t => (object)Language.GetString(t));
                try { return string.Format(text, args); } catch (FormatException) { return text; }
            }
        }

        public class SubjectChatMessage : SimpleChatMessage
        {
            public NetworkUser subjectAsNetworkUser;
            public CharacterBody subjectAsCharacterBody;
            public string GetSubjectName()
            {
                if (subjectAsNetworkUser) return subjectAsNetworkUser.userName;
                if (subjectAsCharacterBody) return subjectAsCharacterBody.GetUserName();
                return "???";
            }
        }

        public class SubjectFormatChatMessage : SubjectChatMessage
        {
            public override string ConstructChatString()
            {
                string text = Language.GetString(baseToken);
                var args = new List<object> { GetSubjectName() };
                if (paramTokens != null) foreach (var t in paramTokens) args.Add(Language.GetString(t));
                try { return string.Format(text, args.ToArray()); } catch (FormatException) { return text; }
            }
        }

        static readonly List<string> log = new List<string>();

        public static void AddMessage(string message)
        {
            log.Add(message);
            // Messages pile up in this static log and no event announces them, unlike the game's
            // Chat, which raises onChatChanged when a message is added.
            Debug.Log("[Chat] " + message);
        }

        public static void AddMessage(ChatMessageBase message) => AddMessage(message.ConstructChatString());

        // The host is both server and client here, so a broadcast lands in the local log at once.
        public static void SendBroadcastChat(ChatMessageBase message) => AddMessage(message);
    }
}
