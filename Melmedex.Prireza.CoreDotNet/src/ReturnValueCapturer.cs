using System;
using System.Runtime.InteropServices;

using S = System.String;

namespace Melmedex.Prireza.CoreDotNet
{
    public class ReturnValueCapturer
    {
        // Delegate to hold a type-safe callback for setting the double vector return value.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetDoubleVectorReturnValue(IntPtr doubleArray, int arraySize);

        // Delegate to hold a type-safe callback for setting the int8 vector return value.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetInt8VectorReturnValue(IntPtr int8Array, int arraySize);

        public delegate void SetStringReturnValue(S stringRetVal);

        // The return value for a string type (if it exists).
        private S _stringRetVal = null;
        // The return value for a string type (if it was set flags the existence of the _stringRetVal).
        private bool _stringRetValueSet = false;
        // The return value for a double vector type (if it exists).
        private double[] _doubleVecRetVal = null;
        // The return value for an int8 vector type (if it exists).
        private byte[] _int8VecRetVal = null;

        //////////////////////////////////////////////////////////////////////////////////////////////////

        public void SetString(S val)
        {
            _stringRetVal = val;
            _stringRetValueSet = true;
        }

        public void SetDoubleVector(IntPtr doubleArray, int arraySize)
        {
            _doubleVecRetVal = new double[arraySize];
            Marshal.Copy(doubleArray, _doubleVecRetVal, 0, arraySize);
        }

        public void SetInt8Vector(IntPtr int8Array, int arraySize)
        {
            _int8VecRetVal = new byte[arraySize];
            Marshal.Copy(int8Array, _int8VecRetVal, 0, arraySize);
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets a value indicating whether is string return value set.
        /// </summary>
        /// <value>
        ///     <c>true</c> if is string return value set; otherwise, <c>false</c>.
        ///     </value>
        public bool IsStringReturnValueSet
        {
            get
            {
                return _stringRetValueSet;
            }
        }
        public S StringReturnValue
        {
            get
            {
                return _stringRetVal;
            }
        }

        public double[] DoubleVectorReturnValue
        {
            get
            {
                return _doubleVecRetVal;
            }
        }

        public byte[] Int8VectorReturnValue
        {
            get
            {
                return _int8VecRetVal;
            }
        }
    }
}
