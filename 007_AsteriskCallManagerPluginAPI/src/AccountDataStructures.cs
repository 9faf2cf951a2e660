namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// Lines of insurance an account policy can belong to.
    /// </summary>
    public enum InsurancePolicyType
    {
        WorkersComp,
        Watercraft,
        Surety,
        PrivatePassengerAuto,
        Package,
        Motorcycle,
        Monoline,
        Homeowners,
        GeneralLiability,
        FireDwelling,
        BusinessAuto,
        Bop
    }

    /// <summary>
    /// Channel technologies a phone endpoint can use.
    /// </summary>
    public enum PhoneProtocols
    {
        SIP,
        IAX2,
        ZAP,
        DAHDI
    }
}

namespace AsteriskCallManagerPluginAPI.SearchResults
{
    /// <summary>
    /// Category of a contact's phone number.
    /// </summary>
    public enum PhoneNumberType
    {
        HOME,
        WORK,
        MAIN,
        CELL,
        EXT,
        OTHER
    }
}
