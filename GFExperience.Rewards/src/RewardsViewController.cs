/*
 * Decides whether to show the rewards entry point and navigates to it. NavigateViewAsync checks
 * the network, requests the public IP using a device id from GetUniqueId, and checks eligibility
 * for the general rewards campaign with that IP and the client version. If eligible, it builds a
 * relative URI to the rewards entry view carrying the IP and asks the region manager to navigate.
 * IsTaskResultValid gates every step, so a failure, cancellation or null task ends with false.
 */
namespace GFExperience.Rewards
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using Flame.Core.Logging;
    using GFExperience.WebService.Campaign;
    using GFExperience.WebService.Location;
    using GFExperience.Rewards.Views;
    using Microsoft.Practices.Prism;
    using Microsoft.Practices.Prism.Regions;
    using System.Threading.Tasks;
    using Touchstone.Infrastructure;
    using Touchstone.Infrastructure.Extensions.Tasks;
    using Touchstone.Infrastructure.Net;

    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RewardsViewController : IRewardsViewController
    {
        private readonly IAddressRequester _addressRequester;
        private readonly string _clientVersion;
        private readonly ILog<RewardsViewController> _logger;
        private readonly INetworkStatus _networkStatus;
        private readonly IRegionManager _regionManager;
        private readonly ICampaignTargetingRequester _targetingRequester;

        [ImportingConstructor]
        public RewardsViewController(IRegionManager regionManager, IAddressRequester addressRequester,
            ICampaignTargetingRequester targetingRequester, IProductVersion productVersion,
            INetworkStatus networkStatus, ILog<RewardsViewController> logger)
        {
            _regionManager = regionManager;
            _addressRequester = addressRequester;
            _targetingRequester = targetingRequester;
            _networkStatus = networkStatus;
            _logger = logger;
            // The client version string is computed once here and reused for every eligibility
            // request.
            _clientVersion = productVersion.ClientVersion.ToString();
        }

        public Task<bool> NavigateViewAsync()
        {
            if (!_networkStatus.IsAvailable())
            {
                _logger.Warn("Network is not available, do not proceed to targeting check");
                // Mark this request task has been finished if network is not ready
                return TaskResultExtension.FromResult(false);
            }
            // Each lambda receives the previous task itself and returns null at a dead end.
            // Ineligibility or a failed eligibility call yields a null URI, while a failed IP
            // lookup yields a null inner task; both end with a false result below.
            return _addressRequester.GetPublicIpAddressAsync(GetUniqueId()).Select(x =>
            {
                if (!IsTaskResultValid(x)) return null;
                return _targetingRequester.GetEligibilityAsync(Campaigns.GeneralRewards,
                    x.Result, _clientVersion)
                    .Select(t =>
                    {
                        // Not valid or false, no need to navigate to rewards panel
                        if (!IsTaskResultValid(t) || !t.Result)
                            return null;
                        return BuildNavigationContext(x.Result);
                    }, true);
            }, true).Unwrap().ContinueWith(x => IsTaskResultValid(x) && TriggerNavigate(x.Result),
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Appends the query that UriQuery renders, holding the IP under
        /// NavigationContextNames.ClientIpAddress, to the rewards entry view name and makes a
        /// relative URI for navigation.
        /// </summary>
        private Uri BuildNavigationContext(string clientIpAddress)
        {
            var arg = new UriQuery {{NavigationContextNames.ClientIpAddress, clientIpAddress}};
            var viewString = $"{ViewNames.RewardsEntryView}{arg}";
            var navigationUri = new Uri(viewString, UriKind.Relative);
            _logger.InfoFormat("Navigation context built to {0}", navigationUri);

            return navigationUri;
        }

        /// <summary>
        /// Returns a device id: the uppercase hex SHA-1 of the first network interface with a
        /// non-empty physical address, 40 characters once dashes are removed from the 20 hash
        /// bytes. Otherwise, or when one of the two caught exceptions is thrown, it is
        /// Environment.TickCount as text.
        /// </summary>
        private string GetUniqueId()
        {
            var uniqueId = Environment.TickCount.ToString();

            try
            {
                using (var sha1 = SHA1.Create())
                {
                    var macAddress = _networkStatus.GetAllNetworkInterfaces()
                        .Select(x => x.GetPhysicalAddress().GetAddressBytes())
                        .FirstOrDefault(x => x != null && x.Length > 0);
                    if (macAddress != null)
                    {
                        uniqueId = BitConverter.ToString(sha1.ComputeHash(macAddress)).Replace("-", "");
                    }
                }
            }
            catch (NetworkInformationException e)
            {
                _logger.Error(e);
            }
            catch (ArgumentNullException e)
            {
                _logger.Error(e);
            }

            return uniqueId;
        }

        /// <summary>
        /// A task counts as usable only if it exists, is not faulted and completed without
        /// cancellation; a fault logs each inner exception and marks it handled so it counts as
        /// observed.
        /// </summary>
        private bool IsTaskResultValid(Task task)
        {
            if (task == null)
            {
                _logger.Warn("Task chain returned empty task");
                return false;
            }
            if (task.IsFaulted)
            {
                task.Exception.Handle(x =>
                {
                    _logger.Warn(x);
                    return true;
                });
                _logger.Warn("Previous execution has failed, do not continue");
                return false;
            }
            return task.IsCompleted && !task.IsCanceled;
        }

        /// <summary>
        /// Returns true as soon as navigation is requested; the outcome arrives later in the
        /// callback, where a null or false result is only logged and does not change this return
        /// value.
        /// </summary>
        private bool TriggerNavigate(Uri navigationUri)
        {
            if (navigationUri == null)
            {
                _logger.Info("Does not able to acquire proper navigation uri, will not trigger navigation");
                return false;
            }
            _regionManager.RequestNavigate("RewardsEntryPointRegion", navigationUri, result =>
            {
                if (!result.Result.HasValue || !result.Result.Value)
                {
                    _logger.ErrorFormat("Rewards feature initialized, but navigation failed due to {0}", result.Error);
                }
            });
            return true;
        }
    }
}
