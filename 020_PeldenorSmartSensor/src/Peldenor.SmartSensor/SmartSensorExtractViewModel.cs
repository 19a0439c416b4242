/*
 * Keeps a local start and end time and a step value for the extract view, and turns each user
 * action into a DataExtractionSetting passed to a callback. Ini must run first, because it stores
 * the device view model and the callback that ExtractAll, ExtractRange and ClearAllData use.
 * PrepareExtraction writes a time window and an application id to the device. It then reads the
 * two time registers back through GetCurrentExtractTime, and IniRange converts them into the bound
 * date properties. Every setting carries the dates converted to UTC together with SkipValue.
 */
using Peldenor.Sensor;
using System;

namespace Peldenor.SmartSensor
{
    public class SmartSensorExtractViewModel : UISupport.DataExtractViewModel
    {
        /// <summary>
        /// Both dates hold the construction time until IniRange overwrites them.
        /// </summary>
        private DateTime _startDateTime = DateTime.Now;
        public DateTime StartDateTime
        {
            get { return _startDateTime; }
            set
            {
                SetProperty(ref _startDateTime, value);
            }
        }

        private DateTime _endDateTime = DateTime.Now;
        public DateTime EndDateTime
        {
            get { return _endDateTime; }
            set
            {
                SetProperty(ref _endDateTime, value);
            }
        }

        /// <summary>
        /// Sent as Step in every DataExtractionSetting.
        /// </summary>
        private int _skipValue = 10;
        public int SkipValue
        {
            get { return _skipValue; }
            set
            {
                SetProperty(ref _skipValue, value);
            }
        }

        public void Ini(uint startTime, uint endTime, UISupport.DeviceViewModel dvm, Action<DataExtractionSetting> dataExtract)
        {
            ShowExtractOptions = false;
            IniRange(startTime, endTime);
            this.DeviceViewModel = dvm;
            DataExtract = dataExtract;
        }
        internal void IniRange(uint startTime, uint endTime)
        {
            // The mask clears the top bit before conversion. For example, maxTime (0xFFFFFFFF)
            // becomes 0x7FFFFFFF.
            StartDateTime = DateTime.Parse(Sensor.SmartSensor.SSUtil.ConvertUTCValueToLocalDateTime(startTime & 0x7FFFFFFF));
            EndDateTime = DateTime.Parse(Sensor.SmartSensor.SSUtil.ConvertUTCValueToLocalDateTime(endTime & 0x7FFFFFFF));
        }
        Action<DataExtractionSetting> DataExtract;

        /// <summary>
        /// The largest uint. PrepareExtraction writes it as the end of the device's time window.
        /// </summary>
        const uint maxTime = 0xFFFFFFFF;

        public override void PrepareExtraction()
        {
            // Sets the window from 0 to maxTime before the times are read back, so the displayed
            // range comes from what the device then reports.
            DeviceViewModel.Proxy.Write<Sensor.SmartSensor.SS_Modbus_Register, Int32>(Sensor.SmartSensor.SS_Modbus_Register.OA_DATA_START_TIME, 0);
            DeviceViewModel.Proxy.Write<Sensor.SmartSensor.SS_Modbus_Register, UInt32>(Sensor.SmartSensor.SS_Modbus_Register.OA_DATA_END_TIME, maxTime);

            DeviceViewModel.Proxy.Write<Sensor.SmartSensor.SS_Modbus_Register, UInt16>(Sensor.SmartSensor.SS_Modbus_Register.OA_APPLICATION_ID, 1);
            GetCurrentExtractTime();
        }
        /// <summary>
        /// The following methods relates to the extractin time - startTime/endTime
        /// </summary>
        public void GetCurrentExtractTime()
        {
            UInt32 startTime = 0;
            UInt32 endTime = 0;

            DeviceViewModel.Proxy.Read<Sensor.SmartSensor.SS_Modbus_Register, UInt32>(Sensor.SmartSensor.SS_Modbus_Register.OA_DATA_START_TIME, out startTime);
            DeviceViewModel.Proxy.Read<Sensor.SmartSensor.SS_Modbus_Register, UInt32>(Sensor.SmartSensor.SS_Modbus_Register.OA_DATA_END_TIME, out endTime);

            IniRange(startTime, endTime);
        }

        public void ExtractCancel()
        {
            ShowExtractOptions = false;
        }

        public void ClearAllData()
        {
            // A locked device makes this return without a prompt or message.
            if (DeviceViewModel.IsDeviceLocked)
            {
                return;
            }

            if (System.Windows.MessageBox.Show("Are you sure to delete all log data?", "Stop", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Stop) == System.Windows.MessageBoxResult.Yes)
            {
                // Erase sends the current range and step as well, and the Type tells the callback
                // what to do.
                DataExtract(new DataExtractionSetting { Type = DataExtractType.EraseData, StartDateTime = StartDateTime.ToUniversalTime(), EndDateTime = EndDateTime.ToUniversalTime(), Step = SkipValue });
            }
        }
        /// <summary>
        /// Extract all Data
        /// </summary>
        public void ExtractAll()
        {
            if (DeviceViewModel.IsDeviceLocked)
            {
                return;
            }

            // The range is sent here too, and only the Type differs from ExtractRange.
            DataExtract(new DataExtractionSetting { Type = DataExtractType.ExtractAll, StartDateTime = StartDateTime.ToUniversalTime(), EndDateTime = EndDateTime.ToUniversalTime(), Step = SkipValue });
        }
        /// <summary>
        /// Extract Data - within the range startTime/endTime
        /// </summary>
        public void ExtractRange()
        {
            // Equal start and end times pass this check. Unlike the other two actions, this one
            // does not check IsDeviceLocked.
            if (StartDateTime > EndDateTime)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Start Date Time should not be greater than End Date Time");
                return;
            }
            DataExtract(new DataExtractionSetting { Type = DataExtractType.ExtractRange, StartDateTime = StartDateTime.ToUniversalTime(), EndDateTime = EndDateTime.ToUniversalTime(), Step = SkipValue });
        }
    }
}
