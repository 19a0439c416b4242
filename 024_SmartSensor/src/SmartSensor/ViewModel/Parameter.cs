/*
 * Holds a numeric parameter with its limits, increment and escape code, keeping a copy of the
 * value rounded to as many decimals as the increment has. SetParameterDirty compares the raw value
 * with that rounded copy, and ParameterValueLimitChecked clamps the raw value to Min and Max.
 */
using System;

namespace Peldenor.Configuration.SmartSensor
{
  /// <summary>
  /// Extended Parameter
  ///    Contains min/max values, increment value, and escape code of the parameter
  /// </summary>
  public class Parameter
  {
    private float _formattedValue;
    public Parameter()
    {
    }
    public Parameter(string noName, string name, float val, float min, float max, float step, string escapeCode)
    {
      this.NonBrowsableName = noName;
      this.Name = name;
      this.Value = val;
      this.Min = min;
      this.Max = max;
      this.Step = step;
      this.EscapeCode = escapeCode;
      // Assigned after Step because the rounding depends on Step.
      this.FormattedValue = val;
    }

    public string NonBrowsableName
    {
      get;
      set;
    }
    public string Name
    {
      get;
      set;
    }
    public float Value
    {
      get;
      set;
    }
    public float Min
    {
      get;
      set;
    }
    public float Max
    {
      get;
      set;
    }
    public float Step
    {
      get;
      set;
    }
    public string EscapeCode
    {
      get;
      set;
    }

    public float FormattedValue
    {
      // Rounded both when stored and when read, so a later change to Step affects what is
      // returned.
      get => GetFormattedValue(_formattedValue);
      set => _formattedValue = GetFormattedValue(value);
    }

    public bool IsDirty
    {
      get; set;
    }

    public float GetFormattedValue(float val)
    {
      // The decimal count is the number of digits after the dot in Step. For Step 0.25, "0.25"
      // gives 2, so 3.14159 becomes 3.14.
      int index = Step.ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOf(".");
      if (index < 0)
      {
        decimal dec;
        // Without a dot, Step may be in exponent form: "1E-05" parses to 0.00001, which gives 5
        // decimals. A whole Step such as 5 gives 0 decimals.
        decimal.TryParse(Step.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dec);
        index = dec.ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOf(".");
        index = index < 0 ? 0 : dec.ToString(System.Globalization.CultureInfo.InvariantCulture).Length - index - 1;
        return (float)Math.Round(val, index);
      }
      index = index < 0 ? 0 : Step.ToString(System.Globalization.CultureInfo.InvariantCulture).Length - index - 1;
      return (float)Math.Round(val, index);
    }

    public void SetParameterDirty()
    {
      // Sets IsDirty but never clears it.
      if (Value != FormattedValue)
      {
        IsDirty = true;
      }
    }

    public void ParameterValueLimitChecked()
    {
      // Max is checked first and Min last, so with Min 10 and Max 5 a value of 7 ends as 10.
      if (Value > Max)
      {
        Value = Max;
      }
      if (Value < Min)
      {
        Value = Min;
      }
    }

    public override string ToString()
    {
      return string.Format("{0} max: {1}, min: {2}, Increment: {3}", this.Name, this.Max, this.Min, this.Step);
    }
  }
}
