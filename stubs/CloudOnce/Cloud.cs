// Stand-in for the CloudOnce package (sign-in and leaderboards): signs in under the local player name
// (env USER, else "Player") and keeps the leaderboards in memory with each submitted score, its player and day.
// Callbacks run on a later frame (EngineLoop.Post); the overlay is logged with its entries.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace CloudOnce
{
    public class LeaderboardEntry
    {
        public string userName;
        public long value;
        public DateTime date;
    }

    public static class Cloud
    {
        static string playerName;

        public static bool IsSignedIn { get { return playerName != null; } }

        public static string PlayerDisplayName { get { return playerName ?? string.Empty; } }

        /// <summary>
        /// Sign-in here always succeeds and ignores autoCloudLoad, unlike CloudOnce, which signs in
        /// through the platform's game service, can report failure, and with autoCloudLoad set
        /// loads cloud data afterwards.
        /// </summary>
        public static void SignIn(bool autoCloudLoad, UnityAction<bool> callback)
        {
            string name = Environment.GetEnvironmentVariable("USER");
            playerName = string.IsNullOrEmpty(name) ? "Player" : name;
            Console.WriteLine("[cloud] signed in as " + playerName);
            if (callback != null)
                EngineLoop.Post(() => callback(true));
        }

        public static class Leaderboards
        {
            static Dictionary<string, List<LeaderboardEntry>> boards = new Dictionary<string, List<LeaderboardEntry>>();

            static List<LeaderboardEntry> Board(string id)
            {
                List<LeaderboardEntry> board;
                if (!boards.TryGetValue(id, out board))
                    boards[id] = board = new List<LeaderboardEntry>();
                return board;
            }

            public static void ShowOverlay(string id)
            {
                if (!IsSignedIn)
                {
                    Console.WriteLine("[cloud] leaderboard overlay: not signed in");
                    return;
                }
                var shown = boards.Where(b => string.IsNullOrEmpty(id) || b.Key == id).ToList();
                if (shown.Count == 0)
                    Console.WriteLine("[cloud] leaderboard overlay " + id + ": no scores");
                foreach (var board in shown)
                {
                    Console.WriteLine("[cloud] leaderboard overlay " + board.Key + ":");
                    foreach (var e in board.Value.OrderByDescending(e => e.value))
                        Console.WriteLine("[cloud]   " + e.userName + " " + e.value + " " + e.date.ToString("yyyy-MM-dd"));
                }
            }

            public static void SubmitScore(string id, long score, Action<bool> onComplete)
            {
                bool signedIn = IsSignedIn;
                if (signedIn)
                {
                    Board(id).Add(new LeaderboardEntry { userName = playerName, value = score, date = DateTime.Now });
                    Console.WriteLine("[cloud] submit " + id + " " + score + " by " + playerName);
                }
                if (onComplete != null)
                    EngineLoop.Post(() => onComplete(signedIn));
            }

            public static void LoadScores(string id, Action<LeaderboardEntry[]> callback)
            {
                LeaderboardEntry[] entries = IsSignedIn ? Board(id).ToArray() : new LeaderboardEntry[0];
                EngineLoop.Post(() => callback(entries));
            }
        }
    }
}
