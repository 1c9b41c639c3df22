using UnityEngine;

/// <summary>
/// The icon that tells the player a click goes on.
/// </summary>
public class NextPageIcon : MonoBehaviour
{
    public void Activate()
    {
        gameObject.SetActive(true);
    }
}
