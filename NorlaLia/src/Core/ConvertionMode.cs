/*
 * Declares seven ConvertionMode values, None and six Ignore variants, numbered zero through six.
 */
namespace NorlaLia.Core
{
    public enum ConvertionMode
    {
        None,
        IgnoreXY,
        IgnoreWH,
        IgnoreX,
        IgnoreY,
        IgnoreW,
        IgnoreH
    }
}
