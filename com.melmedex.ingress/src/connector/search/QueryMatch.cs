/*
 * Declares two match modes: ALL first, with value 0, then ANY.
 */
namespace com.melmedex.ingress.connector.search
{
    public enum QueryMatch
    {
        ALL, ANY
    }
}
