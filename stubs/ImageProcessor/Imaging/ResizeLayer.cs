// Stand-in for the ImageProcessor library (not served here): the members the gallery module calls, over System.Drawing.
using System.Drawing;

namespace ImageProcessor.Imaging
{
    /// <summary>How an image is fitted to the size asked for.</summary>
    public enum ResizeMode
    {
        /// <summary>Fits inside the size, keeping the ratio; the rest is filled with the background colour.</summary>
        Pad,

        /// <summary>Fills the size, keeping the ratio; what overflows is cut off at the anchor.</summary>
        Crop,

        /// <summary>Stretches to exactly the size.</summary>
        Stretch,

        /// <summary>Like Pad for larger images; a smaller image is centred on the canvas without scaling.</summary>
        BoxPad,

        /// <summary>Fits inside the size, keeping the ratio; no padding.</summary>
        Max,

        /// <summary>Shrinks until the shorter side reaches the size; never enlarges.</summary>
        Min
    }

    /// <summary>Where the image sits when it is cropped or padded.</summary>
    public enum AnchorPosition
    {
        Center,
        Top,
        Bottom,
        Left,
        Right,
        TopLeft,
        TopRight,
        BottomRight,
        BottomLeft
    }

    /// <summary>A resize request for ImageFactory.Resize.</summary>
    public class ResizeLayer
    {
        /// <param name="size">Target size; a zero width or height is worked out from the ratio.</param>
        public ResizeLayer(Size size, ResizeMode resizeMode = ResizeMode.Pad, AnchorPosition anchorPosition = AnchorPosition.Center, bool upscale = true)
        {
            this.Size = size;
            this.ResizeMode = resizeMode;
            this.AnchorPosition = anchorPosition;
            this.Upscale = upscale;
        }

        public Size Size { get; set; }

        public ResizeMode ResizeMode { get; set; }

        public AnchorPosition AnchorPosition { get; set; }

        /// <summary>Whether an image smaller than the size may be enlarged.</summary>
        public bool Upscale { get; set; }
    }
}
