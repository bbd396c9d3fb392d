using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A health bar: a HUD bar of the scene, or an actor's own bar that follows it and goes with it.
/// </summary>
public class HealthSlider : MonoBehaviour
{
    public Slider slider;
    public Text nameText;
    public Image fillImage;
    public Color mineColor = Color.green;
    public Color friendColor = Color.blue;
    public Color enemyColor = Color.red;

    private Transform target;
    private bool ownBar;

    private void Awake()
    {
        if (slider == null) slider = GetComponentInChildren<Slider>(true);
    }

    public void Initialize(Transform position, string playerName, bool isPlayer, bool friendly, bool mine)
    {
        target = position;
        ownBar = true;
        if (nameText != null) nameText.text = playerName ?? "";
        UpdateProps(isPlayer, friendly, mine);
        slider.gameObject.SetActive(false);
    }

    public void UpdateProps(bool isPlayer, bool friendly, bool mine)
    {
        if (nameText != null) nameText.enabled = isPlayer;
        if (fillImage != null) fillImage.color = mine ? mineColor : friendly ? friendColor : enemyColor;
    }

    /// <summary>
    /// An actor's own bar stays hidden until its health first changes.
    /// </summary>
    public void SetValue(bool show, float currentHealth, float maxHealth)
    {
        slider.maxValue = maxHealth;
        slider.value = currentHealth;
        if (show) slider.gameObject.SetActive(true);
    }

    public void SetSliderDirection(bool direction)
    {
        slider.direction = direction ? Slider.Direction.RightToLeft : Slider.Direction.LeftToRight;
    }

    /// <summary>
    /// An actor's own bar is destroyed; a HUD bar stays for the next actor.
    /// </summary>
    public void DestroyHealthSlider()
    {
        if (ownBar) Destroy(gameObject);
    }

    private void LateUpdate()
    {
        if (target != null) transform.position = target.position;
    }
}
