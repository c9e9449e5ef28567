/*
 * Declares ten comparison kinds, from EQUAL to LIST_DOESNT_CONTAIN.
 */
namespace com.melmedex.ingress.connector.search
{
    public enum Condition
    {
        EQUAL, NOT_EQUAL, GREATER_THAN, LESS_THAN, GREATER_OR_EQUAL, LESS_OR_EQUAL, CONTAINS, LIKE, LIST_CONTAINS, LIST_DOESNT_CONTAIN
    }
}
