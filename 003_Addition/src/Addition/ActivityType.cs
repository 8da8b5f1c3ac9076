/*
 * Lists the activity kinds: nine currency codes, plus Block and Fingers.
 */
namespace Addition
{
    public enum ActivityType
    {
        CAD,
        USD,
        EUR,
        GBP,
        BRL,
        RUB,
        AUD,
        MXN,
        CNY,
        Block,
        Fingers
    }
}
