/*
 * Declares three enumerations: insurance policy kinds, phone channel protocols and, for search
 * results, phone number labels. No member sets a value, so numbers follow declaration order from
 * zero.
 */
namespace AsteriskCallManagerPluginAPI
{
    public enum InsurancePolicyType
    {
        WorkersCompensation,
        Marine,
        Bond,
        PersonalAuto,
        Package,
        Motorcycle,
        Monoline,
        Home,
        Liability,
        CommercialProperty,
        BusinessAuto,
        BusinessOwners
    }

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
