using UnityEngine;

public class UIScreen : MonoBehaviour
{
    public enum UIScreenType
    {
        MainMenu,
        GameModes,
        Settings
    }

    /// <summary>
    /// ChangeMode shows a screen only when this matches the requested type.
    /// </summary>
    public UIScreenType screenType;
}
