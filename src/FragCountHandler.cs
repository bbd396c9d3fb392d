/*
 * Keeps the saved FragLimit preference between 1 and 50 and shows it in the attached input field.
 * OnEnable clamps the stored value and writes any correction back before showing it. SetFragsCount
 * parses the typed text, uses 1 when parsing fails, clamps the result, then shows and saves it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FragCountHandler : MonoBehaviour {

    public Text fragCountText;

    InputField inputField;
    int fragCount;
    int defaultFragCount = 1;

    private void OnEnable() {
        inputField = GetComponent<InputField>();
        // An unset key reads as 0, so a first run stores 1.
        fragCount = PlayerPrefs.GetInt("FragLimit");
        if (fragCount < defaultFragCount) {
            fragCount = defaultFragCount;
            PlayerPrefs.SetInt("FragLimit", defaultFragCount);
        }
        if(fragCount > 50) {
            fragCount = 50;
            PlayerPrefs.SetInt("FragLimit", 50);
        }
        inputField.text = PlayerPrefs.GetInt("FragLimit").ToString();
    }

    public void SetFragsCount() {
        if (int.TryParse(fragCountText.text, out fragCount)) {
            if (fragCount < defaultFragCount) {
                fragCount = defaultFragCount;
            }
            if (fragCount > 50) {
                fragCount = 50;
            }
        }
        else {
            fragCount = defaultFragCount;
        }
        print("save text " + fragCount);
        inputField.text = fragCount.ToString();
        PlayerPrefs.SetInt("FragLimit", fragCount);
        PlayerPrefs.Save();
    }
}
