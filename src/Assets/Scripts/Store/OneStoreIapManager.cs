//원스토어 결제
//결제, 지급, 실패 처리는 MyInApp과 같은 경로
public class OneStoreIapManager : Singleton<OneStoreIapManager>
{
    void Awake()
    {
        DontDestroyOnLoad(this);
    }

    public void BuyProduct(string productId)
    {
        MyInApp.Instance.BuyProduct(productId);
    }
}
