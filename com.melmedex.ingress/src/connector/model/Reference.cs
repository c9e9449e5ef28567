/*
 * Refers to a repository item by archive id, name, path and kind, with the reference to its
 * parent, and converts to and from ReferenceData. Two references are equal when all of these are.
 */
using System;
using com.melmedex.ingress.commons.serializable;

namespace com.melmedex.ingress.connector.model
{
    public class Reference
    {
        public enum ReferenceType
        {
            CONTAINER, FILE, MODEL
        }

        private string archiveId;
        private string name;
        private string path;
        private Reference parent;
        /// <summary>
        /// A reference whose kind is never set counts as a MODEL.
        /// </summary>
        private ReferenceType refType = ReferenceType.MODEL;

        public string ArchiveId
        {
            get { return archiveId; }
            set { archiveId = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public Reference Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Virtual, so a subclass can supply its own kind. Equals and both conversions read the
        /// kind through this property, not through the field.
        /// </summary>
        public virtual ReferenceType RefType
        {
            get { return refType; }
            set { refType = value; }
        }

        /// <summary>
        /// Returns null for null data, which ends the recursion that rebuilds the parent chain one
        /// level per call. The kind is matched by name: basicType's name is parsed as a
        /// ReferenceType, and Enum.Parse throws ArgumentException for any name other than
        /// CONTAINER, FILE or MODEL.
        /// </summary>
        public static Reference CreateReference(ReferenceData data)
        {
            if (data == null)
                return null;
            Reference r = new Reference();
            r.ArchiveId = data.archiveId;
            r.Name = data.refName;
            r.Path = data.path;
            r.Parent = CreateReference(data.parentRef);
            r.RefType = (ReferenceType)Enum.Parse(typeof(ReferenceType), data.basicType.ToString());
            return r;
        }

        /// <summary>
        /// Works like CreateReference in the other direction, converting the parent chain
        /// recursively and the kind by name.
        /// </summary>
        public static ReferenceData CreateReferenceData(Reference reference)
        {
            if (reference == null)
                return null;
            ReferenceData data = new ReferenceData();
            data.archiveId = reference.ArchiveId;
            data.refName = reference.Name;
            data.path = reference.Path;
            data.parentRef = CreateReferenceData(reference.Parent);
            data.basicType = (ReferenceDataBasicType)Enum.Parse(typeof(ReferenceDataBasicType), reference.RefType.ToString());
            // Only a ModelObject carries a type name, so a plain Reference leaves typename null.
            ModelObject modelObject = reference as ModelObject;
            data.typename = modelObject != null ? modelObject.GetTypeName() : null;
            return data;
        }

        public override bool Equals(object obj)
        {
            Reference other = obj as Reference;
            // Object.Equals on the parents calls this method again, so the comparison walks both
            // parent chains to their ends. Two null parents count as equal.
            return other != null && archiveId == other.archiveId && name == other.name && path == other.path
                && RefType == other.RefType && Object.Equals(parent, other.parent);
        }

        public override int GetHashCode()
        {
            // Hashes only the id and the path, which Equals also compares, so equal references
            // hash alike. A null field counts as the empty string.
            return (archiveId ?? "").GetHashCode() ^ (path ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return path;
        }
    }
}
