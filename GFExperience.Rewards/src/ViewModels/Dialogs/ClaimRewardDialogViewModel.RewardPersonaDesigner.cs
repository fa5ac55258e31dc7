/*
 * Supplies a bare IRewardPersona for design-time entries. Status and Products can be set from
 * object initializers. The setters raise no ReactiveObject change notifications. Nothing here sets
 * the other properties, which have private setters, so they keep their default values.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using GFExperience.WebService.Response;
using ReactiveUI;

#endregion

namespace GFExperience.Rewards.ViewModels.Dialogs
{
    internal class RewardPersonaDesigner : ReactiveObject, IRewardPersona
    {
        #region  --Constructors and Destructor--

        public RewardPersonaDesigner()
        {
            // An empty sequence rather than null, so Products.FirstOrDefault() returns null
            // instead of throwing.
            _products = Enumerable.Empty<IRewardClaimProduct>();
        }

        #endregion

        #region  --Fields--

        private IEnumerable<IRewardClaimProduct> _products;

        #endregion

        #region IRewardPersona Members

        public DateTime LifeSpanEndTime { get; set; }

        public DateTime LifeSpanStartTime { get; private set; }
        public string Message { get; private set; }

        public IEnumerable<IRewardClaimProduct> Products
        {
            get { return _products; }
            set { _products = value; }
        }

        public Int32 RewardServiceId { get; private set; }

        public String ServiceCampaignId { get; private set; }

        public PersonaStatus Status { get; set; }

        #endregion
    }
}
