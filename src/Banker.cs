/*
 * Runs a single in-game loan kept in Preferences under "has_credit" and "credit_value".
 * ShowCurrentUI opens the get window when no loan exists and the return window when one does. A
 * requested amount waits in getValue until the player confirms, and only then is it paid into the
 * wallet. Returns draw on fractions of the outstanding amount. PayCreditFee charges 10% of that
 * amount. While any window is open the HUD and controls panels stop taking raycasts, and each
 * window takes clicks only after its LeanTween fade-in completes.
 */
using UnityEngine;
using UnityEngine.UI;

public class Banker : MonoBehaviour
{
    public CanvasGroup getWindow;
    public CanvasGroup returnWindow;
    public CanvasGroup getConfirmWindow;
    public CanvasGroup returnConfirmWindow;
    public CanvasGroup notificationWindow;
    public Button[] returnCreditButtons;
    /// <summary>
    /// Assigned in Start, so other code can reach the banker through it only after this component's
    /// Start has run.
    /// </summary>
    public static Banker Instance;
    private float getValue;
    /// <summary>
    /// Rebuilt each time the return window opens; the confirm window and
    /// ReturnCreditConfirmButtonYes both read the amounts from it.
    /// </summary>
    private float[] returnValues;
    /// <summary>
    /// Remembers which return amount was picked between opening the confirm window and pressing
    /// yes.
    /// </summary>
    private int returnButtonID;
    public float animationTime = 0.3f;
    // Start is called before the first frame update

    void Start()
    {
        Instance = this;
    }

    public void ShowCurrentUI()
    {
        // The stored flag decides the window, so only one loan can exist at a time.
        if (Preferences.GetBool("has_credit", false))
            ShowReturnCreditWindow();
        else
            ShowGetCreditWindow();
    }

    /// <summary>
    /// Called from the UI with an amount, which is only stored here; nothing reaches the wallet
    /// until GetCreditConfirmButtonYes.
    /// </summary>
    public void RequestCreditButton(float value)
    {
        getValue = value;
        ShowGetCreditConfirmWindow();
    }

    private void ShowGetCreditWindow()
    {
        GameManager.Instance.hudPanel.blocksRaycasts = false;
        GameManager.Instance.controlsPanel.blocksRaycasts = false;
        // Raycasts are enabled only in the completion callback, so the window can't be clicked
        // while it is still fading in.
        LeanTween.alphaCanvas(getWindow, 1, animationTime)
            .setOnComplete(() => { getWindow.blocksRaycasts = true; });
    }
    public void HideGetCreditWindow()
    {
        getWindow.blocksRaycasts = false;
        GameManager.Instance.hudPanel.blocksRaycasts = true;
        GameManager.Instance.controlsPanel.blocksRaycasts = true;
        LeanTween.alphaCanvas(getWindow, 0, animationTime);
    }

    private void ShowGetCreditConfirmWindow()
    {
        getWindow.blocksRaycasts = false;
        LeanTween.alphaCanvas(getWindow, 0, animationTime);
        getConfirmWindow.transform.Find("GetCreditText").GetComponent<Text>().text = "GET CREDIT: " + getValue + " WITH A 10% FEE PER WAVE?";
        LeanTween.alphaCanvas(getConfirmWindow, 1, animationTime)
            .setOnComplete(() => { getConfirmWindow.blocksRaycasts = true; });
    }

    private void HideGetCreditConfirmWindow()
    {
        getConfirmWindow.blocksRaycasts = false;
        GameManager.Instance.hudPanel.blocksRaycasts = true;
        GameManager.Instance.controlsPanel.blocksRaycasts = true;
        LeanTween.alphaCanvas(getConfirmWindow, 0, animationTime);
    }

    public void GetCreditConfirmButtonYes()
    {
        // Saving the flag and amount first means the next ShowCurrentUI opens the return window.
        Preferences.SetBool("has_credit", true);
        Preferences.SetFloat("credit_value", getValue);
        PlayerWallet.instance.Receive(getValue);
        HideGetCreditConfirmWindow();
    }

    public void GetCreditConfirmButtonNo()
    {
        // Hiding re-enables the HUD and controls, and showing then disables them again, so the net
        // effect is a switch back to the get window.
        HideGetCreditConfirmWindow();
        ShowGetCreditWindow();
    }



    private void ShowReturnCreditWindow()
    {
        float originalValue = Preferences.GetFloat("credit_value", 0.0f);
        // With credit_value 1000 the buttons read 100, 250, 500 and 1000. After 250 is returned,
        // the next opening uses 750 and shows 75, 187.5, 375 and 750.
        returnValues = new float[4];
        returnValues[0] = originalValue * 0.1f;
        returnValues[1] = originalValue * 0.25f;
        returnValues[2] = originalValue * 0.5f;
        returnValues[3] = originalValue;
        // Fills four buttons, so returnCreditButtons needs at least four entries.
        for (int i = 0; i < returnValues.Length; i++)
        {
            returnCreditButtons[i].GetComponentInChildren<Text>().text = returnValues[i] + "";
            // A button is enabled only when the current balance covers its amount.
            if (PlayerWallet.instance.Balance >= returnValues[i])
                returnCreditButtons[i].interactable = true;
            else
                returnCreditButtons[i].interactable = false;
        }
        GameManager.Instance.hudPanel.blocksRaycasts = false;
        GameManager.Instance.controlsPanel.blocksRaycasts = false;
        LeanTween.alphaCanvas(returnWindow, 1, animationTime)
            .setOnComplete(() => { returnWindow.blocksRaycasts = true; });
    }

    public void HideReturnCreditWindow()
    {
        returnWindow.blocksRaycasts = false;
        GameManager.Instance.hudPanel.blocksRaycasts = true;
        GameManager.Instance.controlsPanel.blocksRaycasts = true;
        LeanTween.alphaCanvas(returnWindow, 0, animationTime);
    }

    public void ShowReturnCreditConfirmWindow(int valueID)
    {
        returnWindow.blocksRaycasts = false;
        LeanTween.alphaCanvas(returnWindow, 0, animationTime);
        // valueID must be 0 to 3, and returnValues must already be filled by
        // ShowReturnCreditWindow.
        returnConfirmWindow.transform.Find("ReturnCreditText").GetComponent<Text>().text = "RETURN CREDIT: " + returnValues[valueID] + " GOLD?";
        LeanTween.alphaCanvas(returnConfirmWindow, 1, animationTime)
            .setOnComplete(() => { returnConfirmWindow.blocksRaycasts = true; });
        returnButtonID = valueID;
    }

    private void HideReturnCreditConfirmWindow()
    {
        returnConfirmWindow.blocksRaycasts = false;
        GameManager.Instance.hudPanel.blocksRaycasts = true;
        GameManager.Instance.controlsPanel.blocksRaycasts = true;
        LeanTween.alphaCanvas(returnConfirmWindow, 0, animationTime);
    }

    public void ReturnCreditConfirmButtonYes()
    {
        // With 1000 owed and 250 chosen, 750 is stored. A result of zero or below clears both keys
        // and ends the loan.
        float creditValue = Preferences.GetFloat("credit_value", 0.0f) - returnValues[returnButtonID];
        if (creditValue > 0)
            Preferences.SetFloat("credit_value", creditValue);
        else
        {
            Preferences.SetFloat("credit_value", 0.0f);
            Preferences.SetBool("has_credit", false);
        }
        PlayerWallet.instance.Pay(returnValues[returnButtonID]);
        HideReturnCreditConfirmWindow();
    }

    public void ReturnCreditConfirmButtonNo()
    {
        HideReturnCreditConfirmWindow();
        // Reopening recomputes the amounts and the enabled states from the stored debt and the
        // current balance.
        ShowReturnCreditWindow();
    }

    public void PayCreditFee()
    {
        if(Preferences.GetBool("has_credit", false))
        {
            // The fee is 10% of the amount still owed and doesn't reduce it; with 750 owed the fee
            // is 75.
            float fee = Preferences.GetFloat("credit_value", 0.0f) * 0.1f;
            PlayerWallet.instance.Pay(fee);
            notificationWindow.GetComponentInChildren<Text>().text = "CREDIT INTEREST PAID: " + fee + " GOLD";
            LeanTween.alphaCanvas(notificationWindow, 1, animationTime);
            // Both tweens start at once, and setDelay holds this fade-out so the notice stays
            // visible for five seconds.
            LeanTween.alphaCanvas(notificationWindow, 0, animationTime).setDelay(5);
        }
    }
}
