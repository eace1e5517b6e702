/*
 * Abstract Adorner base for these adorners, adding only a protected constructor.
 */
using System.Windows;
using System.Windows.Documents;

namespace PELVOVAN.Reporting.Visuals.Wpf
{
    public abstract class PelvovanAdorner : Adorner
    {
        protected PelvovanAdorner(UIElement parent) : base(parent)
        {
        }
    }
}
