using UnityEngine;
using UnityEngine.UI;
using Invector;

/// <summary>
/// Lists the weapons and shields the player owns: one button for each prefab whose saved count
/// ("own_weapon" + uniqueID) is above 0. A button opens the item window.
/// </summary>
public class Inventory : BaseWeaponList
{
    public static Inventory Instance;

    void Awake()
    {
        Instance = this;
    }

    protected override void Init()
    {
        foreach (GameObject prefab in GameManager.Instance.weaponPrefabs)
            AddItem(prefab);
        foreach (GameObject prefab in GameManager.Instance.shieldPrefabs)
            AddItem(prefab);
    }

    private void AddItem(GameObject prefab)
    {
        int id = prefab.GetComponent<vMeleeWeapon>().uniqueID;
        int count = Preferences.GetInt("own_weapon" + id, 0);
        if (count <= 0)
            return;
        GameObject button = Instantiate(buttonPrefab);
        button.name = prefab.name;
        button.transform.SetParent(listRoot);
        ItemData item = button.GetComponent<ItemData>();
        item.uniqueID = id;
        item.count = count;
        button.GetComponentInChildren<Text>().text = prefab.name + " x" + count;
        button.GetComponent<Button>().onClick.AddListener(() => ShowItemWindow(item));
    }

    private void ShowItemWindow(ItemData item)
    {
        // The list stops taking clicks until HideItemWindow has faded the window out.
        this.GetComponent<CanvasGroup>().blocksRaycasts = false;
        itemWindow.GetComponentInChildren<Text>().text = item.name + " x" + item.count;
        LeanTween.alphaCanvas(itemWindow, 1, animationTime)
            .setOnComplete(() => { itemWindow.blocksRaycasts = true; });
    }
}
