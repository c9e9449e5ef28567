/*
 * The declaration of one property of an item type: its name, value type and category.
 */
using com.melmedex.ingress.commons.serializable;

namespace com.melmedex.ingress.connector.model.spec
{
    public class PropertySpec
    {
        public string Name { get; set; }

        public VariantDataType Type { get; set; }

        public string Category { get; set; }
    }
}
