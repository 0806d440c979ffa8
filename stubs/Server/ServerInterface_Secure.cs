// Stand-in for the game's server: ServerInterface_Secure is the game's only door to its server, and no server
// exists here. This one keeps what the game sends (nickname, coins, stage progress, max stage, item levels,
// arcade scores, play time) per user ID in "Server.txt" in the data folder (UnityEngine.Engine.DataFolder) and
// answers from it: rank boards are the scores it holds. Nothing reaches it while the device is offline.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class ServerInterface_Secure : Singleton<ServerInterface_Secure>
{
    private const string FileName = "Server.txt";
    private const string DefaultDomain = "http://localhost:8000/";
    private const int BoardCount = 7;    // Total, Challenge, NoMercy, SuddenDeath, DoubleStep, OffBeat, DontStop (Arcade)

    // One user as the server keeps it.
    private class Record
    {
        public string id;
        public string nickname = "NONE";
        public int coin;
        public int maxStage = 1;
        public string stageProgress = "";
        public string itemLevel = "";
        public int playTime;
        public int[] scores = new int[BoardCount];
    }

    void Awake()
    {
        DontDestroyOnLoad(this);
    }

    public string GetDOMAIN()
    {
        string domain = Environment.GetEnvironmentVariable("ZBM_SERVER");
        if (string.IsNullOrEmpty(domain))
            return DefaultDomain;
        return domain.EndsWith("/") ? domain : domain + "/";
    }

    // Login: registers the user (or finds them), takes the device's values, answers the user index and ranks.
    // The user is then logged in as the offline path does.
    public void ConnectUser()
    {
        User user = User.Instance;
        string id = UserID();

        if (Online() && id != null)
        {
            List<Record> records = Load();
            Record record = records.Find(r => r.id == id);
            if (record == null)
            {
                record = new Record();
                record.id = id;
                records.Add(record);
            }

            record.nickname = user.GetUserNickname();
            record.coin = user.GetUserCoin();
            record.maxStage = user.GetMaxStage();
            record.stageProgress = user.GetStageProgressString();
            if (ItemManager.Instance != null)
                record.itemLevel = ItemManager.Instance.GetItemLevelString();
            int[] scores = LocalScores(user);
            for (int i = 1; i < BoardCount; i++)
                record.scores[i] = Math.Max(record.scores[i], scores[i]);
            record.scores[0] = Total(record);
            Save(records);

            int index = records.IndexOf(record) + 1;
            user.SetUserIndex(index);
            ObscuredPrefs.SetInt("UserIndex", index);
            AnswerRanks(records, record);
        }

        user.login = true;
        if (Singleton<LobbyManager>.Instance != null)
            Singleton<LobbyManager>.Instance.GameServiceButtonInit();
    }

    // Offline login: the server can't be reached now; connect as soon as the network is back.
    public void ConnectUserTry()
    {
        StopCoroutine("ConnectWhenOnline");
        StartCoroutine("ConnectWhenOnline");
    }

    private IEnumerator ConnectWhenOnline()
    {
        yield return new WaitUntil(() => Online());
        ConnectUser();
    }

    // The item tables: this server holds none of its own, so the game keeps the values it loaded from XML/Item.
    public void GetItemValue()
    {
    }

    public void SetNickname()
    {
        Send(r => r.nickname = User.Instance.GetUserNickname());
    }

    public void ChangeCoin(int coin, int cash)
    {
        Send(r => r.coin += coin);
    }

    public void SetMaxStage()
    {
        Send(r => r.maxStage = User.Instance.GetMaxStage());
    }

    public void SetStageProgress()
    {
        Send(r => r.stageProgress = User.Instance.GetStageProgressString());
    }

    public void SetItemLevel()
    {
        Send(r => r.itemLevel = ItemManager.Instance.GetItemLevelString());
    }

    // A new best score of an arcade mode (Arcade: 1 Challenge .. 6 DONT_STOP_ME_NOW); the total is their sum.
    public void SetArcadeScore(int arcade, int score)
    {
        if (arcade < 1 || arcade >= BoardCount)
            return;

        Send(r =>
        {
            r.scores[arcade] = Math.Max(r.scores[arcade], score);
            r.scores[0] = Total(r);
        });
    }

    public void PlayTime(int sec)
    {
        Send(r => r.playTime += sec);
    }

    // The user's rank on every board (RankManager waits for GetRankIndex to count down).
    public IEnumerator GetMyRankCoroutine()
    {
        yield return null;

        try
        {
            string id = UserID();
            if (Online() && id != null)
            {
                List<Record> records = Load();
                Record record = records.Find(r => r.id == id);
                if (record != null)
                    AnswerRanks(records, record);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("GetMyRank: " + e.Message);
        }

        if (RankManager.Instance != null)
            RankManager.Instance.GetRankIndex--;
    }

    // The top of every board (as many rows as RankManager shows).
    public IEnumerator GetRankCoroutine()
    {
        yield return null;

        RankManager rank = RankManager.Instance;
        try
        {
            if (Online() && rank != null)
            {
                List<Record> records = Load();
                ObscuredString[][] nicknames = { rank.totalNickname, rank.challengeNickname, rank.noMercyNickname, rank.suddenDeathNickname, rank.doubleStepNickname, rank.offBeatNickname, rank.dontStopNickname };
                ObscuredString[][] scores = { rank.totalScore, rank.challengeScore, rank.noMercyScore, rank.suddenDeathScore, rank.doubleStepScore, rank.offBeatScore, rank.dontStopScore };

                for (int board = 0; board < BoardCount; board++)
                {
                    List<Record> ranking = Ranking(records, board);
                    for (int i = 0; i < ranking.Count && i < nicknames[board].Length && i < scores[board].Length; i++)
                    {
                        nicknames[board][i] = ranking[i].nickname;
                        scores[board][i] = ranking[i].scores[board].ToString();
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("GetRank: " + e.Message);
        }

        if (rank != null)
            rank.GetRankIndex--;
    }

    private void AnswerRanks(List<Record> records, Record record)
    {
        User user = User.Instance;
        user.SetUserTotalRank(RankOf(records, record, 0));
        user.SetUserChallengeRank(RankOf(records, record, 1));
        user.SetUserNoMercyRank(RankOf(records, record, 2));
        user.SetUserSuddenDeathRank(RankOf(records, record, 3));
        user.SetUserDoubleStepRank(RankOf(records, record, 4));
        user.SetUserOffBeatRank(RankOf(records, record, 5));
        user.SetUserDontStopRank(RankOf(records, record, 6));
    }

    // Users with a score on the board, best first (the earlier of two equal scores first); 0 = not ranked.
    private static int RankOf(List<Record> records, Record record, int board)
    {
        return Ranking(records, board).IndexOf(record) + 1;
    }

    private static List<Record> Ranking(List<Record> records, int board)
    {
        return records.Where(r => r.scores[board] > 0).OrderByDescending(r => r.scores[board]).ToList();
    }

    private static int Total(Record record)
    {
        int total = 0;
        for (int i = 1; i < BoardCount; i++)
            total += record.scores[i];
        return total;
    }

    private static int[] LocalScores(User user)
    {
        return new int[] { 0, user.GetUserChallengeScore(), user.GetUserNoMercyScore(), user.GetUserSuddenDeathScore(),
            user.GetUserDoubleStepScore(), user.GetUserOffBeatScore(), user.GetUserDontStopScore() };
    }

    // A request about the logged-in user: applied and saved if it reaches the server and the user is registered.
    private Record Send(Action<Record> change)
    {
        string id = UserID();
        if (!Online() || id == null)
            return null;

        List<Record> records = Load();
        Record record = records.Find(r => r.id == id);
        if (record == null)
            return null;

        change(record);
        Save(records);
        return record;
    }

    private static bool Online()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    private static string UserID()
    {
        if (User.Instance == null)
            return null;
        ObscuredString id = User.Instance.GetUserID();
        if (id == null)
            return null;
        string value = id;
        return string.IsNullOrEmpty(value) ? null : value;
    }

    private static string FilePath()
    {
        return Path.Combine(Engine.DataFolder, FileName);
    }

    // One line a user: key=value fields separated by tabs.
    private static List<Record> Load()
    {
        List<Record> records = new List<Record>();
        string path = FilePath();
        if (!File.Exists(path))
            return records;

        foreach (string line in File.ReadAllLines(path))
        {
            if (line.Trim().Length == 0)
                continue;

            Record record = new Record();
            foreach (string field in line.Split('\t'))
            {
                int eq = field.IndexOf('=');
                if (eq < 0)
                    continue;
                string key = field.Substring(0, eq);
                string value = field.Substring(eq + 1);
                switch (key)
                {
                    case "ID": record.id = value; break;
                    case "Nickname": record.nickname = value; break;
                    case "Coin": record.coin = ToInt(value); break;
                    case "MaxStage": record.maxStage = ToInt(value); break;
                    case "StageProgress": record.stageProgress = value; break;
                    case "ItemLevel": record.itemLevel = value; break;
                    case "PlayTime": record.playTime = ToInt(value); break;
                    case "Scores":
                        string[] scores = value.Split(':');
                        for (int i = 0; i < scores.Length && i < BoardCount; i++)
                            record.scores[i] = ToInt(scores[i]);
                        break;
                }
            }
            if (record.id != null)
                records.Add(record);
        }
        return records;
    }

    private static void Save(List<Record> records)
    {
        StringBuilder sb = new StringBuilder();
        foreach (Record r in records)
        {
            sb.Append("ID=").Append(r.id);
            sb.Append("\tNickname=").Append(r.nickname);
            sb.Append("\tCoin=").Append(r.coin.ToString(CultureInfo.InvariantCulture));
            sb.Append("\tMaxStage=").Append(r.maxStage.ToString(CultureInfo.InvariantCulture));
            sb.Append("\tStageProgress=").Append(r.stageProgress);
            sb.Append("\tItemLevel=").Append(r.itemLevel);
            sb.Append("\tPlayTime=").Append(r.playTime.ToString(CultureInfo.InvariantCulture));
            sb.Append("\tScores=");
            for (int i = 0; i < BoardCount; i++)
            {
                if (i > 0)
                    sb.Append(':');
                sb.Append(r.scores[i].ToString(CultureInfo.InvariantCulture));
            }
            sb.Append('\n');
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath())));
        File.WriteAllText(FilePath(), sb.ToString());
    }

    private static int ToInt(string value)
    {
        int result;
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
    }
}
