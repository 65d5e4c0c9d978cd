/*
 * Maps a 0–100 slider value to a color and back through two lookup stores, each filled by its own
 * Init overload. Init(string) reads "r,g,b;" rows from a CSV into a list, which GetColorFromLUT
 * and GetScrollPositionForRGB cut into equal slices of 360 degrees. Init(Texture2D, ...) samples
 * one pixel per degree around a circle for TryGetScrollerPositionFromLUTTexture. Each lookup reads
 * only the store that its own Init fills, so that Init must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.SharedElements.Scripts.Helper
{
    public class LookUpTableHelper : Singleton<LookUpTableHelper>
    {
        private List<Color32> _lut;

        private Dictionary<float, Color32> _lutDictionary;

        public int CSVColorCount
        {
            get { return _lut != null ? _lut.Count : 0; }
        }

        public void Init(string CSVPath)
        {
            StreamReader file = new StreamReader(CSVPath);

            _lut = new List<Color32>();

            if (file != null && !file.EndOfStream)
            {
                string data = file.ReadToEnd();
                CacheLUT(data);
            }
        }

        public void Init(Texture2D ColorTexture, int Radius, Vector2 Center)
        {
            _lutDictionary = new Dictionary<float, Color32>();

            if (ColorTexture != null)
            {
                CacheLUT(ColorTexture, Radius, Center);
            }
        }

        private void CacheLUT(Texture2D ColorTexture, int Radius, Vector2 Center)
        {
            for (int i = 0; i < 360; i++)
            {
                double angleInRad = DegToRad(i);

                int x = (int)(Radius * Math.Cos(angleInRad) + Center.x);
                int y = (int)(Radius * Math.Sin(angleInRad) + Center.y);

                Color value = ColorTexture.GetPixel(x, y);

                // Converts the counter-clockwise angle to a clockwise one measured from the top,
                // since GetPixel's y grows upward. For example, i = 0 gives 90, i = 90 gives 0 and
                // i = 180 gives -90, then 270, so the keys 0–359 each occur once.
                float clockwiseKey = -i + 90;

                if (clockwiseKey < 0)
                    clockwiseKey += 360;

                _lutDictionary.Add(clockwiseKey, value);
            }
        }

        private void CacheLUT(string LutString)
        {
            if (!string.IsNullOrEmpty(LutString))
            {
                // Rows look like "r,g,b;" and every field must parse as a byte; a blank piece
                // after a trailing ';' is skipped.
                string[] rows = LutString.Split(new[] { ';' });

                foreach (var r in rows)
                {
                    if (r.Trim().Length == 0)
                        continue;

                    var colOfRow = r.Split(new[] { ',' });

                    // byte.Parse accepts surrounding whitespace such as line breaks but throws on
                    // values above 255; any fields past the third are ignored.
                    var convertedCol = colOfRow.Select(byte.Parse).ToArray();

                    var color = new Color32
                    {
                        r = convertedCol[0],
                        g = convertedCol[1],
                        b = convertedCol[2],
                        a = 255
                    };

                    _lut.Add(color);
                }
            }
        }

        public void GetColorFromLUT(float SliderValue, out Color32 ResultColor)
        {
            // Values outside 0–100, a missing list or an empty list all leave the default Color32,
            // with every channel 0.
            ResultColor = new Color32();

            if (_lut != null)
            {
                if (SliderValue >= 0 && SliderValue <= 100)
                {
                    int lutCount = _lut.Count;

                    if (lutCount > 0)
                    {
                        // Each color covers an equal integer slice of the circle. With 12 colors
                        // deltaDegree is 30, so slider 50 becomes 180 degrees and index 6, while
                        // slider 100 gives index 12 and is clamped to the last color.
                        int deltaDegree = 360 / lutCount;
                        float inDegree = SliderValue * 3.6f;
                        int index = Math.Min((int)(inDegree / deltaDegree), lutCount - 1);
                        ResultColor = _lut[index];
                    }
                }
            }
        }

        public bool TryGetScrollerPositionFromLUTTexture(Color32 Color, int Variance, out float ResultPosition)
        {
            bool colorFound = false;
            ResultPosition = 0;

            // Takes the first matching entry in dictionary enumeration order; dividing a key by
            // 3.6 maps degrees onto the slider scale, so 270 becomes 75.
            foreach (KeyValuePair<float, Color32> pair in _lutDictionary)
            {
                if (CheckIfColorsInRange(pair.Value, Color, Variance))
                {
                    ResultPosition = pair.Key / 3.6f;
                    colorFound = true;
                    break;
                }
            }

            return colorFound;
        }

        public float GetScrollPositionForRGB(Color32 Color)
        {
            if (_lut != null)
            {
                foreach (Color32 col in _lut)
                {
                    if (col.r == Color.r && col.g == Color.g && col.b == Color.b)
                    {
                        // IndexOf finds the first equal color, so index is the 1-based slice
                        // number. With 12 colors the first color gives (30 - 15) / 3.6 ≈ 4.17, the
                        // middle of its slice; an unmatched color gives 0.
                        int index = _lut.IndexOf(col) + 1;
                        int deltaDegree = 360 / CSVColorCount;
                        return (deltaDegree * index - (deltaDegree / 2)) / 3.6f;
                    }
                }
            }

            return 0;
        }

        private double DegToRad(float Angle)
        {
            return (Math.PI / 180) * Angle;
        }

        private bool CheckIfColorsInRange(Color32 ColorA, Color32 ColorB, int Range = 10)
        {
            // Compares each channel's absolute difference, inclusive of Range, and never compares
            // alpha; with Range 10, (100,50,0) and (110,40,5) match.
            int rDelta = Math.Abs(ColorA.r - ColorB.r);
            int gDelta = Math.Abs(ColorA.g - ColorB.g);
            int bDelta = Math.Abs(ColorA.b - ColorB.b);

            return (rDelta <= Range && gDelta <= Range && bDelta <= Range);
        }
    }
}
