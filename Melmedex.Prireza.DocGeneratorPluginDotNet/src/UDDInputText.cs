/*
 * Wraps a text document input: the constructor marks its type as "Text", and Data() returns the
 * string it was given, which may be null.
 */
using System;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator
 { 
     public class UDDInputText : UDDInputData, IUDDInputText
     {
         string m_Data;

         public UDDInputText(string name, System.UInt64 objPtr, string data) : base(name, objPtr) 
         {
             m_Type = "Text";
             m_Data = data;
         }

         public string Data() 
         {
             return m_Data;
         }
     }
 }     
