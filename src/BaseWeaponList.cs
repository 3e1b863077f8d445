/*
 * Serves as a base list panel that fades itself in and out through its own CanvasGroup. Show calls
 * the overridable Init to fill the list and then fades in. While the panel is shown, the HUD and
 * controls stop taking raycasts. Hide destroys the ItemData entries under listRoot, so each Show
 * rebuilds them.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseWeaponList : MonoBehaviour
{
    public GameObject buttonPrefab;
    public Transform listRoot;
    public CanvasGroup itemWindow;
    public float animationTime = 0.3f;
    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Empty here; subclasses override it to populate listRoot, and Show calls it before the fade
    /// starts.
    /// </summary>
    protected virtual void Init()
    {

    }

    public void Show()
    {
        Init();
        CanvasGroup canvasGroup = this.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(canvasGroup, 1, animationTime)
            .setOnComplete(() => { BecameVisible(); });
    }

    private void BecameVisible()
    {
        this.GetComponent<CanvasGroup>().blocksRaycasts = true;
        GameManager.Instance.hudPanel.blocksRaycasts = false;
        GameManager.Instance.controlsPanel.blocksRaycasts = false;
    }

    public void Hide()
    {
        // Removing these entries leaves listRoot empty for the next Init.
        ItemData[] listItens = listRoot.GetComponentsInChildren<ItemData>();
        foreach (ItemData item in listItens)
            Destroy(item.gameObject);
        CanvasGroup canvasGroup = this.GetComponent<CanvasGroup>();
        canvasGroup.blocksRaycasts = false;
        GameManager.Instance.hudPanel.blocksRaycasts = true;
        GameManager.Instance.controlsPanel.blocksRaycasts = true;
        LeanTween.alphaCanvas(canvasGroup, 0, animationTime);
    }

    public void HideItemWindow()
    {
        itemWindow.blocksRaycasts = false;
        LeanTween.alphaCanvas(itemWindow, 0, animationTime)
            .setOnComplete(() => { this.GetComponent<CanvasGroup>().blocksRaycasts = true; });
    }
}
