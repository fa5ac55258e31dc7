using System;
using System.Reflection;
using log4net;
using NVIDIA.UpdateService.Backend;

namespace NVIDIA.UpdateService.Updates
{
    public class UpdatesTracker : IUpdatesTracker
    {
        /// <summary>
        /// Retrieve type for logging purpose.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly NativeMethodAccessor _methods;

        private readonly IUpdatesChecker _updatesChecker;

        public UpdatesTracker(NativeMethodAccessor methods, IUpdatesChecker checker)
        {
            // Both dependencies are mandatory; null for either throws ArgumentNullException.
            if (methods == null)
            {
                throw new ArgumentNullException();
            }

            if (checker == null)
            {
                throw new ArgumentNullException();
            }

            _methods = methods;
            _updatesChecker = checker;
        }
    }
}
