/*
 * NUnit tests for Variant, a value holder built from a VariantDataType and a value. They cover
 * equality, the typed getters, the checks for empty, multivalued and reference values, and round
 * trips through Serialize and the static Deserialize. Each test builds its own values, and Setup
 * and TearDown do nothing, so no state carries from one test to the next. The round-trip tests
 * turn a Variant into a string, read it back, and compare with AreEqual, so they pass only if
 * Variant's equality accepts what Deserialize returns.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using com.melmedex.ingress.commons.serializable;

namespace com.melmedex.ingress.connector.model.test
{
	/// <summary>
	/// Simple Class use for tests...
	/// </summary>
	[NUnit.Framework.TestFixture]
	public class VariantTest
	{
		/// <summary>
		/// NUnit calls this before every test, but it prepares nothing, so each test must build all
		/// the values it checks.
		/// </summary>
		[NUnit.Framework.SetUp]
		public void Setup()
		{
		}

		[NUnit.Framework.TearDown]
		public void TearDown()
		{
		}

		/// <summary>
		/// The checks cover the same instance, null, a string, a separate instance with the same
		/// type and value, the same type with another value, and another type altogether.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestEqualsBoolean()
		{
			Variant a = new Variant(VariantDataType.BOOLEAN, true);
			NUnit.Framework.Assert.AreEqual(a, a);
			NUnit.Framework.Assert.AreNotEqual(a, null);
			NUnit.Framework.Assert.AreNotEqual(a, "test");
			Variant b = new Variant(VariantDataType.BOOLEAN, true);
			NUnit.Framework.Assert.AreEqual(a, b);
			Variant c = new Variant(VariantDataType.BOOLEAN, false);
			NUnit.Framework.Assert.AreNotEqual(a, c);
			Variant d = new Variant(VariantDataType.DOUBLE, 3.14);
			NUnit.Framework.Assert.AreNotEqual(a, d);
		}

		/// <summary>
		/// Tests the equals list.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestEqualsList()
		{
			Variant a = new Variant(VariantDataType.BOOLEAN, true);
			Variant b = new Variant(VariantDataType.BOOLEAN, true);
			Variant c = new Variant(VariantDataType.BOOLEAN, false);
			Variant[] l1 = new Variant[] {a, b, c};

			// Fresh instances mean l2 shares no objects with l1, so any match has to come from
			// value equality and not from identity.
			a = new Variant(VariantDataType.BOOLEAN, true);
			b = new Variant(VariantDataType.BOOLEAN, true);
			c = new Variant(VariantDataType.BOOLEAN, false);
			Variant[] l2 = new Variant[] {a, b, c};

			a = new Variant(VariantDataType.BOOLEAN, true);
			b = new Variant(VariantDataType.BOOLEAN, false);
			c = new Variant(VariantDataType.BOOLEAN, false);
			Variant[] l3 = new Variant[] {a, b, c};

			Variant v1 = new Variant(VariantDataType.LIST, l1);
			Variant v2 = new Variant(VariantDataType.LIST, l2);
			Variant v3 = new Variant(VariantDataType.LIST, l3);

			// NUnit compares arrays element by element, so these checks rest on Variant equality.
			// l1 and l2 hold true, true, false, while l3 differs only in its second entry.
			NUnit.Framework.Assert.AreEqual(l1, l2);
			NUnit.Framework.Assert.AreNotEqual(l1, l3);
			NUnit.Framework.Assert.AreEqual(v1, v2);
			NUnit.Framework.Assert.AreNotEqual(v1, v3);
		}

		/// <summary>
		/// Tests the equals map.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestEqualsMap()
		{
			Variant v1 = new Variant(VariantDataType.BOOLEAN, true);
			Variant v2 = new Variant(VariantDataType.BOOLEAN, true);
			Variant v3 = new Variant(VariantDataType.BOOLEAN, false);
			System.Collections.Generic.Dictionary<string, Variant> l1 = new System.Collections.Generic.Dictionary<string, Variant>();
			l1.Add("v1", v1);
			l1.Add("v2", v2);
			l1.Add("v3", v3);

			System.Collections.Generic.Dictionary<string, Variant> l2 = new System.Collections.Generic.Dictionary<string, Variant>();
			// l2 maps each key to the very same object as l1, so the two dictionaries match pair
			// by pair.
			l2.Add("v1", v1);
			l2.Add("v2", v2);
			l2.Add("v3", v3);

			// Reassigning v1 and v2 does not change the dictionaries, which still hold the earlier
			// boolean objects.
			v1 = new Variant(VariantDataType.MAP, l1);
			v2 = new Variant(VariantDataType.MAP, l2);
			NUnit.Framework.Assert.AreEqual(v1, v2);
		}

		/// <summary>
		/// Tests the get boolean.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestGetBoolean()
		{
			Variant a = new Variant(VariantDataType.BOOLEAN, true);
			NUnit.Framework.Assert.IsTrue(a.GetBoolean() == true);
		}

		/// <summary>
		/// Tests the get date.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestGetDate()
		{
			// DateTime.Now carries sub-second ticks and AreEqual needs an exact match, so GetDate
			// must return the stored value unchanged.
			DateTime d = DateTime.Now;
			Variant a = new Variant(VariantDataType.DATE, d);
			NUnit.Framework.Assert.AreEqual(d, a.GetDate());
		}

		/// <summary>
		/// Tests the get double.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestGetDouble()
		{
			double pi = Math.PI;
			Variant a = new Variant(VariantDataType.DOUBLE, Math.PI);
			NUnit.Framework.Assert.AreEqual(pi, a.GetDouble());
		}

		/// <summary>
		/// Tests the get long.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestGetLong()
		{
			// The cast applies before the subtraction: Math.Pow gives 2147483648.0, the cast makes
			// it 2147483648, and subtracting 1 gives 2147483647, the largest int.
			long l = (long) Math.Pow(2, 31) - 1;
			Variant v = new Variant(VariantDataType.LONG, l);
			NUnit.Framework.Assert.AreEqual(l, v.GetLong());
		}

		/// <summary>
		/// Tests the get object.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestGetObject()
		{
			string s = "test";
			Variant v = new Variant(VariantDataType.STRING, s);
			// GetObject hands back the stored value without a typed cast, and AreEqual compares
			// the two strings by value.
			NUnit.Framework.Assert.AreEqual(s, v.GetObject());
		}

		/// <summary>
		/// Tests the get string.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestGetString()
		{
			string s = "test";
			Variant v = new Variant(VariantDataType.STRING, s);
			NUnit.Framework.Assert.AreEqual(s, v.GetString());
		}

		/// <summary>
		/// Tests the get string list.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestGetStringList()
		{
			System.Collections.Generic.List<string> l = new System.Collections.Generic.List<string>();
			for (int i = 0; i < 10; i++)
			{
				// Concatenating with an empty string gives the entries "0" through "9".
				l.Add("" + i);
			}
			Variant v = Variant.CreateVariant(l);
			// The list passes to the static factory with no type argument, and the value read back
			// must match the source in count, order and content.
			NUnit.Framework.Assert.AreEqual(l, v.GetStringList());
		}

		/// <summary>
		/// Tests the get type.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestGetType()
		{
			Variant a = new Variant(VariantDataType.STRING, "test");
			NUnit.Framework.Assert.AreEqual(VariantDataType.STRING, a.Type);
		}

		/// <summary>
		/// Tests the get type name.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestGetTypeName()
		{
			Variant a = new Variant(VariantDataType.STRING, "test");
			// The expected name is "String", which is spelled differently from the enum member
			// STRING.
			NUnit.Framework.Assert.AreEqual("String", a.GetTypeName());
		}

		/// <summary>
		/// Tests the get value.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestGetValue()
		{
			Variant a = new Variant(VariantDataType.STRING, "test");
			NUnit.Framework.Assert.AreEqual("test", a.Value);
		}

		/// <summary>
		/// Test is empty using empty List.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestIsEmpty()
		{
			System.Collections.Generic.List<string> a = new System.Collections.Generic.List<string>();
			for (int i = 0; i < 10; i++)
			{
				a.Add("" + i);
			}
			Variant v = Variant.CreateVariant(a);
			NUnit.Framework.Assert.IsFalse(v.IsEmpty());
			// A capacity of zero leaves the list with no items, which is the case IsEmpty must
			// report as true.
			a = new System.Collections.Generic.List<string>(0);
			v = Variant.CreateVariant(a);
			NUnit.Framework.Assert.IsTrue(v.IsEmpty());
		}

		/// <summary>
		/// Tests the is multivalued.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestIsMultivalued()
		{
			System.Collections.Generic.List<string> a = new System.Collections.Generic.List<string>();
			for (int i = 0; i < 10; i++)
			{
				a.Add("" + i);
			}
			Variant v = Variant.CreateVariant(a);
			NUnit.Framework.Assert.IsTrue(v.IsMultivalued());
			// A single double is the contrasting case: one value is not multivalued.
			v = new Variant(VariantDataType.DOUBLE, 3.14);
			NUnit.Framework.Assert.IsFalse(v.IsMultivalued());
		}

		/// <summary>
		/// Trivially test, that Variant that is a reference is identified as a reference.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestIsReference()
		{
			Reference r = new Reference();
			r.ArchiveId = "1a2b3c4d5e6f7890";
			r.Name = "test";
			r.Parent = null;
			r.Path = "/Test";
			// Only the type tag marks this as a reference. The same check on a DOUBLE must come
			// out false.
			Variant v = new Variant(VariantDataType.SOFT_REFERENCE, r);
			NUnit.Framework.Assert.IsTrue(v.IsReference());
			v = new Variant(VariantDataType.DOUBLE, 3.14);
			NUnit.Framework.Assert.IsFalse(v.IsReference());
		}

		/// <summary>
		/// Tests the Variant class to serialize boolean properties.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestSerializeBoolean()
		{
			Variant v = new Variant(VariantDataType.BOOLEAN, true);
			// Round trip: the value goes to text and back, and the result must equal the original.
			string s = v.Serialize();
			Variant o = Variant.Deserialize(s);
			NUnit.Framework.Assert.AreEqual(v, o);
		}

		/// <summary>
		/// Tests the Variant class to serialize date properties.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestSerializeDate()
		{
			// A Now timestamp keeps its full tick precision, so the serialized text must carry
			// enough detail for the read-back value to compare equal.
			DateTime d = DateTime.Now;
			Variant v = new Variant(VariantDataType.DATE, d);
			string s = v.Serialize();
			Variant o = Variant.Deserialize(s);
			NUnit.Framework.Assert.AreEqual(v, o);
		}

		/// <summary>
		/// Tests the Variant class to serialize double properties.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestSerializeDouble()
		{
			double pi = Math.PI;
			Variant v = new Variant(VariantDataType.DOUBLE, pi);
			string s = v.Serialize();
			Variant o = Variant.Deserialize(s);
			NUnit.Framework.Assert.AreEqual(v, o);
		}

		/// <summary>
		/// Tests the Variant to serialize hard reference properties.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestSerializeHardRef()
		{
			Reference root = new Reference();
			root.ArchiveId = "1";
			root.Name = "";
			root.Parent = null;
			root.Path = "/";
			Reference child = new Reference();
			child.ArchiveId = "2";
			child.Name = "test";
			child.Parent = null;
			child.Path = "/test";
			// The child has a null Parent, so the serialized form carries a single reference with
			// no chain above it.
			Variant v = new Variant(VariantDataType.HARD_REFERENCE, child);
			string s = v.Serialize();
			Variant o = Variant.Deserialize(s);
			NUnit.Framework.Assert.AreEqual(v, o);
		}

		/// <summary>
		/// Tests the Variant to serialize soft reference properties.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestSerializeSoftRef()
		{
			Reference root = new Reference();
			root.ArchiveId = "1";
			root.Name = "";
			root.Parent = null;
			root.Path = "/";
			Reference child = new Reference();
			child.ArchiveId = "2";
			child.Name = "test";
			child.Parent = null;
			child.Path = "/test";
			Variant v = new Variant(VariantDataType.SOFT_REFERENCE, child);
			string s = v.Serialize();
			// Prints the serialized text to the console, where it shows up in the test output.
			System.Console.Out.WriteLine(s);
			Variant o = Variant.Deserialize(s);
			NUnit.Framework.Assert.AreEqual(v, o);
		}

		/// <summary>
		/// Tests the Variant class to serialize list properties.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestSerializeList()
		{
			Variant a = new Variant(VariantDataType.BOOLEAN, true);
			Variant b = new Variant(VariantDataType.BOOLEAN, true);
			Variant c = new Variant(VariantDataType.BOOLEAN, false);
			Variant[] l = new Variant[] {a, b, c};
			// A LIST Variant wraps an array of three boolean Variants, each of which must survive
			// the round trip.
			Variant v = new Variant(VariantDataType.LIST, l);
			string s = v.Serialize();
			Variant o = Variant.Deserialize(s);
			NUnit.Framework.Assert.AreEqual(v, o);
		}

		/// <summary>
		/// Tests the Variant class to serialize long properties..
		/// </summary>
		[NUnit.Framework.Test]
		public void TestSerializeLong()
		{
			// int.MaxValue is 2147483647, the same number TestGetLong builds.
			Variant v = new Variant(VariantDataType.LONG, int.MaxValue);
			string s = v.Serialize();
			Variant o = Variant.Deserialize(s);
			NUnit.Framework.Assert.AreEqual(v, o);
		}

		/// <summary>
		/// Tests the Variant class to serialize map properties.
		/// </summary>
		[NUnit.Framework.Test]
		public void TestSerializeMap()
		{
			System.Collections.Generic.Dictionary<string, Variant> l = new System.Collections.Generic.Dictionary<string, Variant>();
			Variant a = new Variant(VariantDataType.BOOLEAN, true);
			Variant b = new Variant(VariantDataType.BOOLEAN, true);
			Variant c = new Variant(VariantDataType.BOOLEAN, false);
			l.Add("v1", a);
			l.Add("v2", b);
			l.Add("v3", c);
			// The MAP Variant holds the keys v1 to v3, and the round trip must bring back both
			// keys and values.
			Variant v = new Variant(VariantDataType.MAP, l);
			string s = v.Serialize();
			Variant o = Variant.Deserialize(s);
			NUnit.Framework.Assert.AreEqual(v, o);
		}
	}

}
