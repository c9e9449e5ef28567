/*
 * Holds a named input tied to a native object pointer and provides helpers that turn captured
 * native return values into point maps. Each helper reads parallel x and y sequences from
 * ReturnValueCapturer objects and pairs them index by index. The results are dictionaries keyed by
 * the x value.
 */
using System;
using System.Collections.Generic;
using Melmedex.Prireza.PluginCoreDotNet;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.Util;
namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator
{
    public class UDDInputData : IUDDInputData
    {
        /// <summary>
        /// Pointer to the native input object, fixed at construction and visible to derived
        /// classes.
        /// </summary>
        protected UInt64 m_inputObjPtr;
        protected string m_Type;
        private string m_Name;

        public UDDInputData(string name, UInt64 objPtr) 
        {
            m_Name = name;
            m_inputObjPtr = objPtr;
        }

        public String Name()
        {
            return m_Name;
        }

        public String Type()
        {
            return m_Type;
        }


        /// <summary>
        /// Pairs x[i] with y[i] up to the shorter array's length, so x of length 5 and y of length
        /// 3 gives 3 entries. A null array on either side yields an empty map. A repeated x value
        /// makes Dictionary.Add throw ArgumentException.
        /// </summary>
        protected IDictionary<double, double> GetDoubleData(ReturnValueCapturer xVecCapturer,
                                                           ReturnValueCapturer yVecCapturer)
        {
            double[] xData = xVecCapturer.DoubleVectorReturnValue;
            double[] yData = yVecCapturer.DoubleVectorReturnValue;
            int numPoints = 0;

            if (xData != null && yData != null)
                numPoints = Math.Min(xData.Length, yData.Length);

            Dictionary<double, double> results = new Dictionary<double, double>();
            for (int i = 0; i < numPoints; i++)
            {
                results.Add(xData[i], yData[i]);
            }

            return results;
        }

        /// <summary>
        /// Each x maps to a two-element array holding the real part and then the imaginary part, so
        /// x=1.0, re=2.0, im=-0.5 gives 1.0 → [2.0, -0.5]. The count is the smallest of the three
        /// lengths, and it is zero if any array is null.
        /// </summary>
        protected IDictionary<double, double[]> GetComplexData(ReturnValueCapturer xVecCapturer,
                                                               ReturnValueCapturer yRealVecCapturer,
                                                               ReturnValueCapturer yImagVecCapturer)
        {
            double[] xData = xVecCapturer.DoubleVectorReturnValue;
            double[] yRealData = yRealVecCapturer.DoubleVectorReturnValue;
            double[] yImagData = yImagVecCapturer.DoubleVectorReturnValue;
            int numPoints = 0;

            if (xData != null && yRealData != null && yImagData != null)
                numPoints = Math.Min(xData.Length, Math.Min(yRealData.Length, yImagData.Length));
            
            Dictionary<double, double[]> results = new Dictionary<double, double[]>();
            for (int i = 0; i < numPoints; i++)
            {
                double[] currentPoint = new double[2];
                currentPoint[0] = yRealData[i];
                currentPoint[1] = yImagData[i];
                results.Add(xData[i], currentPoint);
            }

            return results;
        }


        /// <summary>
        /// Decodes each capturer's string with MarshalUtil.XMLStringToList before pairing the
        /// entries. The shorter-length and duplicate-key rules are the same as in the numeric
        /// helpers.
        /// </summary>
        protected IDictionary<string, string> GetTextData(ReturnValueCapturer xVecCapturer,
                                                           ReturnValueCapturer yVecCapturer)
        {
            IList<string> xData = MarshalUtil.XMLStringToList(xVecCapturer.StringReturnValue);
            IList<string> yData = MarshalUtil.XMLStringToList(yVecCapturer.StringReturnValue);
            int numPoints = 0;

            if (xData != null && yData != null)
                numPoints = Math.Min(xData.Count, yData.Count);

            Dictionary<string, string> results = new Dictionary<string, string>();
            for (int i = 0; i < numPoints; i++)
            {
                results.Add(xData[i], yData[i]);
            }

            return results;
        }
    }
}
