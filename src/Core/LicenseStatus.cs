/*
 * Seven license outcomes; the first two name granted states, one of them offline.
 */
namespace AutoDimension.Core;

public enum LicenseStatus
{
    Granted,
    GrantedOffline,
    InvalidKey,
    DeviceLimitReached,
    SubscriptionInactive,
    NetworkErrorNoCache,
    TrialAlreadyUsed,
}
