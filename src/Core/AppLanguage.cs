/*
 * Two language choices with fixed numeric values: Portuguese is 0, English is 1.
 */
namespace AutoDimension.Core;

public enum AppLanguage
{
    Portuguese = 0,
    English = 1,
}
