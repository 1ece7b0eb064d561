/*
 * Converts a Windows-style COLORREF integer, laid out 0x00BBGGRR, into an opaque Xamarin.Forms
 * Color by swapping the red and blue bytes and forcing full alpha.
 */
namespace Cyrotor.Converters
{
    using Xamarin.Forms;
    using System;
  
    public static class ColorUtil
    {
        public static Color ColorRefToColor(int cr)
        {
            Color foundColor = Color.Black;
            uint a = (uint)cr;
            // Convert the COLORREF value to a 32 bit ARGB value  
            if(a == 0)
                return foundColor;
            else
            { // http://en.wikipedia.org/wiki/RGBA_color_space use ARGB
                // The byte in bits 16-23 moves down to bits 0-7, green stays in place, and the low
                // byte moves up to bits 16-23. For example cr = 0x000000FF gives bl = 0x00FF0000
                // and aRGB = 0xFFFF0000, which is pure red. The input's top byte is dropped.
                uint rd = (a & 0x00FF0000) >> (8 + 8);
                uint gr = (a & 0x0000FF00);
                uint bl = (a & 0x000000FF) << (8 + 8); 
                // 0xFF000000 forces alpha to fully opaque whatever the input held.
                uint aRGB = 0xFF000000 | bl | gr | rd;
                try
                {
                    foundColor =  Color.FromUint(aRGB);
                }
                catch (Exception)
                {
                    foundColor = Color.Black;
                }
                
               
                return foundColor;
            }
            
         
        }
        
    }
}
