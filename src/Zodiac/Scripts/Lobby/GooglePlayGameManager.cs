using UnityEngine;

//구글 플레이 게임 로그인, 업적 화면
//로그인 성공 여부와 관계없이 유저 로그인(User.ServerConnect)을 시작: 실패하면 기기 고유 ID로 로그인
public class GooglePlayGameManager : Singleton<GooglePlayGameManager>
{
    private const float logInTimeOut = 10f;   // 로그인 응답이 없을 때 기기 고유 ID로 로그인하기까지의 시간

    void Awake()
    {
        DontDestroyOnLoad(this);
    }

    //게임 시작 시 로그인 (로비 인트로)
    public void InitializeGPGS()
    {
        StartCoroutine(User.Instance.LogInTimeOut(logInTimeOut));

        Social.localUser.Authenticate((bool success) =>
        {
            if (success)
            {
                User.Instance.SetUserID(Social.localUser.id);
                User.Instance.ServerConnect();
            }
            else
            {
                // 기기 고유 ID로 로그인
                StartCoroutine(User.Instance.LogInTimeOut(0f));
            }
        });
    }

    public bool isAuthenticated()
    {
        return Social.localUser.authenticated;
    }

    //로그인 버튼, b: 결과를 로비 버튼에 반영
    public void LoginGPGS(bool b)
    {
        Social.localUser.Authenticate((bool success) =>
        {
            if (b && LobbyManager.Instance != null)
            {
                LobbyManager.Instance.GameServiceButtonInit();
            }
        });
    }

    public void ShowAchievmentUI()
    {
        if (isAuthenticated())
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            LoginGPGS(true);
        }
    }
}
