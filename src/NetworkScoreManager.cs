/*
 * Holds the training score HUD references and counts the players in the Photon room.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworkScoreManager : MonoBehaviour
{
    public Slider trainingScoreSlider;
    public Text trainingScoreText;

    public static int PlayersCount
    {
        get { return PhotonNetwork.playerList.Length; }
    }
}
