// Stand-in for the host program's web-service client that the rewards module calls: the
// requesters are services the host hands in, declared here as interfaces, with the response and
// parameter types they carry.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GFExperience.WebService.Response;

namespace GFExperience.WebService.Campaign
{
    public interface ICampaignTargetingRequester
    {
        /// <summary>Whether the campaign applies to this address and client version.</summary>
        Task<bool> GetEligibilityAsync(string campaign, string address, string clientVersion);
    }
}

namespace GFExperience.WebService.Location
{
    public interface IAddressRequester
    {
        Task<string> GetPublicIpAddressAsync(string uniqueId);
    }
}

namespace GFExperience.WebService.Rewards
{
    /// <summary>A rewards service session: what the GPU id is signed with.</summary>
    public interface IRewardsSession
    {
        int SignMode { get; }

        string PublicKey { get; }

        string Nonce { get; }
    }

    public interface IRewardsRequester
    {
        IObservable<IRewardsSession> EstablishSessionAsync();

        IObservable<IEnumerable<IRewardEntry>> GetRewardsCollectionAsync(IRewardsSession session, string signedGpuId, string address);

        IObservable<IRewardEntry> ClaimSingleRewardAsync(IRewardsSession session, IRewardEntry entry, string signedGpuId, string address);
    }
}

namespace GFExperience.WebService.Response
{
    public enum PersonaStatus
    {
        New,
        Available,
        AlreadyClaim
    }

    public interface IRewardEntry
    {
        string Title { get; }

        string ShortDescription { get; }

        Uri TermsUri { get; }

        Uri RedeemInstructionUri { get; }

        IRewardPersona Persona { get; }
    }

    public interface IRewardImage
    {
    }

    /// <summary>The user's standing for a reward.</summary>
    public interface IRewardPersona
    {
        PersonaStatus Status { get; }

        IEnumerable<IRewardClaimProduct> Products { get; }
    }

    public interface IRewardClaimProduct
    {
        IEnumerable<IRewardClaimedCode> ClaimedCodes { get; }
    }

    public interface IRewardClaimedCode
    {
        IEnumerable<string> Code { get; }
    }

    /// <summary>A failure the rewards service reported, with its message for the user.</summary>
    public class RewardResponseException : Exception
    {
        public RewardResponseException(string errorMessage)
            : base(errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; private set; }
    }
}

namespace GFExperience.WebService.Parameters
{
    public class SystemInformationParameter
    {
        public string DriverVersion { get; set; }
    }
}
