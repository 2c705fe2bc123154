/*
 * Holds a float that is fixed, drawn from a range or drawn from a list, along with a vector of
 * such entries. Parse reads text such as "(1~3)" as a range and "[1,2,5]" as a list, and reads
 * anything else as a fixed number. Each read of Value draws a fresh sample from
 * UnityEngine.Random. The JSON converters write the same text forms back and read them through
 * Parse. FloatRandomVector is written as an array of entries, padded with zeros or cut to
 * desireCount when that is positive.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evnonex {
	[JsonConverter(typeof(Converter))]
	public struct FloatRandomValue {
		public enum ValueType {
			UNKNOWN = 0,
			SINGLE_VALUE,
			RANGE_RANDOM,
			LIST_RANDOM,
		}

		ValueType currentValueType;
		/// <summary>
		/// Holds a boxed float for SINGLE_VALUE, a two-element array for RANGE_RANDOM, a float
		/// array for LIST_RANDOM and null for UNKNOWN; the constructor does not check that value
		/// matches type.
		/// </summary>
		object val;

		public FloatRandomValue(ValueType type = ValueType.UNKNOWN, object value = null) {
			currentValueType = type;
			val = value;
		}

		public float Value {
			get {
				switch(currentValueType) {
					case ValueType.SINGLE_VALUE:
						return (float)val;
					case ValueType.RANGE_RANDOM:
						// The float overload of Random.Range includes both ends, so "(1~3)" can
						// yield any value from 1 to 3.
						return UnityEngine.Random.Range(((float[])val)[0], ((float[])val)[1]);
					case ValueType.LIST_RANDOM:
						// The int overload excludes its maximum, so the index stays within the
						// list and each entry is equally likely.
						return ((float[])val)[UnityEngine.Random.Range(0, ((float[])val).Length)];
					default:
						break;
				}
				return 0.0f;
			}
		}

		public void Parse(object raw_value) {
			currentValueType = ValueType.UNKNOWN;
			val = null;

			var value0 = raw_value as string;
			if(value0 != null) {
				value0 = value0.Trim();
				// An empty string stays UNKNOWN, which reads as 0.
				if(value0.Length == 0) return;
				switch(value0[0]) {
					case '(': //range random
						// Drops the first and last characters, so "(1~3)" becomes "1~3" and splits
						// into "1" and "3"; an unparsable side becomes 0, since TryParse writes 0
						// on failure.
						value0 = value0.Substring(1,value0.Length-2);
						var values0 = value0.Split('~');
						var rand0 = new float[2];
						float.TryParse(values0[0], out rand0[0]);
						float.TryParse(values0[1], out rand0[1]);

						currentValueType = ValueType.RANGE_RANDOM;
						val = rand0;
						break;
					case '[': //list random
						value0 = value0.Substring(1,value0.Length-2);
						// "[1,2,5]" gives three entries, and blank or unparsable items become 0.
						var values1 = value0.Split(',');
						var rand1 = new float[values1.Length];
						for(int i=0; i < values1.Length; i++) {
							float.TryParse(values1[i], out rand1[i]);
						}

						currentValueType = ValueType.LIST_RANDOM;
						val = rand1;
						break;
					default: //force convert to single value
						ForceConvertFloat(value0);
						break;
				}
			}else{
				// Non-string input such as an int 5 is converted to 5f.
				ForceConvertFloat(raw_value);
			}
		}

		void ForceConvertFloat(object rawvalue) {
			currentValueType = ValueType.SINGLE_VALUE;
			val = (float)System.Convert.ChangeType(rawvalue, typeof(float));
		}

		/// <summary>
		/// Implicit operators
		/// </summary>
		public static implicit operator float(FloatRandomValue v) { return v.Value; }
		public static implicit operator FloatRandomValue (float v) {
			return new FloatRandomValue {
				currentValueType = ValueType.SINGLE_VALUE,
				val = v,
			};
		}
		/// <summary>
		/// Parses the text, so FloatRandomValue r = "(0~1)" gives a range.
		/// </summary>
		public static implicit operator FloatRandomValue (string v) {
			var ret = new FloatRandomValue();
			ret.Parse(v);
			return ret;
		}

		/// <summary>
		/// json converter
		/// </summary>
		public class Converter : JsonConverter {
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
				if(value == null){
					writer.WriteNull();
					return;
				}

				var v = (FloatRandomValue)value;
				// A fixed value is written as a JSON number, and the random forms are written as
				// strings in the text forms Parse accepts, so a round trip keeps the kind.
				switch(v.currentValueType) {
					case ValueType.SINGLE_VALUE:
						writer.WriteValue(v.Value);
					break;
					case ValueType.RANGE_RANDOM:
						var vv0 = (float[])v.val;
						writer.WriteValue("({0}~{1})".Form(vv0[0], vv0[1]));
					break;
					case ValueType.LIST_RANDOM:
						var vv1 = (float[])v.val;
						writer.WriteValue("[{0}]".Form(vv1.JoinString(",", 0, vv1.Length)));
					break;
					default:
						writer.WriteNull();
					break;
				}				
			}

			public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer) {
				if(reader.TokenType == JsonToken.Null) return null;

				var jobject = JToken.Load(reader);

				var ret = new FloatRandomValue();
				switch(jobject.Type) {
					case JTokenType.String:
						ret.Parse(jobject.Value<string>());
					break;
					// Numbers arrive as a boxed float and become a fixed value; any other token
					// type, such as a bool or an array, becomes a fixed 0.
					case JTokenType.Integer:
					case JTokenType.Float:
						ret.Parse(jobject.Value<float>());
					break;
					default:
						ret.Parse(0f);
					break;
				}

				return ret;
			}

			public override bool CanConvert(System.Type objectType) {
				return typeof(FloatRandomValue).IsAssignableFrom(objectType);
			}
		}
	}

	/// <summary>
	/// Wraps an array of entries, and the vector properties sample each entry anew on every read,
	/// so two reads can differ.
	/// </summary>
	[JsonConverter(typeof(FloatRandomVector.JsonConverter))]
	public class FloatRandomVector : IClosable {
		public FloatRandomValue[] values;
		public FloatRandomVector(FloatRandomValue[] values = null) {
			this.values = values;
		}

		public void Reset(int count) {
			this.values = new FloatRandomValue[count];
		}

		public float[] ToFloatArray() {
			var ret = new float[values.Length];
			for(int i = 0; i < values.Length ; i++) {
				ret[i] = values[i].Value;
			}
			return ret;
		}

		public Vector2 Vector2Value {
			get {
				// Needs at least one entry; a missing second component reads as 0, and entries
				// past the second are ignored.
				var len = values.Length;
				switch(len) {
					case 1:
						return new Vector2(values[0].Value, 0);
					default:
						return new Vector2(values[0].Value, values[1].Value);
				}
			}
		}
		public Vector3 Vector3Value {
			get {
				switch(values.Length) {
					case 1:
						return new Vector3(values[0].Value, 0, 0); 
					case 2:
						return new Vector3(values[0].Value, values[1].Value, 0); 
					default:
						return new Vector3(values[0].Value, values[1].Value, values[2].Value); 
				}
			}
		}

		public Vector4 Vector4Value {
			get {
				switch(values.Length) {
					case 1:
						return new Vector4(values[0].Value, 0, 0, 0); 
					case 2:
						return new Vector4(values[0].Value, values[1].Value, 0, 0); 
					case 3:
						return new Vector4(values[0].Value, values[1].Value, values[2].Value, 0);
					default:
						return new Vector4(values[0].Value, values[1].Value, values[2].Value, values[3].Value); 
				}
			}
		}

		#region Closable Exptension
		public void Close() {
			values = null;
		}
		#endregion

		public FloatRandomVector Clone()
		{
			var ret = new FloatRandomVector();
			ret.CopyFrom(this);
			return ret;
		}

		public void CopyFrom (FloatRandomVector src)
		{
			// Copies the array, but range and list entries keep sharing their inner float arrays
			// with the source.
			this.values = (FloatRandomValue[])src.values.Clone();
		}

		public class JsonConverter : Newtonsoft.Json.JsonConverter {
			/// <summary>
			/// A positive count fixes how many elements are written and is passed on when reading;
			/// zero or less means the array's own length.
			/// </summary>
			public int desireCount = -1;

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
				if(value == null) {
					writer.WriteNull();
					return;
				}

				FloatRandomVector obj = (FloatRandomVector)value;

				writer.WriteStartArray();

				// With desireCount 3 and two entries the output is [v0, v1, 0]; with desireCount 1
				// only v0 is written.
				int length = desireCount <= 0 ? obj.values.Length : desireCount;

				for(int i = 0; i < length; ++i) {
					if(i < obj.values.Length) {
						writer.WriteRawValue(
							JsonConvert.SerializeObject(
								obj.values[i],
								new FloatRandomValue.Converter()
							)
						);
					}else{
						writer.WriteValue(0);
					}
				}

				writer.WriteEndArray();
			}

			public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer) {
				if(reader.TokenType == JsonToken.Null) return null;
				var jarray = JToken.Load(reader);
				return jarray.ToFloatRandomVector(desireCount);
			}

			public override bool CanConvert(System.Type object_type) {
				return typeof(FloatRandomVector).IsAssignableFrom(object_type);
			}
		}

		public class JsonArrayConverter : Newtonsoft.Json.JsonConverter {
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
				if(value == null) {
					writer.WriteNull();
					return;
				}

				FloatRandomVector[] arr = value as FloatRandomVector[];
				if(arr == null){
					writer.WriteNull();
					return;
				}

				writer.WriteStartArray();

				for(int i=0; i < arr.Length; i++) {
					// Each vector is written through a fresh converter whose desireCount is -1, so
					// every entry is kept.
					writer.WriteRawValue(JsonConvert.SerializeObject(arr[i], new FloatRandomVector.JsonConverter()));
				}

				writer.WriteEndArray();
			}

			public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer) {
				if(reader.TokenType == JsonToken.Null) return null;
				var jarray = JToken.Load(reader);
				return jarray.ToFloatRandomVectorArray(-1);
			}

			public override bool CanConvert(System.Type object_type) {
				return typeof(FloatRandomVector[]).IsAssignableFrom(object_type);
			}
		}

	}
}
