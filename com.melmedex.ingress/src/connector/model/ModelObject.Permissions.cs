/*
 * The rest of ModelObject: its kind as a reference, and the permissions set on it. Permissions for
 * an action are kept as the property "__permission_ACTION__", the list of the names of the principals
 * (users or groups) granted that action; the server turns them into "__allowed_actions__".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.melmedex.ingress.commons.serializable;

namespace com.melmedex.ingress.connector.model
{
    public partial class ModelObject
    {
        public override ReferenceType RefType
        {
            get { return IsFile() ? ReferenceType.FILE : IsContainer() ? ReferenceType.CONTAINER : ReferenceType.MODEL; }
            set
            {
                SetFile(value == ReferenceType.FILE);
                SetContainer(value == ReferenceType.CONTAINER);
            }
        }

        /// <summary>
        /// Grants <paramref name="action"/> to the given principals; with <paramref name="append"/>, in addition to
        /// those already granted it.
        /// </summary>
        public void SetPermissions(String action, IEnumerable<ModelObject> permissions, bool append)
        {
            String name = "__permission_" + action + "__";
            List<String> principals = append && Properties.ContainsKey(name) ? Properties[name].GetStringList() : new List<String>();
            principals.AddRange(permissions.Select(p => p.Name).Where(n => !principals.Contains(n)));
            Properties[name] = Variant.CreateVariant(principals);
        }
    }
}
