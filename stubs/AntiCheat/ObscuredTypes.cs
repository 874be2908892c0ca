// Stand-in for CodeStage Anti-Cheat Toolkit's obscured types (ObscuredInt, ObscuredBool, ObscuredFloat,
// ObscuredString): each keeps its value XOR-masked with a key of its own and converts implicitly to and from
// the plain type; Json.NET writes and reads them as the plain value.
using System;
using System.Linq;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[JsonConverter(typeof(ObscuredConverter))]
	public struct ObscuredInt : IEquatable<ObscuredInt>
	{
		readonly int currentCryptoKey, hiddenValue;

		ObscuredInt(int value)
		{
			currentCryptoKey = ObscuredConverter.NewKey();
			hiddenValue = value ^ currentCryptoKey;
		}

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.hiddenValue ^ value.currentCryptoKey; }
		public static ObscuredInt operator ++(ObscuredInt value) { return (int)value + 1; }
		public static ObscuredInt operator --(ObscuredInt value) { return (int)value - 1; }
		public bool Equals(ObscuredInt other) { return (int)this == (int)other; }
		public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
		public override int GetHashCode() { return ((int)this).GetHashCode(); }
		public override string ToString() { return ((int)this).ToString(); }
	}

	[JsonConverter(typeof(ObscuredConverter))]
	public struct ObscuredFloat : IEquatable<ObscuredFloat>
	{
		readonly int currentCryptoKey, hiddenValue;

		ObscuredFloat(float value)
		{
			currentCryptoKey = ObscuredConverter.NewKey();
			hiddenValue = BitConverter.SingleToInt32Bits(value) ^ currentCryptoKey;
		}

		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
		public static implicit operator float(ObscuredFloat value) { return BitConverter.Int32BitsToSingle(value.hiddenValue ^ value.currentCryptoKey); }
		public bool Equals(ObscuredFloat other) { return ((float)this).Equals((float)other); }
		public override bool Equals(object obj) { return obj is ObscuredFloat && Equals((ObscuredFloat)obj); }
		public override int GetHashCode() { return ((float)this).GetHashCode(); }
		public override string ToString() { return ((float)this).ToString(); }
	}

	[JsonConverter(typeof(ObscuredConverter))]
	public struct ObscuredBool : IEquatable<ObscuredBool>
	{
		readonly int currentCryptoKey, hiddenValue;

		ObscuredBool(bool value)
		{
			currentCryptoKey = ObscuredConverter.NewKey();
			hiddenValue = (value ? 1 : 0) ^ currentCryptoKey;
		}

		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool value) { return (value.hiddenValue ^ value.currentCryptoKey) != 0; }
		public bool Equals(ObscuredBool other) { return (bool)this == (bool)other; }
		public override bool Equals(object obj) { return obj is ObscuredBool && Equals((ObscuredBool)obj); }
		public override int GetHashCode() { return ((bool)this).GetHashCode(); }
		public override string ToString() { return ((bool)this).ToString(); }
	}

	[JsonConverter(typeof(ObscuredConverter))]
	public sealed class ObscuredString : IEquatable<ObscuredString>
	{
		readonly int currentCryptoKey;
		readonly char[] hiddenValue;

		ObscuredString(string value)
		{
			currentCryptoKey = ObscuredConverter.NewKey();
			hiddenValue = value.Select(c => (char)(c ^ currentCryptoKey)).ToArray();
		}

		public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
		public static implicit operator string(ObscuredString value) { return (object)value == null ? null : value.ToString(); }
		public bool Equals(ObscuredString other) { return (object)other != null && ToString() == other.ToString(); }
		public override bool Equals(object obj) { return Equals(obj as ObscuredString); }
		public override int GetHashCode() { return ToString().GetHashCode(); }
		public override string ToString() { return new string(hiddenValue.Select(c => (char)(c ^ currentCryptoKey)).ToArray()); }
	}

	/// <summary>Writes and reads an obscured value as its plain value.</summary>
	public class ObscuredConverter : JsonConverter
	{
		static readonly Random _random = new Random();

		internal static int NewKey() { lock (_random) return _random.Next(1, 0xFFFF); }

		public override bool CanConvert(Type objectType) { return true; }

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value is ObscuredInt) writer.WriteValue((int)(ObscuredInt)value);
			else if (value is ObscuredFloat) writer.WriteValue((float)(ObscuredFloat)value);
			else if (value is ObscuredBool) writer.WriteValue((bool)(ObscuredBool)value);
			else writer.WriteValue((string)(ObscuredString)value);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (objectType == typeof(ObscuredString)) return (ObscuredString)serializer.Deserialize<string>(reader);
			if (reader.TokenType == JsonToken.Null) return Activator.CreateInstance(objectType);
			if (objectType == typeof(ObscuredInt)) return (ObscuredInt)serializer.Deserialize<int>(reader);
			if (objectType == typeof(ObscuredFloat)) return (ObscuredFloat)serializer.Deserialize<float>(reader);
			return (ObscuredBool)serializer.Deserialize<bool>(reader);
		}
	}
}

namespace CodeStage.AntiCheat.Detectors
{
	/// <summary>Stand-in for the injection detector: it runs while started and never finds anything.</summary>
	public class InjectionDetector
	{
		public static InjectionDetector Instance { get; private set; }

		/// <summary>
		/// The callback is ignored and never called in this stub. In the toolkit, StartDetection
		/// calls it when injected code is found.
		/// </summary>
		public static void StartDetection(Action callback) { Instance = new InjectionDetector(); }

		public static void StopDetection() { Instance = null; }
	}
}
