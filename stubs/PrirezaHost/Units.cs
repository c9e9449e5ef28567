// Stand-in for the host's unit system: a small table of units and the number-with-unit parser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PrirezaHost
{
    /// <summary>
    /// Converts values between a small table of units and SI, and parses numbers with units.
    /// </summary>
    public static class Units
    {
        private static readonly Dictionary<string, double> _toSI = new Dictionary<string, double>
        {
            { "m", 1 }, { "mm", 1e-3 }, { "um", 1e-6 }, { "cm", 1e-2 }, { "km", 1e3 },
            { "mil", 2.54e-5 }, { "in", 0.0254 }, { "ft", 0.3048 },
            { "Hz", 1 }, { "kHz", 1e3 }, { "MHz", 1e6 }, { "GHz", 1e9 },
            { "s", 1 }, { "ms", 1e-3 }, { "us", 1e-6 }, { "ns", 1e-9 },
            { "deg", Math.PI / 180 }, { "rad", 1 },
            { "V", 1 }, { "mV", 1e-3 }, { "A", 1 }, { "mA", 1e-3 }, { "W", 1 }, { "mW", 1e-3 }, { "ohm", 1 },
        };

        private const string Number = @"[+-]?(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?";
        private static readonly Regex _real = new Regex(@"^\s*(" + Number + @")\s*([A-Za-z]*)\s*$");
        private static readonly Regex _complex = new Regex(
            @"^\s*(?:(" + Number + @")\s*(?=[+-]))?(?:([+-]?\s*(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?)\s*[ij])\s*([A-Za-z]*)\s*$");

        public static bool IsValid(string unit)
        {
            return unit != null && _toSI.ContainsKey(unit);
        }

        public static bool ToSI(string unit, ref double value)
        {
            if (!IsValid(unit))
                return false;
            value *= _toSI[unit];
            return true;
        }

        public static bool FromSI(string unit, ref double value)
        {
            if (!IsValid(unit))
                return false;
            value /= _toSI[unit];
            return true;
        }

        /// <summary>"2.5mm" gives 2.5 and "mm"; a number without unit gives an empty unit; an unknown unit fails.</summary>
        public static bool ParseNumber(string text, out double value, out string unit)
        {
            value = 0;
            unit = "";
            Match m = _real.Match(text ?? "");
            if (!m.Success)
                return false;
            unit = m.Groups[2].Value;
            if (unit.Length > 0 && !IsValid(unit))
                return false;
            value = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>"1+2j mm" gives 1, 2, complex and "mm"; a real number gives an imaginary part of 0.</summary>
        public static bool ParseComplex(string text, out double re, out double im, out bool isComplex, out string unit)
        {
            im = 0;
            isComplex = false;
            if (ParseNumber(text, out re, out unit))
                return true;
            Match m = _complex.Match(text ?? "");
            if (!m.Success)
                return false;
            unit = m.Groups[3].Value;
            if (unit.Length > 0 && !IsValid(unit))
                return false;
            re = m.Groups[1].Success ? double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
            im = double.Parse(m.Groups[2].Value.Replace(" ", ""), CultureInfo.InvariantCulture);
            isComplex = true;
            return true;
        }
    }
}
