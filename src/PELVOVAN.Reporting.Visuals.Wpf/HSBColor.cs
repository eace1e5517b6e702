/*
 * Converts a WPF Color to hue, saturation and brightness values and back again, using the HSV
 * model. Hue is in degrees from 0 to 360, and saturation and brightness run from 0 to 1. FromColor
 * builds a new instance from the channel bytes. ToColor rebuilds a Color from whatever H, S, B and
 * A hold at that moment, so values set directly must stay in those ranges. Alpha passes through
 * unchanged in both directions.
 */
using System;
using System.Windows.Media;

namespace PELVOVAN.Reporting.Visuals.Wpf
{
    internal class HSBColor
    {
        private double hue;
        private double saturation;
        private double brightness;
        private byte alpha;

        public HSBColor()
        {
        }

        public double H
        {
            get { return hue; }
            set { hue = value; }
        }

        public double S
        {
            get { return saturation; }
            set { saturation = value; }
        }

        public double B
        {
            get { return brightness; }
            set { brightness = value; }
        }

        public byte A
        {
            get { return alpha; }
            set { alpha = value; }
        }

        public static HSBColor FromColor(Color myColor)
        {
            HSBColor hslcolor = new HSBColor();

            hslcolor.A = myColor.A;

            // Channels are scaled to 0..1. The largest becomes brightness, and the spread between
            // largest and smallest gives hue and saturation. For orange (255,128,0), max is red at
            // 1 and min is 0, so H = 60*0.502 ≈ 30.1, S = 1 - 0/1 = 1 and B = 1. A grey has max
            // equal to min, so its hue is 0. Black also gets saturation 0, which avoids a division
            // by zero.
            double _R = (myColor.R / 255.0);
            double _G = (myColor.G / 255.0);
            double _B = (myColor.B / 255.0);

            double _Min = Math.Min(_R, Math.Min(_G, _B));
            double _Max = Math.Max(_R, Math.Max(_G, _B));

            // Hue
            if (_Max == _Min)
                hslcolor.H = 0.0;
            else if (_Max == _R)
                hslcolor.H = (60.0 * (_G - _B) / (_Max - _Min) + 360) % 360;
            else if (_Max == _G)
                hslcolor.H = 60.0 * (_B - _R) / (_Max - _Min) + 120;
            else
                hslcolor.H = 60.0 * (_R - _G) / (_Max - _Min) + 240;

            // Saturation
            if (_Max == 0.0)
                hslcolor.S = 0.0;
            else
                hslcolor.S = (1 - (_Min / _Max));

            // Brightness
            hslcolor.B = _Max;

            return hslcolor;
        }

        public Color ToColor()
        {
            var myColor = new Color();

            myColor.A = this.A;

            // hi picks one of six 60-degree sectors and f is the position inside it, so an H of
            // 360 wraps to sector 0 like 0 does. For H ≈ 30.1, S = 1 and B = 1, the result is hi =
            // 0, f ≈ 0.502, p = 0 and t ≈ 0.502, which gives back about (255,128,0).
            var hi = (int)(Math.Floor(H / 60) % 6);
            var f = (H / 60) - Math.Floor(H / 60);
            var p = (B * (1.0 - S));
            var q = (B * (1.0 - (f * S)));
            var t = (B * (1.0 - ((1.0 - f) * S)));

            switch (hi)
            {
                case 0:
                    // The byte casts truncate, so a channel can come back one step lower than it
                    // went in.
                    myColor.R = (byte)(B * 255);
                    myColor.G = (byte)(t * 255);
                    myColor.B = (byte)(p * 255);
                    break;

                case 1:
                    myColor.R = (byte)(q * 255);
                    myColor.G = (byte)(B * 255);
                    myColor.B = (byte)(p * 255);
                    break;

                case 2:
                    myColor.R = (byte)(p * 255);
                    myColor.G = (byte)(B * 255);
                    myColor.B = (byte)(t * 255);
                    break;

                case 3:
                    myColor.R = (byte)(p * 255);
                    myColor.G = (byte)(q * 255);
                    myColor.B = (byte)(B * 255);
                    break;

                case 4:
                    myColor.R = (byte)(t * 255);
                    myColor.G = (byte)(p * 255);
                    myColor.B = (byte)(B * 255);
                    break;

                case 5:
                    myColor.R = (byte)(B * 255);
                    myColor.G = (byte)(p * 255);
                    myColor.B = (byte)(q * 255);
                    break;
            }
            return myColor;
        }
    }
}
