/*
 * Persistent, scene-placed singleton for app setup and shared helpers. Awake fixes the frame rate
 * and sleep timeout, then maps the device screen onto a 720x1280 reference and stores its extents
 * for other code. Start loads the cumulative play time and starts a 30-second coroutine that
 * flushes stopwatch time to prefs and the server. The pause, resume and quit hooks stop or start
 * that stopwatch and replace pending local notifications with reminders set as hour offsets from
 * now. The remaining methods split delimited rows into obscured arrays and raycast the UI at a
 * screen point.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using CodeStage;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using LitJson;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

//코드에서 명시적으로 새로만들어서 쓰는집합이 아니라 말그대로 씬에 배치해서 초기화하는 용도/컴포넌트로서의 용도
public class Manager: Singleton<Manager>
{
    //전체 화면 너비, 높이 관련 변수
    [System.NonSerialized]
    public float screenWidth, screenHeight, screenHalfWidth, screenHalfHeight, screenRate, standardRate;
    /// <summary>
    /// Edge and corner points of the reference screen, centred on the origin; ResolutionSetting
    /// fills them from the half width and half height.
    /// </summary>
    [System.NonSerialized]
    public Vector3 top, bottom, right, left, rightTop, rightBottom, leftTop, leftBottom;

    //암호화 된 퍼미션 변수 선언
    [System.NonSerialized]
    public ObscuredBool phonePermission = false, storagePermission = false;

    //전환될 씬의 이름
    [System.NonSerialized]
    public string loadingSceneName;
    //선택된 스테이지
    [System.NonSerialized]
    public int selectStage;
    [System.NonSerialized]
    public bool insertCoin;

    //최초 접속 날짜 및 누적 플레이 타임
    public System.DateTime connectDate;
    [System.NonSerialized]
    public int cumulativePlayTime;

    [System.NonSerialized]
    public string log;
    //본 게임에서 자주 쓸 수 있을 컬러 코드들
    [System.NonSerialized]
    public readonly Color
        colorGray = new Color32(100, 100, 100, 255),
        colorA = new Color32(255, 255, 255, 0);
    /// <summary>
    /// Twelve entries, as many as each sprite array below; without NonSerialized this array is
    /// serialized, so inspector values can replace these defaults.
    /// </summary>
    public Color[] 
        zodiacColors = new Color[]
        {
            new Color(1f, 0f, 0f, 1f),
            new Color(1f, 0.404f, 0f, 1f),
            new Color(1f, 0.855f, 0f, 1f),
            new Color(0.807f, 1f, 0f, 1f),
            new Color(0.22f, 1f, 0f, 1f),
            new Color(0f, 1f, 0.69f, 1f),
            new Color(0f, 0.859f, 1f, 1f),
            new Color(0f, 0.525f, 1f, 1f),
            new Color(0f, 0.216f, 1f, 1f),
            new Color(0.412f, 0f, 1f, 1f),
            new Color(0.608f, 0f, 1f, 1f),
            new Color(1f, 0f, 0.667f, 1f)
        };
    /// <summary>
    /// Four fixed colours that the inspector cannot override because the field is not serialized.
    /// </summary>
    [System.NonSerialized]
    public readonly Color[]
        blockColors = new Color[]
        {
            new Color(1f, 1f, 0f, 1f),
            new Color(1f, 0f, 0f, 1f),
            new Color(0f, 1f, 0f, 1f),
            new Color(0f, 0f, 1f, 1f)
        };

    //색별 스프라이트
    public Sprite[] zodiacSprite = new Sprite[12];
    public Sprite[] zodiacLockSprite = new Sprite[12];
    public Sprite[] zodiacClearSprite = new Sprite[12];

    /// <summary>
    /// Holds only the play time since the last flush, because PlayTimeCheck resets it every 30
    /// seconds and quit adds whatever remains.
    /// </summary>
    public Stopwatch sw = new Stopwatch(); // 전체 시간을 체크할 스톱워치.

    //플랫폼별 링크들
    public readonly ObscuredString 
        appStoreAdress = "https://links.example/appstore",
        playStoreAdress = "https://links.example/playstore";

    [System.NonSerialized]
    public ObscuredBool crtEffect = true;

    //초기화
    void Awake()
    {
        // Awake runs before any Start, so components that read the screen fields in their Start
        // see them already set.
        Shader.WarmupAllShaders();
        DontDestroyOnLoad(this);
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        ResolutionSetting();
    }

    void Start()
    {
        // Notifications left over from an earlier session are removed when the app opens.
        NotificationAndroid.Instance.CancelAll();
        NotificationAndroid.Instance.ClearAll();

        // On first launch the key is written as 0, so later GetInt calls find it.
        if (ObscuredPrefs.HasKey("PlayTime"))
        {
            cumulativePlayTime = ObscuredPrefs.GetInt("PlayTime");
        }
        else
        {
            cumulativePlayTime = 0;
            ObscuredPrefs.SetInt("PlayTime", 0);
        }

        // Started by name so that StopCoroutine("PlayTimeCheck") in OnApplicationQuit can stop it,
        // since stopping by string only works on coroutines started by string.
        StartCoroutine("PlayTimeCheck");
    }

    //어플이 활성화 되거나 비활성화 되었을 때
    void OnApplicationPause(bool pauseStatus)
    {
        // Going to background stops counting play time and schedules one reminder.
        if (pauseStatus)
        {
            sw.Stop();
            Vungle.onPause();

            NotificationAndroid.Instance.CancelAll();
            NotificationAndroid.Instance.ClearAll();

            // Offset in hours, target hour minus current hour; at 20 it gives 1 (21), at 5 it
            // gives 5 (10), at 22 it gives 12 (10 next day), otherwise 3.
            int time = System.DateTime.Now.Hour + 3;
            if (System.DateTime.Now.Hour < 21 && time > 21)
            {
                time = 21 - System.DateTime.Now.Hour;
            }
            else if (System.DateTime.Now.Hour < 10 && time < 10)
            {
                time = 10 - System.DateTime.Now.Hour;
            }
            else if (System.DateTime.Now.Hour >= 21)
            {
                time = (24 - System.DateTime.Now.Hour) + 10;
            }
            else
            {
                time -= System.DateTime.Now.Hour;
            }

            if (time > 0)
                NotificationAndroid.Instance.SimpleNotificationSchedule(1, "ZBM", Singleton<StringManager>.Instance.stringList["PushMessage"][(int)Singleton<AppInfomation>.Instance.countryIndex], time, 0, 0);
        }
        else
        {
            // Resuming restarts the play-time count and drops the reminder set on pause.
            sw.Start();
            Vungle.onResume();

            NotificationAndroid.Instance.CancelAll();
            NotificationAndroid.Instance.ClearAll();
        }
    }

    //애플리케이션이 종료 될시
    void OnApplicationQuit()
    {
        // Collects the seconds since the last 30-second flush so the partial interval is not lost.
        StopCoroutine("PlayTimeCheck");
        sw.Stop();
        long longMilliseconds = sw.ElapsedMilliseconds;
        // Rounds to whole seconds, so 29,600 ms adds 30 and 400 ms adds 0.
        int sec = (int)Mathf.Round((float)longMilliseconds * 0.001f);
        cumulativePlayTime += sec;
        ObscuredPrefs.SetInt("PlayTime", cumulativePlayTime);

        // The server receives only this increment, not the cumulative total.
        Singleton<ServerInterface_Secure>.Instance.PlayTime(sec);

        NotificationAndroid.Instance.CancelAll();
        NotificationAndroid.Instance.ClearAll();

        // Same scheme as on pause, but 5 hours ahead; at 18 it gives 3 (21), at 3 it gives 7 (10),
        // at 12 it gives 5 (17).
        int time = System.DateTime.Now.Hour + 5;
        if (System.DateTime.Now.Hour < 21 && time > 21)
        {
            time = 21 - System.DateTime.Now.Hour;
        }
        else if (System.DateTime.Now.Hour < 10 && time < 10)
        {
            time = 10 - System.DateTime.Now.Hour;
        }
        else if (System.DateTime.Now.Hour >= 21)
        {
            time = (24 - System.DateTime.Now.Hour) + 10;
        }
        else
        {
            time -= System.DateTime.Now.Hour;
        }

        if (time > 0)
            NotificationAndroid.Instance.SimpleNotificationSchedule(1, "ZBM", Singleton<StringManager>.Instance.stringList["PushMessage"][(int)Singleton<AppInfomation>.Instance.countryIndex], time, 0, 0);

        // Second offset, 12 hours ahead; from 10 to 15 it aims at 21, from 16 to 21 at 10 the next
        // day, before 10 it stays 12, and at 22 or 23 it stays hour plus 12.
        int time2 = System.DateTime.Now.Hour + 12;
        if (System.DateTime.Now.Hour < 16 && time2 > 21)
        {
            time2 = 21 - System.DateTime.Now.Hour;
        }
        else if (System.DateTime.Now.Hour >= 16)
        {
            if (System.DateTime.Now.Hour <= 21)
                time2 = (24 - System.DateTime.Now.Hour) + 10;
        }
        else
        {
            time2 -= System.DateTime.Now.Hour;
        }

        // Skips the second reminder when it lands within two hours of the first; at 15 the offsets
        // are 5 and 6, so only notification 1 is set.
        if (Mathf.Abs(time2 - time) > 2)
            NotificationAndroid.Instance.SimpleNotificationSchedule(2, "ZBM", Singleton<StringManager>.Instance.stringList["PushMessage"][(int)Singleton<AppInfomation>.Instance.countryIndex], time2, 0, 0);
    }


    //해상도 관련 함수
    void ResolutionSetting()
    {
        //해상도 비율이 16:9보다 작을 경우
        if ((1280f / 720f) > Convert.ToSingle(Screen.height) / Convert.ToSingle(Screen.width))
        {
            // Screen wider than 16:9, so the width is fixed at 720; for 1080x1440, adjust is
            // 0.667, the height becomes 960, screenRate 0.75, and the resolution 720x960.
            standardRate = Screen.width / 720f;
            float adjust = 720f / Screen.width;

            screenHeight = Screen.height * adjust;
            screenWidth = 720f;

            screenRate = screenHeight / 1280f;
            Screen.SetResolution((int)Mathf.Round(Screen.width * adjust), (int)Mathf.Round(Screen.height * adjust), true);
        }
        else if ((1280f / 720f) < Convert.ToSingle(Screen.height) / Convert.ToSingle(Screen.width))
        {
            // 해상도 비율이 16:9보다 클 경우
            standardRate = Screen.height / 1280f;
            // Screen taller than 16:9, so the height is fixed at 1280; for 1080x2340, adjust is
            // 0.547, the width becomes about 590.8, screenRate about 0.82, standardRate about
            // 1.83.
            float adjust = 1280f / Screen.height;

            screenHeight = 1280f;
            screenWidth = Screen.width * adjust;

            screenRate = screenWidth / 720f;
            Screen.SetResolution((int)Mathf.Round(Screen.width * adjust), (int)Mathf.Round(Screen.height * adjust), true);
        }
        else
        {
            // Exact 16:9, so the reference size is used unchanged and screenRate is 1.
            standardRate = Screen.width / 720f;
            screenHeight = 1280f;
            screenWidth = 720f;
            screenRate = 1f;
            float adjust = 720f / Screen.width;
            Screen.SetResolution((int)Mathf.Round(Screen.width * adjust), (int)Mathf.Round(Screen.height * adjust), true);
        }

        //각 화면 위치의 포지션을 변수에저장
        screenHalfWidth = screenWidth * 0.5f;
        // Half sizes place the origin at the screen centre for all eight points below.
        screenHalfHeight = screenHeight * 0.5f;
        top = Vector3.up * screenHalfHeight;
        bottom = Vector3.down * screenHalfHeight;
        right = Vector3.right * screenHalfWidth;
        left = Vector3.left * screenHalfWidth;
        rightTop = new Vector3(screenHalfWidth, screenHalfHeight, 0);
        rightBottom = new Vector3(screenHalfWidth, -screenHalfHeight, 0);
        leftTop = new Vector3(-screenHalfWidth, screenHalfHeight, 0);
        leftBottom = new Vector3(-screenHalfWidth, -screenHalfHeight, 0);
    }

    //누적 플레이시간(30초 마다 지속적으로 체크)
    IEnumerator PlayTimeCheck()
    {
        while (true)
        {
            // Runs until stopped by name in OnApplicationQuit.
            yield return new WaitForSeconds(30);

            long longMilliseconds = sw.ElapsedMilliseconds;
            int sec = (int)Mathf.Round((float)longMilliseconds * 0.001f);
            // Resetting after each read makes every flush add only the new interval, so no time is
            // counted twice.
            sw.Reset();
            sw.Start();

            cumulativePlayTime += sec;
            ObscuredPrefs.SetInt("PlayTime", cumulativePlayTime);

            Singleton<ServerInterface_Secure>.Instance.PlayTime(sec);
            // Called after the cumulative value is saved, so it sees the updated total.
            AchievementManager.Instance.PlayTime();
        }
    }

    public ObscuredString[] StringParser(string row, params char[] separator)
    {
        // Split keeps empty entries, so an empty row gives one empty string and "a,,b" gives three
        // items.
        string[] splitString = row.Split(separator);
        ObscuredString[] returnString = new ObscuredString[splitString.Length];
        for (int i = 0; i < splitString.Length; i++)
        {
            returnString[i] = splitString[i];
        }
        return returnString;
    }

    public ObscuredInt[] StringParserToInt(string row, params char[] separator)
    {
        string[] splitString = row.Split(separator);
        ObscuredInt[] returnInt = new ObscuredInt[splitString.Length];
        for (int i = 0; i < splitString.Length; i++)
        {
            // int.Parse throws on empty or non-numeric pieces, so one bad field aborts the whole
            // row.
            returnInt[i] = int.Parse(splitString[i]);
        }
        return returnInt;
    }

    public ObscuredFloat[] StringParserToFloat(string row, params char[] separator)
    {
        string[] splitString = row.Split(separator);
        ObscuredFloat[] returnFloat = new ObscuredFloat[splitString.Length];
        for (int i = 0; i < splitString.Length; i++)
        {
            // float.Parse uses the current culture's decimal separator.
            returnFloat[i] = float.Parse(splitString[i]);
        }
        return returnFloat;
    }

    //UGUI가 현재 Event 대상인지 검색하는 함수
    public bool IsPointerOverUIObject()
    {
        // A touch-only device reports the latest touch through Input.mousePosition; the overload
        // below takes an explicit point instead.
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

        // True if any raycaster of the current EventSystem hits a UI element at that point.
        return results.Count > 0;
    }

    //UGUI가 현재 Event 대상인지 검색하는 함수
    public bool IsPointerOverUIObject(Vector2 pos)
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = pos;

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

        return results.Count > 0;
    }

    //이벤트가 발생한 UI명을 리턴하는 함수
    public string GetPointerOverUIObjectName()
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

        if (results.Count != 0)
        {
            // RaycastAll sorts its results, so the first entry is the frontmost hit; the method
            // returns null when nothing is hit.
            return results[0].gameObject.name;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Same lookup at an explicit screen position, such as one specific touch.
    /// </summary>
    public string GetPointerOverUIObjectName(Vector2 pos)
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = pos;

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

        if (results.Count != 0)
        {
            return results[0].gameObject.name;
        }
        else
        {
            return null;
        }
    }
}
