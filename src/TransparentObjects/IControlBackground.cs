using System.Drawing;

/// <summary>
/// This interface represents an item with elements like bitmaps or fonts.
/// </summary>
namespace TransparentObjects
{
    /// <summary>
    /// Public interface with all the items in it that every skined control should implement.
    /// </summary>
    public interface IControlBackground
    {
        /// <summary>
        /// Background of the control as bitmap
        /// </summary>
        System.Drawing.Image BackgroundImage { get; }
        /// <summary>
        /// Darker bitmap to be drawn when the control is currently selected
        /// </summary>
        System.Drawing.Image DarkerBackgroundImage { get; }
        /// <summary>
        /// Brighter bitmap to be drawn when the control is currently selected
        /// </summary>
        System.Drawing.Image BrighterBackgroundImage { get; }
    }
}
