/*
 * Holds the player's profile as a singleton: identity, coins, per-mode scores and ranks, stage
 * progress and purchase flags, all in obscured types. Setters for coins, scores, nickname, max
 * stage, stage progress and flags also write the new value to ObscuredPrefs, while ranks, IDs and
 * buy number stay in memory only. ServerConnect is the load path: it restores every persisted
 * value from ObscuredPrefs, or seeds a default and writes it back, then loads item data and
 * contacts the server or falls back to offline mode. LogInTimeOut can start that load when no
 * login arrived in time, and GetUniqueID builds a random hexadecimal identifier.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Xml;
using System.Text;
using System.Security.Cryptography;

public class User : Singleton<User> {

    /// <summary>
    /// NonSerialized keeps Unity from saving this flag with the object. It is read by LogInTimeOut
    /// and set to true by ServerConnect when there is no network.
    /// </summary>
    [NonSerialized]
    public bool login = false;

    ObscuredString _userUniqueID;
    ObscuredString _userID;
    ObscuredString _userNickname;
    ObscuredInt _userBuyNumber;

    /// <summary>
    /// Matches the default that ServerConnect writes under the "UserIndex" key when none is stored
    /// yet.
    /// </summary>
    ObscuredInt _userIndex = -99;
    ObscuredInt _userCoin = 0;
    ObscuredInt _userTotalRank;
    ObscuredInt _userTotalScore;
    ObscuredInt _userChallengeRank;
    ObscuredInt _userChallengeScore;
    ObscuredInt _userNoMercyRank;
    ObscuredInt _userNoMercyScore;
    ObscuredInt _userSuddenDeathRank;
    ObscuredInt _userSuddenDeathScore;
    ObscuredInt _userDoubleStepRank;
    ObscuredInt _userDoubleStepScore;
    ObscuredInt _userOffBeatRank;
    ObscuredInt _userOffBeatScore;
    ObscuredInt _userDontStopRank;
    ObscuredInt _userDontStopScore;

	/// <summary>
	/// Stage numbers start at 1, so the lowest stage counts as reached even before anything is
	/// loaded.
	/// </summary>
	ObscuredInt _maxStage = 1;
    /// <summary>
    /// One completion rate per stage, indexed by stage number minus one. GetMaxStageProgress and
    /// GetStageProgressString assume at least ZODIAC.TOTAL entries.
    /// </summary>
    ObscuredFloat[] _stageProgress = new ObscuredFloat[(int)ZODIAC.TOTAL];

	ObscuredBool _removeAD = false;
    ObscuredBool _scoreDouble = false;
    ObscuredBool _coinDouble = false;

    public ObscuredInt GetUserIndex()
    {
        return _userIndex;
    }

    public void SetUserIndex(ObscuredInt index)
    {
        _userIndex = index;
    }

    public ObscuredString GetUserUniqueID()
    {
        return _userUniqueID;
    }

    public void SetUserUniqueID(ObscuredString id)
    {
        _userUniqueID = id;
    }

    public ObscuredString GetUserID()
    {
        return _userID;
    }

    public void SetUserID(ObscuredString id)
    {
        _userID = id;
    }

    public ObscuredString GetUserNickname()
    {
        return _userNickname;
    }

    public void SetUserNickname(ObscuredString nicknameid)
    {
        _userNickname = nicknameid;

        ObscuredPrefs.SetString("Nickname", _userNickname);
    }

    public ObscuredInt GetUserBuyNumber()
    {
        return _userBuyNumber;
    }

    public void SetUserBuyNumber(ObscuredInt userBuyNumber)
    {
        _userBuyNumber = userBuyNumber;
    }

    public ObscuredInt GetUserCoin()
    {
        return _userCoin;
    }

    public void SetUserCoin(ObscuredInt coin)
    {
        _userCoin = coin;

        ObscuredPrefs.SetInt("Coin", _userCoin);
    }

    /// <summary>
    /// The coin argument is a delta. The local total and the saved value get the new sum, but only
    /// the delta itself is passed to the server.
    /// </summary>
    public void AddUserCoin(ObscuredInt coin)
    {
        _userCoin += coin;

        ObscuredPrefs.SetInt("Coin", _userCoin);
        Singleton<ServerInterface_Secure>.Instance.ChangeCoin(coin, 0);
    }

    public ObscuredInt GetMaxStage()
    {
        return _maxStage;
    }

    public void SetMaxStage(ObscuredInt stageNumber)
    {
        // Only raises the stored stage and never past ZODIAC.TOTAL. With _maxStage 3, a value of 5
        // is saved, while 2 or 3 leaves everything unchanged and nothing is written.
        if (_maxStage < stageNumber && stageNumber <= (int)ZODIAC.TOTAL)
        {
            _maxStage = stageNumber;

            ObscuredPrefs.SetInt("MaxStage", _maxStage);
        }
    }

    public ObscuredFloat GetMaxStageProgress()
    { 
        // Stages are 1-based and the array is 0-based, hence the minus one. The stored rate is a
        // fraction, so 0.45 comes back as 45.
        return (float)_stageProgress[_maxStage - 1] * 100;
    }

    public ObscuredFloat GetStageProgress(ObscuredInt index)
    {
        return _stageProgress[index];
    }

    public void SetStageProgress(ObscuredInt index, ObscuredFloat rate)
    {
        // Keeps the best rate per stage: a lower or equal rate is ignored. When a rate is
        // accepted, the whole array is serialized and saved again.
        if (_stageProgress[index] < rate)
        {
            _stageProgress[index] = rate;

            ObscuredString progressString = GetStageProgressString();
            ObscuredPrefs.SetString("StageProgress", progressString);
        }
    }

    public ObscuredString GetStageProgressString()
    {
        StringBuilder builder = new StringBuilder();

        // Writes every stage as a two-decimal number followed by a colon. Rates 0.5 and 1 give
        // "0.50:1.00:", and the trailing colon is then removed. ServerConnect parses this same
        // colon-separated format when it loads.
        for (ZODIAC zodiac = ZODIAC.ARIES; (int)zodiac < (int)ZODIAC.TOTAL; zodiac++)
        {
            builder.AppendFormat("{0:0.00}:", _stageProgress[(int)zodiac]);
        }
        builder.Remove(builder.Length - 1, 1);

        return builder.ToString();
    }

    public void SetStageProgressArray(ObscuredFloat[] array)
    {
        // Replaces the array reference without writing to ObscuredPrefs, so the values are saved
        // only when SetStageProgress next accepts a rate.
        _stageProgress = array;
    }

    public ObscuredInt GetUserTotalRank()
    {
        return _userTotalRank;
    }

    public void SetUserTotalRank(ObscuredInt rank)
    {
        _userTotalRank = rank;
    }

    public ObscuredInt GetUserTotalScore()
    {
        return _userTotalScore;
    }

    public void SetUserTotalScore(ObscuredInt score)
    {
        _userTotalScore = score;

        ObscuredPrefs.SetInt("TotalScore", _userTotalScore);
    }

    public void SetUserTotalScore()
    {
        // Recomputes the total from the six mode scores and ignores the stored total. With 100
        // challenge, 250 no-mercy and 0 in the other modes, the total becomes 350.
        _userTotalScore = _userChallengeScore + _userNoMercyScore + _userSuddenDeathScore  +_userDoubleStepScore + _userOffBeatScore + _userDontStopScore;
        ObscuredPrefs.SetInt("TotalScore", _userTotalScore);
    }

    public ObscuredInt GetUserChallengeRank()
    {
        return _userChallengeRank;
    }

    public void SetUserChallengeRank(ObscuredInt rank)
    {
        _userChallengeRank = rank;
    }

    public ObscuredInt GetUserChallengeScore()
    {
        return _userChallengeScore;
    }

    public void SetUserChallengeScore(ObscuredInt score)
    {
        _userChallengeScore = score;

        ObscuredPrefs.SetInt("ChallengeScore", _userChallengeScore);
    }

    public ObscuredInt GetUserNoMercyRank()
    {
        return _userNoMercyRank;
    }

    public void SetUserNoMercyRank(ObscuredInt rank)
    {
        _userNoMercyRank = rank;
    }

    public ObscuredInt GetUserNoMercyScore()
    {
        return _userNoMercyScore;
    }

    public void SetUserNoMercyScore(ObscuredInt score)
    {
        _userNoMercyScore = score;

        ObscuredPrefs.SetInt("NoMercyScore", _userNoMercyScore);
    }

    public ObscuredInt GetUserSuddenDeathRank()
    {
        return _userSuddenDeathRank;
    }

    public void SetUserSuddenDeathRank(ObscuredInt rank)
    {
        _userSuddenDeathRank = rank;
    }

    public ObscuredInt GetUserSuddenDeathScore()
    {
        return _userSuddenDeathScore;
    }

    public void SetUserSuddenDeathScore(ObscuredInt score)
    {
        _userSuddenDeathScore = score;

        ObscuredPrefs.SetInt("SuddenDeathScore", _userSuddenDeathScore);
    }

    public ObscuredInt GetUserDoubleStepRank()
    {
        return _userDoubleStepRank;
    }

    public void SetUserDoubleStepRank(ObscuredInt rank)
    {
        _userDoubleStepRank = rank;
    }

    public ObscuredInt GetUserDoubleStepScore()
    {
        return _userDoubleStepScore;
    }

    public void SetUserDoubleStepScore(ObscuredInt score)
    {
        _userDoubleStepScore = score;

        ObscuredPrefs.SetInt("DoubleStepScore", _userDoubleStepScore);
    }

    public ObscuredInt GetUserOffBeatRank()
    {
        return _userOffBeatRank;
    }

    public void SetUserOffBeatRank(ObscuredInt rank)
    {
        _userOffBeatRank = rank;
    }

    public ObscuredInt GetUserOffBeatScore()
    {
        return _userOffBeatScore;
    }

    public void SetUserOffBeatScore(ObscuredInt score)
    {
        _userOffBeatScore = score;

        ObscuredPrefs.SetInt("OffBeatScore", _userOffBeatScore);
    }

    public ObscuredInt GetUserDontStopRank()
    {
        return _userDontStopRank;
    }

    public void SetUserDontStopRank(ObscuredInt rank)
    {
        _userDontStopRank = rank;
    }

    public ObscuredInt GetUserDontStopScore()
    {
        return _userDontStopScore;
    }

    public void SetUserDontStopScore(ObscuredInt score)
    {
        _userDontStopScore = score;

        ObscuredPrefs.SetInt("DontStopScore", _userDontStopScore);
    }

    public void SetRemoveAD(ObscuredBool remove)
    {
        _removeAD = remove;
        ObscuredPrefs.SetBool("RemoveAD", remove);
    }

    public ObscuredBool GetRemoveAD()
    {
        return _removeAD;
    }

    public void SetScoreDouble(ObscuredBool score)
    {
        _scoreDouble = score;
        ObscuredPrefs.SetBool("ScoreDouble", score);
    }

    public ObscuredBool GetScoreDouble()
    {
        return _scoreDouble;
    }

    public void SetCoinDouble(ObscuredBool coin)
    {
        _coinDouble = coin;
        ObscuredPrefs.SetBool("CoinDouble", coin);
    }

    public ObscuredBool GetCoinDouble()
    {
        return _coinDouble;
    }

    /// <summary>
    /// Meant to run as a coroutine. After the delay, if login is still false, the unique ID is used
    /// as the user ID and ServerConnect loads the profile.
    /// </summary>
    public IEnumerator LogInTimeOut(float time)
    {
        yield return new WaitForSeconds(time);

        if(login == false)
        {
            _userID = _userUniqueID;
            ServerConnect();
        }
    }

    public void ServerConnect()
    {
        // With no user ID set, nothing is loaded and the ScreenFade indicator counter is left
        // untouched.
        if(_userID != null)
        {
            // Each block below follows one pattern. It reads the saved key if present; otherwise
            // it assigns a default and writes it, so the key exists on every later launch.
            if (ObscuredPrefs.HasKey("UserIndex"))
            {
                _userIndex = ObscuredPrefs.GetInt("UserIndex");
            }
            else
            {
                _userIndex = -99;
                ObscuredPrefs.SetInt("UserIndex", -99);
            }

            if (ObscuredPrefs.HasKey("MaxStage"))
            {
                _maxStage = ObscuredPrefs.GetInt("MaxStage");
            }
            else
            {
                _maxStage = 1;
                ObscuredPrefs.SetInt("MaxStage", 1);
            }

            if (ObscuredPrefs.HasKey("StageProgress"))
            {
                // Stage progress comes back as the colon-separated string written by
                // SetStageProgress and is parsed into floats.
                _stageProgress = Singleton<Manager>.Instance.StringParserToFloat(ObscuredPrefs.GetString("StageProgress"), new char[] { ':' });
            }
            else
            {
                // The default holds twelve zero rates in the same format GetStageProgressString
                // produces.
                string defaultProgress = "0.00:0.00:0.00:0.00:0.00:0.00:0.00:0.00:0.00:0.00:0.00:0.00";
                _stageProgress = Singleton<Manager>.Instance.StringParserToFloat(defaultProgress, new char[] { ':' });
                ObscuredPrefs.SetString("StageProgress", defaultProgress);
            }

            if (ObscuredPrefs.HasKey("Coin"))
            {
                _userCoin = ObscuredPrefs.GetInt("Coin");
            }
            else
            {
                _userCoin = 0;
                ObscuredPrefs.SetInt("Coin", 0);
            }

            if (ObscuredPrefs.HasKey("ItemLevel"))
            {
                string itemLevel = ObscuredPrefs.GetString("ItemLevel");
                Singleton<ItemManager>.Instance.SetItemLevelArray(Singleton<Manager>.Instance.StringParserToInt(itemLevel, new char[] { ':' }));
            }
            else
            {
                // Item levels use the same colon-separated format, parsed as integers and handed
                // to ItemManager.
                string defaultItemLevel = "00:00:00:00:00:00:00:00:00:00:00:00";
                Singleton<ItemManager>.Instance.SetItemLevelArray(Singleton<Manager>.Instance.StringParserToInt(defaultItemLevel, new char[] { ':' }));
                ObscuredPrefs.SetString("ItemLevel", defaultItemLevel);
            }

            if (ObscuredPrefs.HasKey("Nickname"))
            {
                _userNickname = ObscuredPrefs.GetString("Nickname");
            }
            else
            {
                _userNickname = "NONE";
                ObscuredPrefs.SetString("Nickname", _userNickname);
            }

            // The total, challenge, no-mercy and sudden-death ranks are reset to 0 on every load,
            // since ranks are never persisted. The double-step, off-beat and don't-stop ranks are
            // not touched here.
            _userTotalRank = 0;
            if (ObscuredPrefs.HasKey("TotalScore"))
            {
                _userTotalScore = ObscuredPrefs.GetInt("TotalScore");
            }
            else
            {
                _userTotalScore = 0;
                ObscuredPrefs.SetInt("TotalScore", 0);
            }

            _userChallengeRank = 0;
            if (ObscuredPrefs.HasKey("ChallengeScore"))
            {
                _userChallengeScore = ObscuredPrefs.GetInt("ChallengeScore");
            }
            else
            {
                _userChallengeScore = 0;
                ObscuredPrefs.SetInt("ChallengeScore", 0);
            }

            _userNoMercyRank = 0;
            if (ObscuredPrefs.HasKey("NoMercyScore"))
            {
                _userNoMercyScore = ObscuredPrefs.GetInt("NoMercyScore");
            }
            else
            {
                _userNoMercyScore = 0;
                ObscuredPrefs.SetInt("NoMercyScore", 0);
            }

            _userSuddenDeathRank = 0;
            if (ObscuredPrefs.HasKey("SuddenDeathScore"))
            {
                _userSuddenDeathScore = ObscuredPrefs.GetInt("SuddenDeathScore");
            }
            else
            {
                _userSuddenDeathScore = 0;
                ObscuredPrefs.SetInt("SuddenDeathScore", 0);
            }

            if (ObscuredPrefs.HasKey("DoubleStepScore"))
            {
                _userDoubleStepScore = ObscuredPrefs.GetInt("DoubleStepScore");
            }
            else
            {
                _userDoubleStepScore = 0;
                ObscuredPrefs.SetInt("DoubleStepScore", 0);
            }

            if (ObscuredPrefs.HasKey("OffBeatScore"))
            {
                _userOffBeatScore = ObscuredPrefs.GetInt("OffBeatScore");
            }
            else
            {
                _userOffBeatScore = 0;
                ObscuredPrefs.SetInt("OffBeatScore", 0);
            }

            if (ObscuredPrefs.HasKey("DontStopScore"))
            {
                _userDontStopScore = ObscuredPrefs.GetInt("DontStopScore");
            }
            else
            {
                _userDontStopScore = 0;
                ObscuredPrefs.SetInt("DontStopScore", 0);
            }

            if (ObscuredPrefs.HasKey("RemoveAD"))
            {
                _removeAD = ObscuredPrefs.GetBool("RemoveAD");
            }
            else
            {
                _removeAD = false;
                ObscuredPrefs.SetBool("RemoveAD", false);
            }

            if (ObscuredPrefs.HasKey("ScoreDouble"))
            {
                _scoreDouble = ObscuredPrefs.GetBool("ScoreDouble");
            }
            else
            {
                _scoreDouble = false;
                ObscuredPrefs.SetBool("ScoreDouble", false);
            }

            if (ObscuredPrefs.HasKey("CoinDouble"))
            {
                _coinDouble = ObscuredPrefs.GetBool("CoinDouble");
            }
            else
            {
                _coinDouble = false;
                ObscuredPrefs.SetBool("CoinDouble", false);
            }

            // The item definitions come from a bundled XML resource. Because the resolver is null,
            // external entities and DTDs in the text are not fetched. ItemManager receives the
            // document first and is initialized afterwards, so the item data is in place before
            // ItemInit runs.
            TextAsset itemAsset = (TextAsset)Resources.Load("XML/Item");
            XmlDocument itemDocument = new XmlDocument();
            itemDocument.XmlResolver = null;
            itemDocument.LoadXml(itemAsset.text);
            Singleton<ItemManager>.Instance.SetXMLValue(itemDocument);
            Singleton<ItemManager>.Instance.ItemInit();
            Singleton<ItemManager>.Instance.SelectedItemInit();

            // With a network, login is left to the server calls. Without one, the user is marked
            // logged in locally right away, and the lobby's game-service buttons are set up if a
            // lobby exists.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                Singleton<ServerInterface_Secure>.Instance.GetItemValue();
                Singleton<ServerInterface_Secure>.Instance.ConnectUser();
            }
            else
            {
                Singleton<ServerInterface_Secure>.Instance.ConnectUserTry();
                login = true;
                if (Singleton<LobbyManager>.Instance != null)
                    Singleton<LobbyManager>.Instance.GameServiceButtonInit();

            }

            // Releases one hold on the screen indicator counter. The check keeps the counter from
            // going below zero.
            if (Singleton<ScreenFade>.Instance.isIndicator > 0)
                Singleton<ScreenFade>.Instance.isIndicator--;
        }
    }

	public string GetUniqueID()
	{
		// The ID joins four unpadded hexadecimal numbers: seconds since a fixed start date, game
		// time in microseconds, a random number below one billion, and the seconds between now
		// shifted by up to 9999 random hours and a random date. Because the parts are not padded,
		// the ID has no fixed length and the parts cannot be split back out.
		RandomNumberGenerator gen = RandomNumberGenerator.Create();
		DateTime start = new DateTime(1990, 6, 16, 6, 10, 19, DateTimeKind.Utc);//고유넘버 만들기
		// Random ranges are half-open, so the year is 1990 to 2015, the month 1 to 12 and the day
		// 1 to 28. Every combination is therefore a valid calendar date, including any February.
		DateTime end = new DateTime(NextRandom(gen, 1990, 2016), NextRandom(gen, 1, 13), NextRandom(gen, 1, 29), NextRandom(gen, 0, 24), NextRandom(gen, 0, 60), NextRandom(gen, 0, 60), DateTimeKind.Utc);

		double seconds = (DateTime.UtcNow - start).TotalSeconds;
		double delta = (DateTime.UtcNow.AddHours(NextRandom(gen, 0, 10000)) - end).TotalSeconds;

		//Uniqueid = number1 + number2 + number3 + number4
		string uniqueID = string.Format("{0:X}", Convert.ToInt32(seconds)) + string.Format("{0:X}", Convert.ToInt64(Time.time * 1000000)) + string.Format("{0:X}", NextRandom(gen, 0, 1000000000)) + string.Format("{0:X}", Convert.ToInt32(delta));

		Debug.Log("Generated Unique ID: " + uniqueID);
		return uniqueID;
	}

	/// <summary>
	/// Returns a value in the range from minValue up to but not including maxValue, built from four
	/// random bytes. For the range 1 to 13, a raw value of 27 gives 27 % 12 = 3, so the result is
	/// 4. The range must be positive, because a width of zero would divide by zero.
	/// </summary>
	private static int NextRandom(RandomNumberGenerator gen, int minValue, int maxValue)
	{
		byte[] bytes = new byte[4];
		gen.GetBytes(bytes);
		uint value = BitConverter.ToUInt32(bytes, 0);
		return minValue + (int)(value % (uint)(maxValue - minValue));
	}


}
