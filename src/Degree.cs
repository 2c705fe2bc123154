/*
 * Wraps an angle in degrees as a float, with arithmetic against plain floats, implicit conversions
 * to and from float and Radian, and rotation of a 2D vector about the z axis. Its nested Converter
 * writes the angle as a bare JSON number and reads one back.
 */
#pragma warning disable 0660, 0661
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Evnonex
{
	[JsonConverter(typeof(Converter))]
	public struct Degree : IAngle, IEquatable<Degree>
	{
		public float angle;

		public Degree(float angle = 0f) 
		{
			this.angle = angle;
		}

		public Degree(double angle = 0f) 
		{
			this.angle = (float)angle;
		}

		public Degree(Degree src)
		{
			this.angle = src.angle;
		}

		public Degree(Radian r)
		{
			// 57.29578 is 180/π, so r.angle = π gives 180.
			this.angle = 57.29578f * r.angle;
		}

		Degree Normalize()
		{
			// Wrapping into one turn is done by Radian.Normalize and converted back.
			this.angle = this.ToRandian().Normalize().ToDegree().angle;
			return this;
		}

		Degree NormalizeCopy()
		{
			Degree d = new Degree(this);
			return d.Normalize();
		}

		public Degree ToDegree() { return new Degree(this); }
		public Radian ToRandian() { return new Radian(this); }
		public Vector2 ToVector2(Vector2 basis)
		{
			// Rotates basis by this many degrees about the z axis; (1, 0) at 90 gives about (0,
			// 1).
			return (Quaternion.Euler(0f, 0f, this.angle) * new Vector3(basis.x, basis.y, 0f)).XY();
		}

		/// <summary>
		/// Compares exactly, while Equals uses Mathf.Approximately, so two very close angles can be
		/// Equals but not ==.
		/// </summary>
		public static bool operator==(Degree a, Degree b)
		{
			return a.angle == b.angle;
		}

		public static bool operator!=(Degree a, Degree b)
		{
			return !(a == b);
		}

		public static Degree operator+(Degree a, float b) 
		{
			return new Degree(a.angle + b);
		}

		public static Degree operator-(Degree a, float b) 
		{
			return new Degree(a.angle - b);
		}

		public static Degree operator*(Degree a, float b) 
		{
			return new Degree(a.angle * b);
		}

		public static Degree operator/(Degree a, float b) 
		{
			return new Degree(a.angle / b);
		}

		public bool Equals(Degree other)
		{
			return Mathf.Approximately(this.angle, other.angle);
		}

		public override bool Equals(object obj)
		{
			var o = (Degree)obj;
			return this.Equals(o);
		}

		public override int GetHashCode()
		{
			// The hash is the angle truncated toward zero, so 10.2 and 10.9 both give 10.
			return (int)this.angle;
		}

		public static implicit operator float(Degree d) { return d.angle; }
		public static implicit operator Degree(float v) { return new Degree(v); }
		public static implicit operator Degree(Radian r) { return new Degree(r); }

		public override string ToString()
		{
			return $"[degree:{angle}]";
		}

    public class Converter : JsonConverter
    {
			public Converter(){}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				var d = (Degree)value;
				writer.WriteValue(d.angle);
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue,  JsonSerializer serializer)
			{
        if(reader.TokenType == JsonToken.Null) { return new Degree(0f); } // it will be parsed as a float by JToken.

				JToken jt = JToken.Load(reader);
				// Whatever token ToObject<float> can read, such as a number, becomes the angle.
				return new Degree(jt.ToObject<float>());
			}


			public override bool CanConvert(Type objectType)
			{
				// Accepts both Degree and float as target types.
				return typeof(Degree).IsAssignableFrom(objectType) || typeof(float).IsAssignableFrom(objectType);
			}
		}
	}


}
