/*
 * Two refresh conditions; Always is 0, so it is the default value.
 */
namespace Seagull.Security
{
    internal enum RefreshCondition
    {
        Always,
        OnFileChanged
    }
}
