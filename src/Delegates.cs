/*
 * Declares a callback delegate that takes a System.Windows.Controls Label and returns nothing.
 */
using System.Windows.Controls;

namespace CALRILIO
{
    public delegate void LabelCallback(Label lb);
}
