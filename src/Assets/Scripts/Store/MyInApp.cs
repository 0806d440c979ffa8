/*
 * Starts purchases through UnityPurchasing and, on success, turns the product id into a reward.
 * Coin packs credit coins to User and play the store's coin effect; the other products set
 * permanent flags for ad removal and doubled score or coins. DontDestroyOnLoad keeps the object
 * across scene loads. A failed purchase only opens the store's failure popup.
 */
using UnityEngine;
using UnityEngine.Purchasing;

//구글 플레이 / 앱스토어 결제
//결제되면 상점 팝업이 약속한 것을 지급하고 StoreManager.PurchaseComplete(), 실패하면 purchaseFailPopup
public class MyInApp : Singleton<MyInApp>
{
    void Awake()
    {
        DontDestroyOnLoad(this);
    }

    public void BuyProduct(string productId)
    {
        UnityPurchasing.Purchase(productId, OnPurchased, OnFailed);
    }

    void OnPurchased(string productId)
    {
        switch (productId)
        {
            // 코인: StoreManager의 purchaseCoin + 보너스 (purchaseCoinBonusRate, StoreManager.cs:143-145)
            case "cash1000":
                // Any bonus is already added into the amount, so cash5000 credits 60000 in a
                // single AddCoin call with one coin effect.
                AddCoin(10000);
                break;
            case "cash3000":
                AddCoin(30000 + 3000);
                break;
            case "cash5000":
                AddCoin(50000 + 10000);
                break;
            case "cash10000":
                AddCoin(100000 + 30000);
                break;
            // 별자리 세트: 광고 제거 + 점수 2배 + 코인 2배
            case "zodiacset":
                User.Instance.SetRemoveAD(true);
                User.Instance.SetScoreDouble(true);
                User.Instance.SetCoinDouble(true);
                break;
            case "scoredouble":
                User.Instance.SetScoreDouble(true);
                break;
            case "coindouble":
                User.Instance.SetCoinDouble(true);
                break;
            case "removead":
                User.Instance.SetRemoveAD(true);
                break;
            // An unknown id is logged and the method returns early, so PurchaseComplete is not
            // called for it.
            default:
                Debug.LogError("Unknown product: " + productId);
                return;
        }

        // Reached for each known product after its reward is applied, and skipped when no
        // StoreManager is loaded.
        if (StoreManager.Instance != null)
        {
            StoreManager.Instance.PurchaseComplete();
        }
    }

    void AddCoin(int coin)
    {
        User.Instance.AddUserCoin(coin);

        if (StoreManager.Instance != null)
        {
            StoreManager.Instance.CoinChangeEffect(coin);
        }
    }

    void OnFailed(string productId, string reason)
    {
        if (StoreManager.Instance != null)
        {
            StoreManager.Instance.purchaseFailPopup.SetActive(true);
        }
    }
}
