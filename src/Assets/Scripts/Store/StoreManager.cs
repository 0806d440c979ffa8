/*
 * Runs the store screen: it shows the player's coin balance and product prices, opens an order
 * popup for the tapped product, sends the order to a rewarded ad or to the in-app store for the
 * current market, and shows a result popup when the purchase completes. Purchase records the
 * chosen index and product id in selectPurchaseNumber and selectPurchasePID, and PurchaseYes,
 * PurchaseComplete and the ad callbacks all read that shared selection. PurchaseComplete works out
 * which product finished from which order popup is still active, so that popup must stay open
 * until completion is reported. ProductInit marks owned one-time products as sold out, and it runs
 * again after each of those products is bought. Escape and the close buttons each shut only the
 * topmost popup, and when none is open Escape leaves for the lobby scene.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// StoreManager inhert Singleton class
/// <para> Display coin and information.</para>
/// <para>Purchase zodiacset, double, removead, viewad, coin.</para>
/// </summary>
public class StoreManager : Singleton<StoreManager>
{
    /// <summary>Singleton class 'User'.</summary>
    private User _user;
    /// <summary>Reference of coin image UI.</summary>
    public Transform coinImage;
    /// <summary>Reference of user coin display text.</summary>
    public Text userCoinText;
    /// <summary>Reference of change coin display text.</summary>
    public Text userCoinChangeText;
    /// <summary>Position of coin text.</summary>
    private Vector3 coinTextPosition;
    /// <summary>Reference of title UI.</summary>
    public Transform title;
    /// <summary>Reference of line image UI.</summary>
    public Transform line;
    /// <summary>Reference of purchase list UI.</summary>
    public Transform purchaseList;
    /// <summary>Reference of purchase list UI.</summary>
    public Transform[] purchasePanel;

    /// <summary>Reference of popup UI.</summary>
    public GameObject zodiacSetPopup;
    /// <summary>Reference of popup UI.</summary>
    public GameObject scoreDoublePopup;
    /// <summary>Reference of popup UI.</summary>
    public GameObject coinDoublePopup;
    /// <summary>Reference of popup UI.</summary>
    public GameObject removeADPopup;
    /// <summary>Reference of popup UI.</summary>
    public GameObject viewADPopup;
    /// <summary>Reference of popup UI.</summary>
    public GameObject purchasePopup;

    /// <summary>Reference of price display object.</summary>
    public Text zodiacSetPriceText;
    /// <summary>Reference of price display object.</summary>
    public Text scoreDoublePriceText;
    /// <summary>Reference of price display object.</summary>
    public Text coinDoublePriceText;
    /// <summary>Reference of price display object.</summary>
    public Text removeADPriceText;
    /// <summary>Reference of price display object.</summary>
    public Text coin10000PriceText;
    /// <summary>Reference of price display object.</summary>
    public Text coin30000PriceText;
    /// <summary>Reference of price display object.</summary>
    public Text coin50000PriceText;
    /// <summary>Reference of price display object.</summary>
    public Text coin100000PriceText;
    /// <summary>Reference of price display object.</summary>
    public Text purchasePriceText;
    /// <summary>Reference of coin display object.</summary>
    public Text purchaseCoinText;
    /// <summary>Reference of bonus rate display object.</summary>
    public Text purchaseCoinBonusText;
    /// <summary>Reference of explain display object.</summary>
    public Text purchaseCoinExplainText1;
    /// <summary>Original font size of text object.<para>purchaseCoinExplainText1</para></summary>
    private int purchaseCoinExplainText1FontSize;
    /// <summary>Reference of explain display object.</summary>
    public Text purchaseCoinExplainText2;
    /// <summary>Original font size of text object.<para>purchaseCoinExplainText2</para></summary>
    private int purchaseCoinExplainText2FontSize;

    /// <summary>Reference of popup UI.</summary>
    public GameObject purchaseADEmptyPopup;
    /// <summary>Reference of popup UI.</summary>
    public GameObject purchaseFailPopup;

    /// <summary>Reference of popup UI.</summary>
    public Transform[] purchaseCompletePanel;
    /// <summary>Reference of popup UI.</summary>
    public GameObject zodiacSetCompletePopup;
    /// <summary>Reference of text blink effect.</summary>
    public CanvasGroup zodiacSetCompleteBE1;
    /// <summary>Reference of text blink effect.</summary>
    public CanvasGroup zodiacSetCompleteBE2;
    /// <summary>Reference of popup UI.</summary>
    public GameObject scoreDoubleCompletePopup;
    /// <summary>Reference of text blink effect.</summary>
    public CanvasGroup scoreDoubleCompleteBE1;
    /// <summary>Reference of text blink effect.</summary>
    public CanvasGroup scoreDoubleCompleteBE2;
    /// <summary>Reference of popup UI.</summary>
    public GameObject coinDoubleCompletePopup;
    /// <summary>Reference of text blink effect.</summary>
    public CanvasGroup coinDoubleCompleteBE1;
    /// <summary>Reference of text blink effect.</summary>
    public CanvasGroup coinDoubleCompleteBE2;
    /// <summary>Reference of popup UI.</summary>
    public GameObject removeADCompletePopup;
    /// <summary>Reference of text blink effect.</summary>
    public CanvasGroup removeADCompleteBE1;
    /// <summary>Reference of text blink effect.</summary>
    public CanvasGroup removeADCompleteBE2;
    /// <summary>Reference of popup UI.</summary>
    public GameObject viewADCompletePopup;
    /// <summary>Reference of text blink effect.</summary>
    public CanvasGroup viewADCompleteBE1;
    /// <summary>Reference of text blink effect.</summary>
    public CanvasGroup viewADCompleteBE2;
    /// <summary>Reference of popup UI.</summary>
    public GameObject purchaseCompletePopup;
    /// <summary>Reference of text blink effect.</summary>
    public CanvasGroup purchaseCompleteBE1;
    /// <summary>Reference of text blink effect.</summary>
    public CanvasGroup purchaseCompleteBE2;
    /// <summary>Reference of coin display object.</summary>
    public Text purchaseCompleteCoinText;
    /// <summary>Reference of bonus rate display object.</summary>
    public Text purchaseCompleteCoinBonusText;
    /// <summary>Reference of explain display object.</summary>
    public Text purchaseCompleteExplainText;
    /// <summary>Original font size of text object.<para>purchaseCompleteExplainText</para></summary>
    private int purchaseCompleteExplainTextFontSize;

    /// <summary>Reference of the select purchase product number.</summary>
    private ObscuredInt selectPurchaseNumber = 0;
    /// <summary>Reference of the select purchase googleplay product id.</summary>
    private ObscuredString selectPurchasePID;

    /// <summary>Every purchase product Android price.</summary>
    private readonly ObscuredFloat[] purchasePriceAndroid = { 0, 1.00f, 1.99f, 2.99f, 4.99f, 9.99f };
    /// <summary>Every purchase product Android price.</summary>
    private readonly ObscuredFloat[] purchasePriceAndroid_K = { 0, 1000f, 2000f, 3000f, 5000f, 10000f };
    /// <summary>Every purchase product IOS price.</summary>
    private readonly ObscuredFloat[] purchasePriceIOS = { 0, 0.99f, 1.99f, 2.99f, 4.99f, 9.99f };
    /// <summary>Every purchase product have free coin.</summary>
    private readonly ObscuredInt[] purchaseCoin = { 500, 10000, 30000, 50000, 100000 };
    /// <summary>Every purchase product have bonus coin rate.</summary>
    private readonly ObscuredFloat[] purchaseCoinBonusRate = { 0, 0, 0.1f, 0.2f, 0.3f };
    /// <summary>Reference of purchase product UI button.</summary>
    public GameObject[] productSoldOut;
    /// <summary>Reference of purchase product UI button.</summary>
    public Button[] productButtons;

    /// <summary>
    /// Sets up the screen once when it loads. The scaling below multiplies the values already set
    /// in the scene, so running it a second time would scale everything again.
    /// </summary>
    private void Start()
    {
        // The fades sit in an empty catch, so a failure in ScreenFade does not stop the rest of
        // the setup.
        try
        {
            Singleton<ScreenFade>.Instance.FadeIn(0.7f);
            Singleton<ScreenFade>.Instance.FadeInPanel(0.5f);
        }
        catch { }

        // Caches the User singleton. ShowCoin, ProductInit and the purchase handlers all read
        // _user, so it must be set before they run.
        _user = Singleton<User>.Instance;

        // Position and scale are both multiplied by screenRate. With a rate of 0.8, a title at y =
        // 500 moves to y = 400 and shrinks to 80% of its size.
        title.localPosition *= Singleton<Manager>.Instance.screenRate;
        title.localScale *= Singleton<Manager>.Instance.screenRate;

        line.localPosition *= Singleton<Manager>.Instance.screenRate;
        line.localScale *= Singleton<Manager>.Instance.screenRate;

        purchaseList.localScale *= Singleton<Manager>.Instance.screenRate;

        coinImage.localScale *= Singleton<Manager>.Instance.screenRate;
        userCoinText.transform.localScale *= Singleton<Manager>.Instance.screenRate;
        userCoinChangeText.transform.localScale *= Singleton<Manager>.Instance.screenRate;

        // Indexes purchaseCompletePanel with the same i, so purchaseCompletePanel needs at least
        // as many entries as purchasePanel or this loop throws.
        for (int i = 0; i < purchasePanel.Length; ++i)
        {
            purchasePanel[i].localScale *= Singleton<Manager>.Instance.screenRate;
            purchaseCompletePanel[i].localScale *= Singleton<Manager>.Instance.screenRate;
        }

        purchaseADEmptyPopup.transform.localScale *= Singleton<Manager>.Instance.screenRate;

        // Saves the scene's font sizes before any FontChange call. Purchase and PurchaseComplete
        // pass these saved sizes to FontChange rather than the text's current fontSize.
        purchaseCoinExplainText1FontSize = purchaseCoinExplainText1.fontSize;
        purchaseCoinExplainText2FontSize = purchaseCoinExplainText2.fontSize;
        purchaseCompleteExplainTextFontSize = purchaseCompleteExplainText.fontSize;

        // Uses userCoinText's position after scaling as the starting point for every
        // CoinChangeEffect animation, so CoinChangeEffect depends on Start having run first.
        coinTextPosition = userCoinText.transform.localPosition;

        // Shows the balance first, then sets the price labels and the sold-out marks.
        ShowCoin();
        ProductInit();
    }
    /// <summary>
    /// Handles the Android back key (Escape) each frame and closes at most one layer per press.
    /// </summary>
    private void Update()
    {
        // Ignored while a screen fade is in progress, which also keeps a second lobby transition
        // from starting mid-fade.
        if (Input.GetKeyDown(KeyCode.Escape) && !Singleton<ScreenFade>.Instance.fade)
        {
            // Checks run in priority order: result popups first, then the fail popup, then the
            // order popups, and the lobby exit only when nothing is open.
            if (zodiacSetCompletePopup.activeSelf)
            {
                zodiacSetCompletePopup.SetActive(false);
            }
            else if (scoreDoubleCompletePopup.activeSelf)
            {
                scoreDoubleCompletePopup.SetActive(false);
            }
            else if (coinDoubleCompletePopup.activeSelf)
            {
                coinDoubleCompletePopup.SetActive(false);
            }
            else if (removeADCompletePopup.activeSelf)
            {
                removeADCompletePopup.SetActive(false);
            }
            else if (viewADCompletePopup.activeSelf)
            {
                viewADCompletePopup.SetActive(false);
            }
            else if (purchaseCompletePopup.activeSelf)
            {
                purchaseCompletePopup.SetActive(false);
            }
            else if (purchaseFailPopup.activeSelf)
            {
                purchaseFailPopup.SetActive(false);
            }
            else if (zodiacSetPopup.activeSelf)
            {
                zodiacSetPopup.SetActive(false);
            }
            else if (scoreDoublePopup.activeSelf)
            {
                scoreDoublePopup.SetActive(false);
            }
            else if (coinDoublePopup.activeSelf)
            {
                coinDoublePopup.SetActive(false);
            }
            else if (removeADPopup.activeSelf)
            {
                removeADPopup.SetActive(false);
            }
            else if (viewADPopup.activeSelf)
            {
                // The ad-empty popup opens on top of the view-ad popup, so the back key closes it
                // first and only a second press closes viewADPopup.
                if (purchaseADEmptyPopup.activeSelf)
                {
                    purchaseADEmptyPopup.SetActive(false);
                }
                else
                {
                    viewADPopup.SetActive(false);
                }
            }
            else if (purchasePopup.activeSelf)
            {
                purchasePopup.SetActive(false);
            }
            else
            {
                // Goes straight to the coroutine, so unlike GoToLobby no click sound plays on this
                // path.
                StartCoroutine("GoToLobbyCoroutine");
            }
        }
    }
    /// <summary>
    /// Init product UI text.
    /// <para>Disable buy button if bought.</para>
    /// <para>Remove AD and Double all purchase not available.</para> 
    /// </summary>
    private void ProductInit()
    {
        // When countryCode is 0, prices come from purchasePriceAndroid_K and are written with no
        // decimals and a 원 suffix, for example 3000 shows as "3,000원". Any other code uses dollar
        // amounts with two decimals.
        if (Singleton<AppInfomation>.Instance.countryCode == 0)
        {
            Singleton<StringManager>.Instance.FontChange(zodiacSetPriceText, zodiacSetPriceText.fontSize, 1.2f);
            // The zodiac set label uses price index 2. The coin packs map pack to price index:
            // 10,000 to 1, 30,000 to 3, 50,000 to 4 and 100,000 to 5, the same mapping Purchase
            // uses.
            zodiacSetPriceText.text = string.Format("{0:n0}원", purchasePriceAndroid_K[2]);

            Singleton<StringManager>.Instance.FontChange(scoreDoublePriceText, scoreDoublePriceText.fontSize, 1.2f);
            scoreDoublePriceText.text = string.Format("{0:n0}원", purchasePriceAndroid_K[1]);

            Singleton<StringManager>.Instance.FontChange(coinDoublePriceText, coinDoublePriceText.fontSize, 1.2f);
            coinDoublePriceText.text = string.Format("{0:n0}원", purchasePriceAndroid_K[1]);

            Singleton<StringManager>.Instance.FontChange(removeADPriceText, removeADPriceText.fontSize, 1.2f);
            removeADPriceText.text = string.Format("{0:n0}원", purchasePriceAndroid_K[1]);

            Singleton<StringManager>.Instance.FontChange(coin10000PriceText, coin10000PriceText.fontSize, 1.2f);
            coin10000PriceText.text = string.Format("{0:n0}원", purchasePriceAndroid_K[1]);

            Singleton<StringManager>.Instance.FontChange(coin30000PriceText, coin30000PriceText.fontSize, 1.2f);
            coin30000PriceText.text = string.Format("{0:n0}원", purchasePriceAndroid_K[3]);

            Singleton<StringManager>.Instance.FontChange(coin50000PriceText, coin50000PriceText.fontSize, 1.2f);
            coin50000PriceText.text = string.Format("{0:n0}원", purchasePriceAndroid_K[4]);

            Singleton<StringManager>.Instance.FontChange(coin100000PriceText, coin100000PriceText.fontSize, 1.2f);
            coin100000PriceText.text = string.Format("{0:n0}원", purchasePriceAndroid_K[5]);

        }
        else
        {
            // Only this branch resizes nothing; FontChange is applied only to the labels in the
            // countryCode 0 branch.
            zodiacSetPriceText.text = string.Format("${0:n2}", purchasePriceAndroid[2]);
            scoreDoublePriceText.text = string.Format("${0:n2}", purchasePriceAndroid[1]);
            coinDoublePriceText.text = string.Format("${0:n2}", purchasePriceAndroid[1]);
            removeADPriceText.text = string.Format("${0:n2}", purchasePriceAndroid[1]);
            coin10000PriceText.text = string.Format("${0:n2}", purchasePriceAndroid[1]);
            coin30000PriceText.text = string.Format("${0:n2}", purchasePriceAndroid[3]);
            coin50000PriceText.text = string.Format("${0:n2}", purchasePriceAndroid[4]);
            coin100000PriceText.text = string.Format("${0:n2}", purchasePriceAndroid[5]);
        }

        // productSoldOut and productButtons share an order: 0 is remove-AD, 1 is score double, 2
        // is coin double and 3 is the zodiac set. Disabling the Button component blocks clicks
        // while the button stays visible.
        if (_user.GetRemoveAD())
        {
            productSoldOut[0].SetActive(true);
            productButtons[0].enabled = false;
        }
        if (_user.GetScoreDouble())
        {
            productSoldOut[1].SetActive(true);
            productButtons[1].enabled = false;
        }
        if (_user.GetCoinDouble())
        {
            productSoldOut[2].SetActive(true);
            productButtons[2].enabled = false;
        }
        // The set counts as sold out once any two of the three single items are owned. For
        // example, owning remove-AD and coin double but not score double marks entry 3. Purchase
        // case 5 uses the same test.
        if ((_user.GetRemoveAD() && _user.GetScoreDouble()) || (_user.GetRemoveAD() && _user.GetCoinDouble()) || (_user.GetScoreDouble() && _user.GetCoinDouble()))
        {
            productSoldOut[3].SetActive(true);
            productButtons[3].enabled = false;
        }
    }
    /// <summary>Init now coin and text.</summary>
    public void ShowCoin()
    {
        // The balance is appended to "X" without number formatting, so a balance of 12500 shows as
        // "X12500".
        userCoinText.text = "X" + _user.GetUserCoin();
    }
    /// <summary>Effect of change coin.</summary>
    public void CoinChangeEffect(int coin)
    {
        // Kills running tweens on both the transform and the text, so a second call during an
        // animation starts a fresh rise and fade instead of stacking tweens.
        userCoinChangeText.transform.DOKill();
        userCoinChangeText.DOKill();

        // Zero-duration tweens snap the label back to the balance position at full opacity before
        // the new animation starts.
        userCoinChangeText.transform.DOLocalMove(coinTextPosition, 0);
        userCoinChangeText.DOFade(1f, 0);

        // Negative values already carry their minus sign. Zero and positive values get a "+", so 0
        // shows as "+0" and 500 as "+500".
        if (coin < 0)
        {
            userCoinChangeText.text = coin.ToString();
        }
        else
        {
            userCoinChangeText.text = "+" + coin.ToString();
        }

        // Rises 100 local units above the balance position over 3 seconds while the text fades out
        // over the same time.
        userCoinChangeText.transform.DOLocalMoveY(coinTextPosition.y + 100, 3);
        // Clears the text once the fade finishes, so the label holds no stale value after it
        // becomes invisible.
        userCoinChangeText.DOFade(0f, 3).SetEase(Ease.Linear).OnComplete(() => { userCoinChangeText.text = string.Empty; });
    }
    /// <summary>
    /// Click event actuate.
    /// <para>Show real money to buy popup.</para>
    /// <para>Show buy 500 coin to watch ad popup.</para>
    /// </summary>
    /// <param name="i">Purchase product number.</param>
    public void Purchase(int i)
    {
        // Stored before the switch, so even the early returns in cases 5 to 8 for already-owned
        // items leave this index and selectPurchasePID changed.
        selectPurchaseNumber = i;

        // Cases 0 to 4 use the index directly in purchaseCoin and purchaseCoinBonusRate. Cases 5
        // to 8 are one-time products that only open their own popup.
        switch (i)
        {
            // Index 0 is the rewarded ad. PurchaseYes checks selectPurchaseNumber 0 to show an ad
            // instead of calling a store.
            case 0:
                selectPurchasePID = "viewad";
                viewADPopup.SetActive(true);
                break;
            // Cases 1 to 4 follow the same pattern and differ only in product id, price index and
            // whether a bonus line is shown.
            case 1:
                selectPurchasePID = "cash1000";

                // f1 is the base coin count and f2 is the count with the bonus applied. For index
                // 1 the rate is 0, so both are "10,000".
                string f1 = purchaseCoin[i].ToString("###,##0");
                // For index 2: 30000 + 30000 × 0.1 = 33000, formatted as "33,000". The sum is a
                // float, so the format string sets how it is rounded and shown.
                string f2 = ((int)purchaseCoin[i] + (int)purchaseCoin[i] * purchaseCoinBonusRate[i]).ToString("###,##0");

                // Same price rule as ProductInit, applied to the single price label in the order
                // popup.
                if (Singleton<AppInfomation>.Instance.countryCode == 0)
                {
                    Singleton<StringManager>.Instance.FontChange(purchasePriceText, purchasePriceText.fontSize, 1.2f);
                    purchasePriceText.text = string.Format("{0:n0}원", purchasePriceAndroid_K[1]);
                }
                else
                {
                    purchasePriceText.text = string.Format("${0:n2}", purchasePriceAndroid[1]);
                }
                // "\n" puts the word COINS on a second line under the number.
                purchaseCoinText.text = string.Format("{0}\nCOINS", f1);
                // Index 1 has a bonus rate of 0, so its bonus label is blanked here instead of
                // showing "+0%".
                purchaseCoinBonusText.text = string.Empty;
                
                // Only the place of the total changes: when countryIndex is 0 the total f2 goes in
                // front of the first explain line, otherwise in front of the second. Both branches
                // index stringList by the same countryIndex.
                if (Singleton<AppInfomation>.Instance.countryIndex == 0)
                {
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText1, purchaseCoinExplainText1FontSize, 1.2f);
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText2, purchaseCoinExplainText2FontSize, 1.2f);

                    purchaseCoinExplainText1.text = string.Format("{0} {1}", f2, Singleton<StringManager>.Instance.stringList["GetCoinExplain1"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
                    purchaseCoinExplainText2.text = Singleton<StringManager>.Instance.stringList["GetCoinExplain2"][(int)Singleton<AppInfomation>.Instance.countryIndex];
                }
                else
                {
                    // Both branches call FontChange with the sizes saved in Start, so repeated
                    // opens of the popup start from the same base size.
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText1, purchaseCoinExplainText1FontSize, 1.2f);
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText2, purchaseCoinExplainText2FontSize, 1.2f);

                    purchaseCoinExplainText1.text = Singleton<StringManager>.Instance.stringList["GetCoinExplain1"][(int)Singleton<AppInfomation>.Instance.countryIndex];
                    purchaseCoinExplainText2.text = string.Format("{0} {1}", f2, Singleton<StringManager>.Instance.stringList["GetCoinExplain2"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
                }

                purchasePopup.SetActive(true);

                break;
            // Index 2 is the 30,000-coin pack at price index 3 with a 10% bonus.
            case 2:
                selectPurchasePID = "cash3000";

                f1 = purchaseCoin[i].ToString("###,##0");
                f2 = ((int)purchaseCoin[i] + (int)purchaseCoin[i] * purchaseCoinBonusRate[i]).ToString("###,##0");

                if (Singleton<AppInfomation>.Instance.countryCode == 0)
                {
                    Singleton<StringManager>.Instance.FontChange(purchasePriceText, purchasePriceText.fontSize, 1.2f);
                    purchasePriceText.text = string.Format("{0:n0}원", purchasePriceAndroid_K[3]);
                }
                else
                {
                    purchasePriceText.text = string.Format("${0:n2}", purchasePriceAndroid[3]);
                }
                purchaseCoinText.text = string.Format("{0}\nCOINS", f1);
                // The rate is shown as a percent, so 0.1 displays as "BONUS +10%".
                purchaseCoinBonusText.text = string.Format("BONUS +{0}%", purchaseCoinBonusRate[i] * 100);

                if (Singleton<AppInfomation>.Instance.countryIndex == 0)
                {
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText1, purchaseCoinExplainText1FontSize, 1.2f);
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText2, purchaseCoinExplainText2FontSize, 1.2f);

                    purchaseCoinExplainText1.text = string.Format("{0} {1}", f2, Singleton<StringManager>.Instance.stringList["GetCoinExplain1"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
                    purchaseCoinExplainText2.text = Singleton<StringManager>.Instance.stringList["GetCoinExplain2"][(int)Singleton<AppInfomation>.Instance.countryIndex];
                }
                else
                {
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText1, purchaseCoinExplainText1FontSize, 1.2f);
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText2, purchaseCoinExplainText2FontSize, 1.2f);

                    purchaseCoinExplainText1.text = Singleton<StringManager>.Instance.stringList["GetCoinExplain1"][(int)Singleton<AppInfomation>.Instance.countryIndex];
                    purchaseCoinExplainText2.text = string.Format("{0} {1}", f2, Singleton<StringManager>.Instance.stringList["GetCoinExplain2"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
                }

                purchasePopup.SetActive(true);
                break;
            // Index 3 is the 50,000-coin pack at price index 4. Its 20% bonus gives a total of
            // 60,000.
            case 3:
                selectPurchasePID = "cash5000";

                f1 = purchaseCoin[i].ToString("###,##0");
                f2 = ((int)purchaseCoin[i] + (int)purchaseCoin[i] * purchaseCoinBonusRate[i]).ToString("###,##0");

                if (Singleton<AppInfomation>.Instance.countryCode == 0)
                {
                    Singleton<StringManager>.Instance.FontChange(purchasePriceText, purchasePriceText.fontSize, 1.2f);
                    purchasePriceText.text = string.Format("{0:n0}원", purchasePriceAndroid_K[4]);
                }
                else
                {
                    purchasePriceText.text = string.Format("${0:n2}", purchasePriceAndroid[4]);
                }
                purchaseCoinText.text = string.Format("{0}\nCOINS", f1);
                purchaseCoinBonusText.text = string.Format("BONUS +{0}%", purchaseCoinBonusRate[i] * 100);

                if (Singleton<AppInfomation>.Instance.countryIndex == 0)
                {
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText1, purchaseCoinExplainText1FontSize, 1.2f);
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText2, purchaseCoinExplainText2FontSize, 1.2f);

                    purchaseCoinExplainText1.text = string.Format("{0} {1}", f2, Singleton<StringManager>.Instance.stringList["GetCoinExplain1"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
                    purchaseCoinExplainText2.text = Singleton<StringManager>.Instance.stringList["GetCoinExplain2"][(int)Singleton<AppInfomation>.Instance.countryIndex];
                }
                else
                {
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText1, purchaseCoinExplainText1FontSize, 1.2f);
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText2, purchaseCoinExplainText2FontSize, 1.2f);

                    purchaseCoinExplainText1.text = Singleton<StringManager>.Instance.stringList["GetCoinExplain1"][(int)Singleton<AppInfomation>.Instance.countryIndex];
                    purchaseCoinExplainText2.text = string.Format("{0} {1}", f2, Singleton<StringManager>.Instance.stringList["GetCoinExplain2"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
                }

                purchasePopup.SetActive(true);
                break;
            // Index 4 is the 100,000-coin pack at price index 5. Its 30% bonus gives a total of
            // 130,000.
            case 4:
                selectPurchasePID = "cash10000";

                f1 = purchaseCoin[i].ToString("###,##0");
                f2 = ((int)purchaseCoin[i] + (int)purchaseCoin[i] * purchaseCoinBonusRate[i]).ToString("###,##0");

                if (Singleton<AppInfomation>.Instance.countryCode == 0)
                {
                    Singleton<StringManager>.Instance.FontChange(purchasePriceText, purchasePriceText.fontSize, 1.2f);
                    purchasePriceText.text = string.Format("{0:n0}원", purchasePriceAndroid_K[5]);
                }
                else
                {
                    purchasePriceText.text = string.Format("${0:n2}", purchasePriceAndroid[5]);
                }
                purchaseCoinText.text = string.Format("{0}\nCOINS", f1);
                purchaseCoinBonusText.text = string.Format("BONUS +{0}%", purchaseCoinBonusRate[i] * 100);

                if (Singleton<AppInfomation>.Instance.countryIndex == 0)
                {
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText1, purchaseCoinExplainText1FontSize, 1.2f);
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText2, purchaseCoinExplainText2FontSize, 1.2f);

                    purchaseCoinExplainText1.text = string.Format("{0} {1}", f2, Singleton<StringManager>.Instance.stringList["GetCoinExplain1"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
                    purchaseCoinExplainText2.text = Singleton<StringManager>.Instance.stringList["GetCoinExplain2"][(int)Singleton<AppInfomation>.Instance.countryIndex];
                }
                else
                {
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText1, purchaseCoinExplainText1FontSize, 1.2f);
                    Singleton<StringManager>.Instance.FontChange(purchaseCoinExplainText2, purchaseCoinExplainText2FontSize, 1.2f);

                    purchaseCoinExplainText1.text = Singleton<StringManager>.Instance.stringList["GetCoinExplain1"][(int)Singleton<AppInfomation>.Instance.countryIndex];
                    purchaseCoinExplainText2.text = string.Format("{0} {1}", f2, Singleton<StringManager>.Instance.stringList["GetCoinExplain2"][(int)Singleton<AppInfomation>.Instance.countryIndex]);
                }

                purchasePopup.SetActive(true);
                break;
            // Cases 5 to 8 open no price popup. Their prices were written once by ProductInit.
            case 5:
                selectPurchasePID = "zodiacset";
                // With && binding tighter than ||, this is the same "any two owned" test
                // ProductInit uses to mark the set sold out.
                if (_user.GetRemoveAD() && _user.GetScoreDouble() || _user.GetRemoveAD() && _user.GetCoinDouble() || _user.GetScoreDouble() && _user.GetCoinDouble())
                {
                    return;
                }
                zodiacSetPopup.SetActive(true);
                break;
            // Score double and coin double each return early if the item is already owned, so
            // their popup never opens again.
            case 6:
                selectPurchasePID = "scoredouble";
                if (_user.GetScoreDouble())
                {
                    return;
                }
                scoreDoublePopup.SetActive(true);
                break;
            case 7:
                selectPurchasePID = "coindouble";
                if (_user.GetCoinDouble())
                {
                    return;
                }
                coinDoublePopup.SetActive(true);
                break;
            // Remove-AD also blanks the shared bonus label, which is otherwise left unchanged by
            // cases 5 to 7.
            case 8:
                selectPurchasePID = "removead";
                // Cleared before the ownership check, so the label is emptied even when the item
                // is already owned.
                purchaseCoinBonusText.text = string.Empty;
                if (_user.GetRemoveAD())
                {
                    return;
                }
                removeADPopup.SetActive(true);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Click event actuate.
    /// <para>Purchase selected product.</para>
    /// </summary>
    public void PurchaseYes()
    {
        // Handles the confirm button of whichever order popup is open. Without a network
        // connection it plays only the click sound and does nothing else.
        Singleton<SoundManager>.Instance.Click();

        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // Index 0 never reaches the store and grants coins only through an ad callback.
            if (selectPurchaseNumber == 0)
            {
                // The GetCoinResult method group is passed twice, and each argument binds to the
                // overload whose parameter type the callback needs: ShowResult or
                // AdFinishedEventArgs. A false return means no ad was shown, so the empty-ad popup
                // opens over the view-ad popup.
                if(!Singleton<ADManager>.Instance.ShowRewardedAD(GetCoinResult, GetCoinResult))
                {
                    purchaseADEmptyPopup.SetActive(true);
                }
            }
            else if (Singleton<AppInfomation>.Instance.market == Market.GOOGLEPLAY || Singleton<AppInfomation>.Instance.market == Market.APPSTORE)
            {
                // If the store singleton is null, the tap does nothing and the order popup stays
                // open.
                if (Singleton<MyInApp>.Instance != null)
                {
                    // Sends the product id chosen in Purchase. The order popup stays open here so
                    // that PurchaseComplete can later tell which product finished.
                    Singleton<MyInApp>.Instance.BuyProduct(selectPurchasePID);
                }
            }
            else if (Singleton<AppInfomation>.Instance.market == Market.ONESTORE)
            {
                // ONESTORE orders go to a separate manager but use the same product id string.
                if (Singleton<OneStoreIapManager>.Instance != null)
                {
                    Singleton<OneStoreIapManager>.Instance.BuyProduct(selectPurchasePID);
                }
            }
        }
    }
    /// <summary>
    /// Click event actuate.
    /// <para>Close purchase popup.</para>
    /// </summary>
    public void PurchaseNo()
    {
        Singleton<SoundManager>.Instance.Click();

        // Closes only the first open popup found in this order. Anything else falls to
        // purchasePopup, the order popup for coin packs.
        if (zodiacSetPopup.activeSelf)
        {
            zodiacSetPopup.SetActive(false);
        }
        else if (scoreDoublePopup.activeSelf)
        {
            scoreDoublePopup.SetActive(false);
        }
        else if (coinDoublePopup.activeSelf)
        {
            coinDoublePopup.SetActive(false);
        }
        else if (removeADPopup.activeSelf)
        {
            removeADPopup.SetActive(false);
        }
        else if (viewADPopup.activeSelf)
        {
            viewADPopup.SetActive(false);
        }
        else
        {
            // Also runs when no listed popup is active, in which case it hides an already hidden
            // purchasePopup.
            purchasePopup.SetActive(false);
        }
    }
    /// <summary>
    /// Click event actuate.
    /// <para>Close ad empty popup.</para>
    /// </summary>
    public void CloseADEmptyPopup()
    {
        // Closes only the empty-ad popup, so viewADPopup stays open underneath and the user can
        // retry.
        Singleton<SoundManager>.Instance.Click();

        purchaseADEmptyPopup.SetActive(false);
    }
    /// <summary>
    /// Click event actuate.
    /// <para>Close purchase fail popup.</para>
    /// </summary>
    public void ClosePurchaseFailPopup()
    {
        // Closes only the fail popup; this class never opens it.
        Singleton<SoundManager>.Instance.Click();

        purchaseFailPopup.SetActive(false);
    }
    /// <summary>
    /// Callback for the ShowResult ad path. Only a fully watched ad leads to a reward.
    /// </summary>
    private void GetCoinResult(ShowResult result)
    {
        switch (result)
        {
            // Goes through AdsComplete, which adds the coins and opens the view-ad result popup.
            case ShowResult.Finished:
                // 보상 지급
                Debug.Log("The ad was successfully shown.");

                AdsComplete();
                break;
            // Skipped and failed views both go to AdsInComplete, so neither adds coins.
            case ShowResult.Skipped:
                // 보상 미지급
                Debug.Log("The ad was skipped before reaching the end.");

                AdsInComplete();
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");

                AdsInComplete();
                break;
        }
    }
    /// <summary>
    /// Callback for the Vungle path. IsCompletedView decides the reward the same way Finished does
    /// above.
    /// </summary>
    private void GetCoinResult(AdFinishedEventArgs result)
    {
        // Any view that did not complete, including a skip, is logged as a failure and gets no
        // reward.
        if(result.IsCompletedView)
        {
            Debug.Log("The ad was successfully shown.");

            AdsComplete();
        }
        else
        {
            Debug.LogError("The ad failed to be shown.");

            AdsInComplete();
        }

        // Logs seconds watched against the ad's full length for debugging. It does not affect the
        // reward.
        Debug.Log(result.TimeWatched + " / " + result.TotalDuration);

        // Removes itself from the event after one result, so a later ad's finish does not call it
        // again unless it is added back.
        Vungle.onAdFinishedEvent -= GetCoinResult;
    }
    /// <summary>
    /// Rewards a completed ad view.
    /// </summary>
    public void AdsComplete()
    {
        // Adds a fixed 500 coins, the same amount as purchaseCoin[0].
        _user.AddUserCoin(500);

        // viewADPopup is still open at this point, so PurchaseComplete takes its view-ad branch
        // and refreshes the balance.
        PurchaseComplete();
    }
    /// <summary>
    /// Called for skipped, failed or incomplete ad views.
    /// </summary>
    public void AdsInComplete()
    {

    }
    /// <summary>
    /// Event actuate when purchase complete.
    /// <para>Complete according to each product.</para>
    /// </summary>
    public void PurchaseComplete()
    {
        // Picks the product from the order popup that is still active, checked in the same order
        // PurchaseNo uses. The final else covers the coin packs, using selectPurchaseNumber.
        if (zodiacSetPopup.activeSelf)
        {
            // BE1 starts opaque and fades out while BE2 starts clear and fades in. Looping both
            // with Yoyo every second makes the two texts cross-fade back and forth with no end.
            zodiacSetCompleteBE1.alpha = 1f;
            zodiacSetCompleteBE1.DOFade(0, 1f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
            zodiacSetCompleteBE2.alpha = 0f;
            zodiacSetCompleteBE2.DOFade(1, 1f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);

            // Opens the result popup before closing the order popup, so the order popup is the one
            // hidden here.
            zodiacSetCompletePopup.SetActive(true);
            zodiacSetPopup.SetActive(false);
            // One-time products call ProductInit so the new purchase shows as sold out right away.
            ProductInit();
        }
        else if (scoreDoublePopup.activeSelf)
        {
            scoreDoubleCompleteBE1.alpha = 1f;
            scoreDoubleCompleteBE1.DOFade(0, 1f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
            scoreDoubleCompleteBE2.alpha = 0f;
            scoreDoubleCompleteBE2.DOFade(1, 1f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);

            scoreDoubleCompletePopup.SetActive(true);
            scoreDoublePopup.SetActive(false);
            ProductInit();
        }
        else if (coinDoublePopup.activeSelf)
        {
            coinDoubleCompleteBE1.alpha = 1f;
            coinDoubleCompleteBE1.DOFade(0, 1f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
            coinDoubleCompleteBE2.alpha = 0f;
            coinDoubleCompleteBE2.DOFade(1, 1f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);

            coinDoubleCompletePopup.SetActive(true);
            coinDoublePopup.SetActive(false);
            ProductInit();
        }
        else if (removeADPopup.activeSelf)
        {
            removeADCompleteBE1.alpha = 1f;
            removeADCompleteBE1.DOFade(0, 1f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
            removeADCompleteBE2.alpha = 0f;
            removeADCompleteBE2.DOFade(1, 1f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);

            removeADCompletePopup.SetActive(true);
            removeADPopup.SetActive(false);
            ProductInit();
        }
        else if (viewADPopup.activeSelf)
        {
            // The ad reward branch refreshes the balance instead of the sold-out marks.
            viewADCompleteBE1.alpha = 1f;
            viewADCompleteBE1.DOFade(0, 1f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
            viewADCompleteBE2.alpha = 0f;
            viewADCompleteBE2.DOFade(1, 1f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);

            viewADCompletePopup.SetActive(true);
            viewADPopup.SetActive(false);
            // Coins were already added in AdsComplete. This only redraws the balance text.
            ShowCoin();
        }
        else
        {
            // Coin-pack branch. It reads selectPurchaseNumber, which Purchase set to 1 to 4 for
            // the packs.
            purchaseCompleteBE1.alpha = 1f;
            purchaseCompleteBE1.DOFade(0, 1f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
            purchaseCompleteBE2.alpha = 0f;
            purchaseCompleteBE2.DOFade(1, 1f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);

            // Shows the base amount without bonus, for example "50,000" for index 3.
            purchaseCompleteCoinText.text = purchaseCoin[selectPurchaseNumber].ToString("###,##0");
            // Packs with a rate of 0 get no bonus line.
            if (purchaseCoinBonusRate[selectPurchaseNumber] > 0)
            {
                // Shows the percent on one line and the bonus coins on the next. For index 3:
                // 50000 × 0.2 = 10000, shown as "BONUS +20%" then "10,000".
                purchaseCompleteCoinBonusText.text = string.Format("BONUS +{0}%\n{1}", purchaseCoinBonusRate[selectPurchaseNumber] * 100, ((int)purchaseCoin[selectPurchaseNumber] * purchaseCoinBonusRate[selectPurchaseNumber]).ToString("###,##0"));
            }
            else
            {
                purchaseCompleteCoinBonusText.text = string.Empty;
            }
            // Uses the size saved in Start, like the explain texts in Purchase.
            Singleton<StringManager>.Instance.FontChange(purchaseCompleteExplainText, purchaseCompleteExplainTextFontSize, 1.2f);

            // The localized "GetCoinResult" string works as a format pattern, with the
            // bonus-included total passed as its argument. For index 3 the total is 60,000.
            purchaseCompleteExplainText.text = string.Format(Singleton<StringManager>.Instance.stringList["GetCoinResult"][(int)Singleton<AppInfomation>.Instance.countryIndex],
                ((int)purchaseCoin[selectPurchaseNumber] + (int)purchaseCoin[selectPurchaseNumber] * purchaseCoinBonusRate[selectPurchaseNumber]).ToString("###,##0"));

            // ShowCoin redraws the balance text; this method itself adds no coins for a pack.
            purchaseCompletePopup.SetActive(true);
            purchasePopup.SetActive(false);
            ShowCoin();
        }
    }
    /// <summary>
    /// Event actuate when purchase complete.
    /// <para>Close all purcahse popup.</para>
    /// </summary>
    public void PurchaseCompleteClose()
    {
        Singleton<SoundManager>.Instance.Click();

        // Closes only the first open result popup, in the same order PurchaseComplete opens them.
        if (zodiacSetCompletePopup.activeSelf)
        {
            zodiacSetCompletePopup.SetActive(false);
        }
        else if (scoreDoubleCompletePopup.activeSelf)
        {
            scoreDoubleCompletePopup.SetActive(false);
        }
        else if (coinDoubleCompletePopup.activeSelf)
        {
            coinDoubleCompletePopup.SetActive(false);
        }
        else if (removeADCompletePopup.activeSelf)
        {
            removeADCompletePopup.SetActive(false);
        }
        else if (viewADCompletePopup.activeSelf)
        {
            viewADCompletePopup.SetActive(false);
        }
        else
        {
            // The coin-pack result popup is the fallback when none of the others is open.
            purchaseCompletePopup.SetActive(false);
        }
    }
    /// <summary>
    /// Click event actuate.
    /// <para>Move to Lobby scene.</para>
    /// </summary>
    public void GoToLobby()
    {
        // Ignores taps while a fade is running, so one tap cannot start two scene loads.
        if (Singleton<ScreenFade>.Instance.fade == false)
        {
            Singleton<SoundManager>.Instance.Click();
            // The coroutine is started by its name as a string, so renaming GoToLobbyCoroutine
            // also means changing this string and the one in Update.
            StartCoroutine("GoToLobbyCoroutine");
        }
    }
    /// <summary>
    /// Starts the fade-out, then loads the lobby scene.
    /// </summary>
    private IEnumerator GoToLobbyCoroutine()
    {
        // As in Start, a failed fade does not stop the scene change.
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f, false);
        }
        catch { }
        // Waits 0.5 seconds, shorter than the 0.7-second fade, so the scene loads before the fade
        // has fully run.
        yield return new WaitForSeconds(0.5f);
        // Loads by scene name, so the name must match an entry in the build's scene list.
        SceneManager.LoadScene("02_Lobby");
    }
    /// <summary>
    /// Click event actuate.
    /// <para>Move to MyItem scene.</para>
    /// </summary>
    public void GoToMyItem()
    {
        // Same guard and click sound as GoToLobby.
        if (Singleton<ScreenFade>.Instance.fade == false)
        {
            Singleton<SoundManager>.Instance.Click();
            StartCoroutine("GoToMyItemCoroutine");
        }
    }
    /// <summary>
    /// Same fade-and-wait sequence as GoToLobbyCoroutine.
    /// </summary>
    private IEnumerator GoToMyItemCoroutine()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOut(0.7f, false);
        }
        catch { }
        yield return new WaitForSeconds(0.5f);
        // The scene is loaded by name, so that name must be in the build's scene list.
        SceneManager.LoadScene("09_MyItem");
    }
}
