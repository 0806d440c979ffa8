// Stand-in for Unity's Social API (Google Play Games sign-in and achievements): nobody is signed in; every call reports failure.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        static readonly LocalUser user = new LocalUser();

        public static ILocalUser localUser { get { return user; } }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }

        /// <summary>
        /// Only a line is printed here, unlike the real Social API, which opens the platform's
        /// achievements screen.
        /// </summary>
        public static void ShowAchievementsUI() { Engine.Output("achievements UI (not signed in)"); }

        sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get { return false; } }
            public string id { get { return ""; } }
            public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string id { get; }
        void Authenticate(Action<bool> callback);
    }
}
