/*
 * Builds the powerup buttons in the "PowerupMenuContainer" slots named Powerup1, Powerup2 and so
 * on. It keeps them in an array whose index is the slot number minus one. Awake builds the array
 * from PowerupManager's visible list. The other methods look up, replace, force or refresh those
 * buttons, and one places the third slot by screen size.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPowerupManager : MonoBehaviour
{
    private UIPowerup[] uiPowerups;
    /// <summary>
    /// Default size used for the array in Awake before the visible list's length is known.
    /// </summary>
    private int powerupsNo = 3;

    void SetVisiblePowerups(List<Powerup> powerupList)
    {
        Transform powerupParent = transform.FindChild("PowerupMenuContainer");
        // The array was sized in Awake from the default of 3 before this count is known, so it is
        // grown here when the list is longer.
        powerupsNo = powerupList.Count;
        if (uiPowerups.Length < powerupsNo)
            System.Array.Resize(ref uiPowerups, powerupsNo);
        for (int i = 0; i < powerupList.Count; i++)
        {
            // A null entry leaves its slot and array index empty, so later entries keep their slot
            // numbers.
            if (powerupList[i] == null)
                continue;
            GameObject powerupPrefab = PowerupManager.Instance.GetPowerupPrefab(PowerupManager.Instance.GetPowerupType(powerupList[i].Type));
            // Slot names are 1-based, so index 0 goes to "Powerup1". If a slot is missing, its
            // array entry stays null.
            Transform parent = powerupParent.FindChild("Powerup" + (i + 1));
            if (parent != null)
            {
                GameObject go = Instantiate(powerupPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                UIPowerup up = go.GetComponent<UIPowerup>();
                up.SetAmount(PowerupManager.Instance.GetPowerupCount(powerupList[i].Type));
                // The position is set after parenting so the button sits exactly on its slot at
                // unit scale.
                up.transform.parent = parent;
                up.transform.position = parent.position;
                up.transform.localScale = new Vector3(1, 1, 1);
                uiPowerups[i] = up;
            }

        }
    }

    void Awake()
    {
        uiPowerups = new UIPowerup[powerupsNo];
        SetVisiblePowerups(PowerupManager.Instance.GetVisiblePowerups());
    }


    public void UpdatePowerupCount()
    {
        // The bounds check guards against powerupsNo exceeding the array length.
        for (int i = 0; i < powerupsNo; ++i)
        {
            if (i < uiPowerups.Length && uiPowerups[i] != null)
            {
                uiPowerups[i].UpdateCount();
            }
        }
    }

    /// <summary>
    /// Returns the first button whose powerupId matches, or null if none does.
    /// </summary>
    public UIPowerup GetUiPowerUp(Powerup.Types type)
    {
        for (int i = 0; i < uiPowerups.Length; ++i)
        {
            if (uiPowerups[i] != null && uiPowerups[i].powerupId == type)
            {
                return uiPowerups[i];
            }
        }
        return null;
    }
   
    /// <summary>
    /// Instantiates the prefab into the slot and destroys any button already there. The count comes
    /// from the new button's own powerupId. If the slot is missing, nothing changes and null is
    /// returned.
    /// </summary>
    public UIPowerup SetUiPowerUp(GameObject powerupPrefab, int index)
    {
        Transform powerupParent = transform.FindChild("PowerupMenuContainer");
        Transform parent = powerupParent.FindChild("Powerup" + (index + 1));
                
        if (parent != null)
        {
            GameObject go = Instantiate(powerupPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            UIPowerup up = go.GetComponent<UIPowerup>();
            up.SetAmount(PowerupManager.Instance.GetPowerupCount(up.powerupId));
            up.transform.parent = parent;
            up.transform.position = parent.position;
            up.transform.localScale = new Vector3(1, 1, 1);
            if (uiPowerups[index] != null) {
            	Destroy(uiPowerups[index].gameObject);
            }
            uiPowerups[index] = up;
            return uiPowerups[index];
        }
        return null;
    }

    public UIPowerup GetUiPowerUp(int index)
    {
        return uiPowerups[index];
    }
    /// <summary>
    /// Stores the given button without instantiating it or destroying the one previously at that
    /// index.
    /// </summary>
    public void ForceUiPowerUp(UIPowerup p, int index)
    {
        uiPowerups[index] = p;
    }

    /// <summary>
    /// Visible world height is twice the orthographic size, and width follows the screen aspect.
    /// With size 5 on a 1920×1080 screen, height is 10 and width about 17.78. Powerup3 is then
    /// placed at x = width/6 ≈ 2.96 and y = 0.4 × height = 4, in world coordinates.
    /// </summary>
    public void SetMousePosition()
    {
        float height = (Camera.main.orthographicSize * 2);
        float width = height / Screen.height * Screen.width;
        Transform powerupParent = transform.FindChild("PowerupMenuContainer");        
        Transform parent = powerupParent.FindChild("Powerup3");
        parent.position = new Vector3(width/2 - (width / 3), height/2 - (height/10), parent.position.z);
    }
}
