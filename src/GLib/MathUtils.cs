/*
 * Small numeric helpers: linear blending and clamping, easing curves chosen by an Interpolation
 * value, and colour conversion between RGB and HSV. The easing functions expect inputs from 0 to 1
 * and map 0 to 0 and 1 to 1. The HSV forms hold hue, saturation and value in 0 to 1 in the x, y, z
 * or r, g, b channels, so ConvertRGBToHSV and ConvertHSVToRGB(Color) round-trip each other apart
 * from alpha. getHue instead takes integer channels and returns whole degrees.
 */
using System;
using UnityEngine;

namespace GLib
{
    public class MathUtils
    {
        public static float blend(float valueA, float valueB, float ratio)
        {
            // Ratio is not clamped, so values outside 0 to 1 extrapolate: blend(2, 4, 1.5) gives
            // 5.
            return valueA + (valueB - valueA) * ratio;
        }

        public static float clamp(float value, float min, float max)
        {
            // If min is greater than max the result is always min, because Math.Max is applied
            // last.
            return Math.Max(min, Math.Min(max, value));
        }

        public static int clamp(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static float getInterpolatedValue(float value, Interpolation interpolation)
        {
            // Any value without its own case falls back to linear, the same as LINEAR.
            switch (interpolation)
            {
                case Interpolation.LINEAR:
                    return value;
                case Interpolation.SMOOTH_START:
                    return MathUtils.smoothStart2(value);
                case Interpolation.SMOOTH_STOP:
                    return MathUtils.smoothStop2(value);
                case Interpolation.SMOOTH_STEP:
                    return MathUtils.smoothStep2(value);
                default:
                    return value;
            }
        }

        // interpolation

        public static float smoothStep2(float value)
        {
            // Mixes smoothStart2 and smoothStop2, weighted by the input itself, to give an S
            // curve. At 0.5 it returns 0.5 times 0.25 plus 0.5 times 0.75, which is 0.5.
            return (1.0f - value) * value * value + (value * (1.0f - (1.0f - value) * (1.0f - value)));
        }

        public static float smoothStep3(float value)
        {
            // Same blend using the cubic start and stop curves, so it is flatter near 0 and 1.
            return (1.0f - value) * value * value * value + (value * (1.0f - (1.0f - value) * (1.0f - value) * (1.0f - value)));
        }

        public static float smoothStart2(float t)
        {
            return t * t;
        }

        public static float smoothStart3(float t)
        {
            return t * t * t;
        }

        public static float smoothStop2(float t)
        {
            return 1 - (1 - t) * (1 - t);
        }

        public static float smoothStop3(float t)
        {
            return 1 - (1 - t) * (1 - t) * (1 - t);
        }

        public static int getHue(int red, int green, int blue)
        {
            // min and max are floats so the divisions below run in floating point; with int they
            // would truncate to whole sectors.
            float min = Math.Min(Math.Min(red, green), blue);
            float max = Math.Max(Math.Max(red, green), blue);

            // Grey input, including black and white, has no defined hue and returns 0; this also
            // avoids dividing by zero.
            if (max == min)
            {
                return 0;
            }

            float hue;

            if (max == red)
            {
                // Example with red 255, green 128, blue 0: (128 - 0) / 255 is about 0.502, times
                // 60 gives 30.1, which rounds to 30.
                hue = (green - blue) / (max - min);
            }
            else if (max == green)
            {
                hue = 2f + (blue - red) / (max - min);
            }
            else
            {
                hue = 4f + (red - green) / (max - min);
            }

            hue = hue * 60;

            // Red-max colours with blue above green give a negative value here. For example (255,
            // 0, 128) gives -30.1, which wraps to 329.9 and rounds to 330.
            if (hue < 0)
            {
                hue = hue + 360;
            }

            return (int)Math.Round(hue);
        }

        public static Vector3 ConvertHSVToRGB(Vector3 colorHSV)
        {
            Vector3 colorRGB = new Vector3(0.0f, 0.0f, 0.0f); // R, G, B as defaults

            // c is the chroma, hp picks one of six hue sectors, and x is the middle component
            // inside that sector.
            float c = colorHSV.y * colorHSV.z;
            float hp = colorHSV.x * 6;

            float x = c * (1 - Math.Abs(hp % 2 - 1));

            // Example HSV (0.5, 1, 1): c is 1, hp is 3, and hp % 2 is 1, so x is 1; the hp < 4
            // branch then yields (0, 1, 1) before m is added. A hue above 1 matches no branch, so
            // all three components end up equal to m.
            if (hp < 1)
            {
                colorRGB.x = c;
                colorRGB.y = x;
            }
            else if (hp < 2)
            {
                colorRGB.x = x;
                colorRGB.y = c;
            }
            else if (hp < 3)
            {
                colorRGB.y = c;
                colorRGB.z = x;
            }
            else if (hp < 4)
            {
                colorRGB.y = x;
                colorRGB.z = c;
            }
            else if (hp < 5)
            {
                colorRGB.x = x;
                colorRGB.z = c;
            }
            else if (hp <= 6)
            {
                colorRGB.x = c;
                colorRGB.z = x;
            }

            // m lifts every component so that the largest one equals the value channel.
            var m = colorHSV.z - c;

            colorRGB.x += m;
            colorRGB.y += m;
            colorRGB.z += m;

            return colorRGB;
        }

        public static Color ConvertHSVToRGB(Color colorHSV)
        {
            // The three-argument Color constructor sets alpha to 1, so the input alpha is not
            // carried over.
            Color colorRGB = new Color(0.0f, 0.0f, 0.0f); // R, G, B as defaults

            // Same sector method as the Vector3 overload, with hue in r, saturation in g and value
            // in b.
            float c = colorHSV.g * colorHSV.b;
            float hp = colorHSV.r * 6;

            float x = c * (1 - Math.Abs(hp % 2 - 1));

            if (hp < 1)
            {
                colorRGB.r = c;
                colorRGB.g = x;
            }
            else if (hp < 2)
            {
                colorRGB.r = x;
                colorRGB.g = c;
            }
            else if (hp < 3)
            {
                colorRGB.g = c;
                colorRGB.b = x;
            }
            else if (hp < 4)
            {
                colorRGB.g = x;
                colorRGB.b = c;
            }
            else if (hp < 5)
            {
                colorRGB.r = x;
                colorRGB.b = c;
            }
            else if (hp <= 6)
            {
                colorRGB.r = c;
                colorRGB.b = x;
            }

            var m = colorHSV.b - c;

            colorRGB.r += m;
            colorRGB.g += m;
            colorRGB.b += m;

            return colorRGB;
        }

        public static Color ConvertRGBToHSV(Color colorRGB)
        {
            // Color.black starts hue and saturation at 0, and that result is kept for grey input
            // when delta is 0. Black is grey too, so delta / max never divides by zero.
            Color colorHSV = Color.black;
            float min, max, delta;
            min = Math.Min(Math.Min(colorRGB.r, colorRGB.g), colorRGB.b);
            max = Math.Max(Math.Max(colorRGB.r, colorRGB.g), colorRGB.b);
            delta = max - min;

            if (delta != 0)
            {
                if (colorRGB.r == max)
                {
                    // Example (1, 0.5, 0): red is max and delta is 1, so this gives 0.5. After the
                    // division by 6 the hue is about 0.083, with saturation 1 and value 1.
                    colorHSV.r = (colorRGB.g - colorRGB.b) / delta;
                    if (colorHSV.r < 0.0f)
                    {
                        // Wraps negative sector offsets into 0 to 6 so the final hue stays between
                        // 0 and 1.
                        colorHSV.r += 6.0f;
                    }
                }
                else
                {
                    if (colorRGB.g == max)
                    {
                        colorHSV.r = (colorRGB.b - colorRGB.r) / delta + 2.0f;
                    }
                    else // b equals max.
                    {
                        colorHSV.r = (colorRGB.r - colorRGB.g) / delta + 4.0f;
                    }
                }

                colorHSV.r /= 6.0f;
                colorHSV.g = delta / max;
            }

            colorHSV.b = max;
            colorHSV.a = colorRGB.a;

            return colorHSV;
        }
    }
}
