/*
 * Fills the versus banner with each side's name, RP and level from GameManager, and plays its
 * start and winner animations. UpdateData reads the current players on each call, so it shows only
 * what is set when it runs.
 */
using UnityEngine;
using TMPro;

#pragma warning disable 0649

public class VersusBanner : MonoBehaviour
{
    public Animator AnimatorPtr;
    public TextMeshPro TextNamePlayer;
    public TextMeshPro TextRPPlayer;
    public TextMeshPro TextLevelPlayer;
    public TextMeshPro TextNameOpponent;
    public TextMeshPro TextRPOpponent;
    public TextMeshPro TextLevelOpponent;

    public void UpdateData()
    {
        TextNamePlayer.text = GameManager.ins.Player.Name;
        // For example, a TotalRP of 1200 shows as "1200 RP".
        TextRPPlayer.text = GameManager.ins.Player.TotalRP + " RP";
        TextLevelPlayer.text = "Level " + GameManager.ins.Player.Level;
        TextNameOpponent.text = GameManager.ins.Opponent.Name;
        TextRPOpponent.text = GameManager.ins.Opponent.TotalRP + " RP";
        TextLevelOpponent.text = "Level " + GameManager.ins.Opponent.Level;
    }
    public void PlayVersusAnimation()
    {
        AnimatorPtr.Play("vs_start");
    }
    public void PlayWonAnimation(bool playerWon)
    {
        // true plays the player-winner state and false plays the opponent-winner state.
        AnimatorPtr.Play(playerWon ? "vs_playerwinner" : "vs_opponentwinner");
    }
}
