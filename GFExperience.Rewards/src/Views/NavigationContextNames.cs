/*
 * Holds one string key, ClientIpAddress, whose value equals its own name.
 */
namespace GFExperience.Rewards.Views
{
    public static class NavigationContextNames
    {
        public const string ClientIpAddress = "ClientIpAddress";
    }
}
