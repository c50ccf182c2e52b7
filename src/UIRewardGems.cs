/// <summary>
/// Handles rewards data for UI reward gems
/// </summary>
public class UIRewardGems : UIReward
{
}
