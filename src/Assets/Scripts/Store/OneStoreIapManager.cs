using UnityEngine.Purchasing;

//원스토어 결제
//지급과 실패 처리는 MyInApp과 같다
public class OneStoreIapManager : Singleton<OneStoreIapManager>
{
    void Awake()
    {
        DontDestroyOnLoad(this);
    }

    public void BuyProduct(string productId)
    {
        UnityPurchasing.Purchase(productId, MyInApp.Instance.OnPurchased, MyInApp.Instance.OnFailed);
    }
}
