/*
 * Two-value option enums for alarm settings, each with Yes or On as 0 and No or Off as 1, plus
 * calibration types numbered 0 to 5 in order and Unknown as 99.
 */
namespace Peldenor.Configuration.SmartSensor
{
  public enum AlarmClearOption {
    Yes = 0,
    No = 1
  }

  public enum AlarmOnOption
  {
    On = 0,
    Off = 1
  }

  public enum AlarmTransmitRateResetOption
  {
    Yes = 0,
    No = 1
  }

  public enum AlarmTriggerLatchClearTransmitStatus
  {
    On = 0,
    Off = 1
  }

  public enum AlarmTriggerLatchRateStatus
  {
    Yes = 0,
    No = 1
  }

  public enum AlarmTriggerTransmitNewRateOption
  {
    Yes = 0,
    No = 1
  }

  public enum AlarmTriggerTransmitStatus
  {
    Yes = 0,
    No = 1
  }
  public enum CalibrationType
  {
    /// <summary>
    /// Members without explicit values take 0 to 5 in declaration order.
    /// </summary>
    Reset,
    TargetTemperature,
    ICEPoint,
    SinglePoint,
    DualPoint,
    DualPointOptions,
    Unknown = 99
  }
}
