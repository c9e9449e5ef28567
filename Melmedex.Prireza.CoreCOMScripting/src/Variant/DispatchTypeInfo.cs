namespace Melmedex.Prireza.CoreCOMScripting.Variant
{
    /// <summary>
    /// Contains the basic Variant type of a function parameter.
    /// </summary>
    public class DispatchTypeInfo
    {
        /// <summary>
        /// Constructs an empty or blank dispatch type information.
        /// </summary>
        public DispatchTypeInfo()
        {
        }

        /// <summary>
        /// Constructs a dispatch information with a specific Variant value type.
        /// </summary>
        public DispatchTypeInfo(EVartype basicType)
        {
            _basicCOMType = basicType;
        }

        /// <summary>
        /// @brief Gets the parameters Variant value type.
        /// </summary>
        public EVartype COMType
        {
            get { return _basicCOMType; }

            set { _basicCOMType = value; }
        }

        /// <summary>
        /// @brief Set/Get the Variant type pointed to when the type is a pointer.
        /// </summary>
        public EVartype COMPointeeType
        {
            get { return _pointeeCOMType; }

            set { _pointeeCOMType = value; }
        }

        /// <summary>
        /// @brief Set/Get the name of the user defined type pointed to.
        /// </summary>
        public string COMUserDefinedPointeeType
        {
            get { return _userDefinedType; }

            set { _userDefinedType = value; }
        }

        private EVartype _basicCOMType = EVartype.VT_NULL;
        private EVartype _pointeeCOMType = EVartype.VT_NULL;
        private string _userDefinedType = "";
    }
}
