// Stand-in for Xceed.Wpf.Toolkit.DateTimePicker: a box that edits a date and time (typed in the current culture).
using System;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : UpDownBase<DateTime?>
    {
    }
}
