/*
 * Wraps a float as a duration in seconds (Sec) or in milliseconds (Msec). Conversions between the
 * two scale by 1000, and both convert implicitly to and from plain float. Arithmetic takes a float
 * offset or factor and returns the same unit. Each struct has a nested JSON converter that writes
 * the bare number and reads a JSON null as zero.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evnonex
{
    public struct Sec
    {
        public float value;

        public Sec(float second = 0) { value = second; }
        public Sec(double second = 0) { value = (float)second; }
        public Sec(Sec other) { value = other.value; }
        /// <summary>
        /// Multiplies by 0.001, so a Msec of 1500 becomes a Sec of 1.5.
        /// </summary>
        public Sec(Msec msec) { value = msec.value * 0.001f; }

        /// <summary>
        /// Compares the floats exactly, so durations reached by different arithmetic can be unequal
        /// even when they print alike.
        /// </summary>
        public static bool operator ==(Sec a, Sec b) { return a.value == b.value; }
        public static bool operator !=(Sec a, Sec b) { return !(a == b); }

        /// <summary>
        /// The right operand is a plain float and the result stays in seconds, so new Sec(2) * 3
        /// gives 6 seconds.
        /// </summary>
        public static Sec operator +(Sec a, float b) { return new Sec(a.value + b); }
        public static Sec operator -(Sec a, float b) { return new Sec(a.value - b); }
        public static Sec operator *(Sec a, float b) { return new Sec(a.value * b); }
        public static Sec operator /(Sec a, float b) { return new Sec(a.value / b); }
        
        public override bool Equals(object obj)
        {
            var other = (Sec)obj;
            return value == other.value;
        }

        public override int GetHashCode() { return value.GetHashCode(); }

        public override string ToString()
        {
            return KyExtension.Form("[{0}Seconds]", this.value);
        }

        /// <summary>
        /// Together with the float-to-Sec conversion, this lets a Sec be passed wherever a float is
        /// expected, with the value taken as seconds.
        /// </summary>
        public static implicit operator float(Sec s) { return s.value; }
        public static implicit operator Sec(float v) { return new Sec(v); }
        public static implicit operator Sec(Msec msec) { return new Sec(msec); }
        
        public class Converter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var v = (Sec)value;
                writer.WriteValue(v.value);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                JsonSerializer serializer)
            {
                // A JSON null produces zero seconds rather than an error.
                if (reader.TokenType == JsonToken.Null)
                    return new Sec(0f);

                JToken token = JToken.Load(reader);
                // Loading the token and converting it to float accepts both integer and
                // floating-point numbers.
                return new Sec(token.ToObject<float>());
            }

            public override bool CanConvert(Type objectType)
            {
                // Matches Sec itself; as a struct it has no subclasses, so only that exact type
                // passes.
                return typeof(Sec).IsAssignableFrom(objectType);
            }
        }

    }


    public struct Msec
    {
        public float value;

        public Msec(float msec = 0) { value = msec; }
        public Msec(double msec = 0) { value = (float)msec; }
        public Msec(Msec other) { value = other.value; }
        /// <summary>
        /// Multiplies by 1000, so a Sec of 2.5 becomes a Msec of 2500.
        /// </summary>
        public Msec(Sec sec) { value = sec.value * 1000f; }

        public static bool operator ==(Msec a, Msec b) { return a.value == b.value; }
        public static bool operator !=(Msec a, Msec b) { return !(a == b); }

        public static Msec operator +(Msec a, float b) { return new Msec(a.value + b); }
        public static Msec operator -(Msec a, float b) { return new Msec(a.value - b); }
        public static Msec operator *(Msec a, float b) { return new Msec(a.value * b); }
        public static Msec operator /(Msec a, float b) { return new Msec(a.value / b); }

        public override bool Equals(object obj)
        {
            var other = (Msec)obj;
            return value == other.value;
        }

        public override int GetHashCode() { return value.GetHashCode(); }

        /// <summary>
        /// Converting to float yields milliseconds, not seconds. Passing a Msec where a float in
        /// seconds is expected gives a value 1000 times larger, while passing it where a Sec is
        /// expected goes through the scaling conversion below.
        /// </summary>
        public static implicit operator float(Msec msec) { return msec.value; }
        public static implicit operator Msec(float v) { return new Msec(v); }
        public static implicit operator Msec(Sec sec) { return new Msec(sec); }
        
        public class Converter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var v = (Msec)value;
                writer.WriteValue(v.value);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                JsonSerializer serializer)
            {
                // As with Sec, a JSON null reads as zero.
                if (reader.TokenType == JsonToken.Null)
                    return new Msec(0f);

                JToken token = JToken.Load(reader);
                return new Msec(token.ToObject<float>());
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(Msec).IsAssignableFrom(objectType);
            }
        }
    }
}
