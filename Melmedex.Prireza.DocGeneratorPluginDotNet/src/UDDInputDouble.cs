/*
 * Wraps a numeric document input: the constructor marks its type as "Number", and Data() returns
 * the double it was given.
 */
using System;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator
 { 
     public class UDDInputDouble : UDDInputData, IUDDInputDouble
     {
         double m_Data;

         public UDDInputDouble(string name, System.UInt64 objPtr, double data) : base(name, objPtr) 
         {
             m_Type = "Number";
             m_Data = data;
         }

         public double Data() 
         {
             return m_Data;
         }
     }
 }
