/*
 * Converts colors between 0–255 channel values, Unity's 0–1 float Color and 32-bit ints packed
 * with red in the high byte, plus an exact per-channel equality test.
 */
using UnityEngine;

namespace Evnonex
{
    public static class ColorExtension
    {
        public static Color RGBA255(byte r, byte g, byte b, byte a) 
		{
            return RGBA255((float)r, (float)g, (float)b, (float)a);
        }

        public static Color RGBA255(float r, float g, float b, float a)
        {
            // Example: 255, 128, 0, 255 becomes (1, about 0.502, 0, 1).
            return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
        }

        public static bool Equal(this Color c, Color other)
        {
			return c.r == other.r &&
				   c.g == other.g &&
				   c.b == other.b &&
				   c.a == other.a;
		}

		public static int ToRGBA(this Color32 c)
		{
			// Red lands in bits 24–31, so any red of 128 or more gives a negative int.
			return c.r << 24 | c.g << 16 | c.b << 8 | c.a;
		}

		public static Color32 ToRGB(this int rgb)
		{
			// Reads only the low 24 bits as RGB and sets alpha to 255.
			return new Color32((byte)((rgb >> 16) & 0xff),
										(byte)((rgb >> 8) & 0xff),
										(byte)(rgb & 0xff),
										255);
		}

		public static Color32 ToRGBA(this int rgba)
		{
			return new Color32((byte)((rgba >> 24) & 0xff),
										(byte)((rgba >> 16) & 0xff),
										(byte)((rgba >> 8) & 0xff),
										(byte)(rgba & 0xff));
		}

		public static Color32 ToRGBA(this uint rgba)
		{
			return new Color32((byte)((rgba >> 24) & 0xff),
										(byte)((rgba >> 16) & 0xff),
										(byte)((rgba >> 8) & 0xff),
										(byte)(rgba & 0xff));
		}
    }
}
