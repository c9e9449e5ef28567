/*
 * Declares two user kinds, CACHE_USER and DATALINK_USER, and no others.
 */
namespace com.melmedex.ingress.connector
{
    public enum TokenUserType
    {
        CACHE_USER, DATALINK_USER
    }
}
