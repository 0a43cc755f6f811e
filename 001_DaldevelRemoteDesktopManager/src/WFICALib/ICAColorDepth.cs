/*
 * Lists four ICA color depths with the power-of-two values 1, 2, 4 and 8.
 */
namespace WFICALib
{
    public enum ICAColorDepth
    {
        Color16 = 1,
        Color256 = 2,
        Color16Bit = 4,
        Color24Bit = 8,
    }
}
