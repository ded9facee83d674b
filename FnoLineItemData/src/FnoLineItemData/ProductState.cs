/*
 * Lists the fourteen named product states, numbered 0 through 13 in declaration order.
 */
namespace FnoLineItemData
{
    public enum ProductState
    {
        TEST,
        DRAFT,
        DEPLOYED,
        INACTIVE,
        ON_HOLD,
        OBSOLETE,
        ACTIVE,
        UNDEFINED,
        DISABLED,
        ENABLED,
        NEW,
        AUTH,
        UNKNOWN,
        SUPERSEDED
    }
}
