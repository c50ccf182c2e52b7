using UnityEngine;

/// <summary>
/// Listed in DiceManager.Minions.
/// </summary>
public class Minion : MonoBehaviour
{
}
