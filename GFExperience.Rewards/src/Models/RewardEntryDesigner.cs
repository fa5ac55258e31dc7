/*
 * An IRewardEntry with fixed sample text for title and descriptions and a persona whose lifespan
 * ends at construction time. Id, Type, the URIs and Images are never assigned here, so they stay 0
 * or null.
 */
namespace GFExperience.Rewards.Models
{
    using System;
    using ReactiveUI;
    using GFExperience.Rewards.ViewModels.Dialogs;
    using GFExperience.WebService.Response;

    internal sealed class RewardEntryDesigner : ReactiveObject, IRewardEntry
    {
        public RewardEntryDesigner()
        {
            // DateTime.Now is read once, so the persona's end time is the moment of construction
            // and does not advance.
            Persona = new RewardPersonaDesigner
            {
                LifeSpanEndTime = DateTime.Now
            };
        }

        public int Id { get; private set; }

        public string Type { get; private set; }

        public Uri TermsUri { get; private set; }

        public string Title
        {
            get { return "GameTitle"; }
        }

        public string ShortDescription
        {
            get { return "Short description"; }
        }

        public string FullDescription
        {
            get { return "Full description"; }
        }

        public IRewardImage Images { get; private set; }

        public Uri ContentUri { get; private set; }

        public Uri RedeemInstructionUri { get; private set; }

        public IRewardPersona Persona { get; set; }
    }
}
