/*
 * Adorner that marks an element's state with a soft glow of a chosen colour just outside its
 * edges. The constructor turns the colour into four linear-gradient pens and one radial-gradient
 * brush, all at the same alpha. OnRender then draws one line along each edge, offset outward, plus
 * a filled circle centred on each corner. The thickness fixes both the line width and the corner
 * radius.
 */
using System.Windows;
using System.Windows.Media;

namespace PELVOVAN.Reporting.Visuals.Wpf
{
    internal class StateIndicatorAdorner : PelvovanAdorner
    {
        private readonly UIElement _element;
        private readonly Pen _semiTransparentLeftDrawPen;
        private readonly Pen _semiTransparentBottomDrawPen;
        private readonly Pen _semiTransparentTopDrawPen;
        private readonly Pen _semiTransparentRightDrawPen;
        private readonly Brush _borderBrush;
        private readonly int _thickness;
        public StateIndicatorAdorner(UIElement adornedElement, Color color, int thickness) :
            base(adornedElement)
        {
            _element = adornedElement;
            // A thickness below 1 falls back to 6, so the pens and corner circles always have a
            // positive size.
            if (thickness < 1)
                _thickness = 6;
            else
                _thickness = thickness;
            // The alpha is replaced with 144 of 255 whatever alpha the given colour had, so the
            // glow stays partly see-through.
            var semiTransparent = Color.FromArgb(144, color.R, color.G, color.B);
            // An angle of 90 runs the gradient top to bottom and 0 runs it left to right. Each
            // pen's order is chosen so the edge it draws fades from the colour beside the element
            // to transparent away from it.
            _semiTransparentLeftDrawPen = new Pen(new LinearGradientBrush(Colors.Transparent, semiTransparent, 90), _thickness);
            _semiTransparentBottomDrawPen = new Pen(new LinearGradientBrush(semiTransparent, Colors.Transparent, 90), _thickness);
            _semiTransparentTopDrawPen = new Pen(new LinearGradientBrush(Colors.Transparent, semiTransparent, 0), _thickness);
            _semiTransparentRightDrawPen = new Pen(new LinearGradientBrush(semiTransparent, Colors.Transparent, 0), _thickness);
            // The colour sits at the centre and fades to transparent at the rim, giving rounded
            // corners.
            _borderBrush = new RadialGradientBrush(semiTransparent, Colors.Transparent);
        }


        protected override void OnRender(DrawingContext drawingContext)
        {
            // Bounds are in the adorner's own coordinates, sized to the adorned element's current
            // RenderSize.
            var bounds = new Rect(new Point(0, 0), _element.RenderSize);
            var drawBounds = bounds;
            var inflate = _thickness / 2.0;
            // Inflating by half the thickness pushes each line's centre outward so the whole
            // stroke falls outside the element. With thickness 6, the top line sits at y = -3 and
            // covers -6 to 0.
            drawBounds.Inflate(inflate, inflate);
            //top
            var p1 = new Point(bounds.Left, drawBounds.Top);
            // Edge lines span only the element's own width or height, not the inflated one, which
            // leaves the corners to the circles.
            var p2 = new Point(bounds.Right, drawBounds.Top);
            drawingContext.DrawLine(_semiTransparentLeftDrawPen, p1, p2);

            //bottom
            p1 = new Point(bounds.Left, drawBounds.Bottom);
            p2 = new Point(bounds.Right, drawBounds.Bottom);
            drawingContext.DrawLine(_semiTransparentBottomDrawPen, p1, p2);

            //left
            p1 = new Point(drawBounds.Left, bounds.Top);
            p2 = new Point(drawBounds.Left, bounds.Bottom);
            drawingContext.DrawLine(_semiTransparentTopDrawPen, p1, p2);

            //right
            p1 = new Point(drawBounds.Right, bounds.Top);
            p2 = new Point(drawBounds.Right, bounds.Bottom);
            drawingContext.DrawLine(_semiTransparentRightDrawPen, p1, p2);

            // Each circle has a radius equal to the thickness, so with thickness 6 it covers 12 by
            // 12 around the corner and fills the gap between adjacent edge lines.
            var geoTopLeft = new EllipseGeometry(bounds.TopLeft, _thickness, _thickness);
            var geoTopRight = new EllipseGeometry(bounds.TopRight, _thickness, _thickness);
            var geoBottomLeft = new EllipseGeometry(bounds.BottomLeft, _thickness, _thickness);
            var geoBottomRight = new EllipseGeometry(bounds.BottomRight, _thickness, _thickness);

            // A default Pen has no brush, so only the radial fill is drawn.
            drawingContext.DrawGeometry(_borderBrush, new Pen(), geoTopLeft);
            drawingContext.DrawGeometry(_borderBrush, new Pen(), geoBottomLeft);
            drawingContext.DrawGeometry(_borderBrush, new Pen(), geoTopRight);
            drawingContext.DrawGeometry(_borderBrush, new Pen(), geoBottomRight);
        }
    }
}
