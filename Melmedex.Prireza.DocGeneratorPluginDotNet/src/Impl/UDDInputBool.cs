/*
 * Holds a bool input value with its name and native object pointer, and tags its type as "Bool".
 */
using System;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator
{
    public class UDDInputBool : UDDInputData, API.Interfaces.IUDDInputBool
    {
        private bool m_Data;
        public UDDInputBool(string name, UInt64 objPtr, bool data)
            : base(name, objPtr)
        {
            this.m_Type = "Bool";
            this.m_Data = data;
        }

        /// <summary>
        /// Returns the value captured by the constructor; nothing in this class changes it
        /// afterwards.
        /// </summary>
        public bool Data()
        {
            return m_Data;
        }
    }
}
