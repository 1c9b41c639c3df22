using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stage of the CG gallery: shown once one of its variants is unlocked, and a click opens the CG
/// view on the unlocked ones.
/// </summary>
public class CGPreviewButton : MonoBehaviour
{
    public string stageName;
    public Sprite[] variants;
    [HideInInspector] public CGView cg;

    /// <summary>
    /// A variant seen in a level ("<stage><variant>" in unlocks) becomes unlocked.
    /// </summary>
    public void UnlockSprites()
    {
        for (int i = 0; i < variants.Length; i++)
        {
            if (SaveManager.save.unlocks.Contains(stageName + i) && !SaveManager.save.unlocks.Contains(stageName + i + "Unlocked"))
                SaveManager.save.unlocks.Add(stageName + i + "Unlocked");
        }
    }

    public void CheckUnlockedVariants()
    {
        gameObject.SetActive(UnlockedVariants().Length > 0);
    }

    /// <summary>
    /// Called by the button's click.
    /// </summary>
    public void Preview()
    {
        cg.ShowCG(UnlockedVariants());
        TitleManager.instance.SwitchToState("CGView");
    }

    Sprite[] UnlockedVariants()
    {
        List<Sprite> unlocked = new List<Sprite>();
        for (int i = 0; i < variants.Length; i++)
        {
            if (SaveManager.save.unlocks.Contains(stageName + i + "Unlocked"))
                unlocked.Add(variants[i]);
        }
        return unlocked.ToArray();
    }
}
