using UnityEngine;

/// <summary>
/// The shop's UI; the close-app key opens and closes its quit menu.
/// </summary>
public class ShopUI : MonoBehaviour
{
    public GameObject QuitMenu;

    public void enterQM()
    {
        QuitMenu.SetActive(true);
    }

    public void exitQM()
    {
        QuitMenu.SetActive(false);
    }
}
