/*
 * Builds a Parameter through an object initializer. FormattedValue is listed after Step because
 * its rounding depends on Step.
 */
namespace Peldenor.Configuration.SmartSensor
{
  public class ParameterFactory
  {
    public static Parameter Create(string noName, string name, float val, float min, float max, float step, string escapeCode = "")
    {
      return new Parameter
      {
        NonBrowsableName = noName,
        Name = name,
        Value = val,
        Min = min,
        Max = max,
        Step = step,
        EscapeCode = escapeCode,
        FormattedValue = val
      };
    }
  }
}
