/*
 * Defines one internal string constant, GeneralRewards, grouped under Campaigns for reuse within
 * the assembly.
 */
namespace GFExperience.Rewards
{
    internal static class Campaigns
    {
        public const string GeneralRewards = "GFE_ENABLE_REWARDS";
    }
}
