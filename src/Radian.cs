/*
 * Wraps an angle in radians as a float, mirroring Degree: arithmetic against floats, implicit
 * conversions to and from float and Degree, and a JSON converter that stores a bare number.
 * Degree's normalization is done through this type's Normalize, while this type's vector rotation
 * goes through Degree. Normalize wraps the angle into a single turn.
 */
#pragma warning disable 0660, 0661

using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Evnonex
{
	[JsonConverter(typeof(Converter))]
	public struct Radian : IAngle, IEquatable<Radian>
	{
		public float angle;

		public Radian(float angle = 0f) 
		{
			this.angle = angle;
		}

		public Radian(double angle = 0f) 
		{
			this.angle = (float)angle;
		}

		public Radian(Radian src)
		{
			this.angle = src.angle;
		}

		public Radian(Degree d)
		{
			// 0.017453292 is π/180, so 180 degrees gives about 3.14159.
			this.angle = 0.017453292f * d.angle;
		}

		/// <summary>
		/// Changes the value it is called on and also returns it.
		/// </summary>
		public Radian Normalize()
		{
			float TWO_RADIAN = (float)(2.0 * Math.PI);
			float value = this.angle / TWO_RADIAN;
			// When the angle divides into a whole number of turns it is zeroed first, so an exact
			// multiple, such as 4π, yields 0.
			bool isInteger = (value == ((int)value));
			if(isInteger) { this.angle = 0; } // normalized should 0 when no remind value.

			// C#'s % keeps the sign of the input: 7 becomes about 0.717 and -7 about -0.717.
			this.angle = this.angle % TWO_RADIAN;
			return this;
		}

		public Radian NormalizeCopy()
		{
			// Works on a copy, so the caller's value is left unchanged.
			Radian d = new Radian(this);
			return d.Normalize();
		}


		public override string ToString()
		{
			return KyExtension.Form("[radian:{0}]", new object[] { this.angle });
		}

		public Degree ToDegree() { return new Degree(this); }
		public Radian ToRandian() { return new Radian(this); }
		public Vector2 ToVector2(Vector2 basis)
		{
			Degree d = new Degree(this);
			return d.ToVector2(basis);
		}

		public static bool operator==(Radian a, Radian b)
		{
			// Unlike Degree's ==, this goes through Equals and so is approximate, by
			// Mathf.Approximately.
			return a.Equals(b);
		}

		public static bool operator!=(Radian a, Radian b)
		{
			return !(a == b);
		}

		public static Radian operator+(Radian a, float b) 
		{
			return new Radian(a.angle + b);
		}

		public static Radian operator-(Radian a, float b) 
		{
			return new Radian(a.angle - b);
		}

		public static Radian operator*(Radian a, float b) 
		{
			return new Radian(a.angle * b);
		}

		public static Radian operator/(Radian a, float b) 
		{
			return new Radian(a.angle / b);
		}

		public bool Equals(Radian other)
		{
			return Mathf.Approximately(this.angle, other.angle);
		}

		public override bool Equals(object obj)
		{
			var o = (Radian)obj;
			return this.Equals(o);
		}

		public override int GetHashCode()
		{
			// The hash is the angle truncated toward zero, so 3.1 and 3.9 both give 3.
			return (int)this.angle;
		}

		public static implicit operator float(Radian d) { return d.angle; }
		public static implicit operator Radian(float v) { return new Radian(v); }
		public static implicit operator Radian(Degree d) { return new Radian(d); }

    public class Converter : JsonConverter
    {
			public Converter(){}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				var d = (Radian)value;
				writer.WriteValue(d.angle);
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue,  JsonSerializer serializer)
			{
        if(reader.TokenType == JsonToken.Null) { return new Radian(0f); } // it will be parsed as a float by JToken.
				JToken jt = JToken.Load(reader);
				// Whatever token ToObject<float> can read, such as a number, becomes the angle,
				// with no conversion from degrees.
				return new Radian(jt.ToObject<float>());
			}

			public override bool CanConvert(Type objectType)
			{
				return typeof(Radian).IsAssignableFrom(objectType) || typeof(float).IsAssignableFrom(objectType);
			}
		}
	}
}
