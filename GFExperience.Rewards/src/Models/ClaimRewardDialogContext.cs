/*
 * Holds a reward entry together with the client IP address; both are set only by the constructor
 * and do not change afterwards.
 */
namespace GFExperience.Rewards.Models
{
    using GFExperience.WebService.Response;

    internal sealed class ClaimRewardDialogContext
    {
        public IRewardEntry RewardEntry { get; private set; }

        public string ClientIpAddress { get; private set; }

        public ClaimRewardDialogContext(IRewardEntry entry, string ipAddress)
        {
            RewardEntry = entry;
            ClientIpAddress = ipAddress;
        }
    }
}
