/*
 * Screen metrics contract: pixel height and width, DPI per axis, and scale, conversions from
 * inches to width and height requests, and text measurement from a font size and an optional font
 * name.
 */
using System;

namespace Cyrotor.Services
{
    public interface IDisplay
    {
        int Height { get; }

        int Width { get; }

        double Xdpi { get; }

        double Ydpi { get; }

        double Scale { get; }

        double WidthRequestInInches(double inches);
        double HeightRequestInInches(double inches);

        double MeasureTextHeight(String text, double width, double fontSize, String fontName = null);
        double MeasureTextWidth(String text, double fontSize, String fontName = null);
    }
}
